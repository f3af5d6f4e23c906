/*
 * Base interaction service: each subclass supplies the message box, while vibration is shared
 * through Xamarin.Essentials.
 */
using System;
using Xamarin.Essentials;

namespace Evribex.Tracking.Logistic.Mobile.UI
{
    public abstract class FormsInteractionServiceBase : IFormsInteractionService
    {
        public abstract void MessageBox(string title, string message, string buttonTitle, int stayVisible = 3000);

        public virtual void Vibrate(long duration)
        {
            // Unsupported devices and any other failure are swallowed, so Vibrate never throws.
            try
            {
                // Zero or negative durations are skipped.
                if (duration > 0)
                {
                    Vibration.Vibrate(duration);
                }
            }
            catch (FeatureNotSupportedException)
            {
            }
            catch (Exception)
            {
            }
        }
    }
}
