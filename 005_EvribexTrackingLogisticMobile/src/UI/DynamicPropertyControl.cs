/*
 * A base for user controls bound to an Input. Its focus, unfocus and scan-tap handlers pass the
 * event on to the nearest DynamicPropertiesView ancestor. A handler does nothing when the context
 * is not an Input or no such ancestor exists.
 */
using System;
using Serilog;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile.UI
{
    public abstract class DynamicPropertyControl : UserControl
    {
        protected DynamicPropertyControl() : base()
        {   
        }

        protected void OnUnfocused(object sender, FocusEventArgs e)
        {
            // Only the type is checked, because the unfocus notice carries no input.
            if ( BindingContext is Input)
            {
                FindViewParentOfType<DynamicPropertiesView>()
                    ?.OnFieldUnfocus();
            }
        }

        protected void OnFocused(object sender, FocusEventArgs e)
        {
            if ( BindingContext is Input input)
            {
                FindViewParentOfType<DynamicPropertiesView>()
                    ?.OnFieldFocus(input);
            }
        }

        protected virtual void OnScanFieldTapped(object sender, System.EventArgs e)
        {
            try
            {
                if (BindingContext is Input input)
                {
                    FindViewParentOfType<DynamicPropertiesView>()
                        ?.OnScanFieldTapped(input);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, GetType().Name + ":OnScanFieldTapped");
                // Logs the error, then rethrows it wrapped, so the caller still sees the failure
                // with the original exception kept as the inner one.
                throw new Exception("OnScanFieldTapped error!", ex);
            }
        }
    }
}
