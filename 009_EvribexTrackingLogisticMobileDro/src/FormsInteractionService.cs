using System;
using Acr.UserDialogs;
using Evribex.Tracking.Logistic.Mobile.UI;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile.Droid
{
    /// <summary>
    /// The app's message boxes: an alert that closes by itself after the given time (0: stays until closed).
    /// </summary>
    public class FormsInteractionService : FormsInteractionServiceBase
    {
        public override void MessageBox(string title, string message, string buttonTitle, int stayVisible = 3000)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IDisposable alert = UserDialogs.Instance.Alert(new AlertConfig { Title = title, Message = message, OkText = buttonTitle });
                if (stayVisible > 0)
                    Device.StartTimer(TimeSpan.FromMilliseconds(stayVisible), () => { alert.Dispose(); return false; });
            });
        }
    }
}
