/*
 * Date/time input control that, once bound to an InputDateTimeViewModel, routes focus of its
 * DynamicFieldDateTime field to the inherited OnFocused handler and opens the model's calendar
 * when tapped.
 */
using Serilog;
using Evribex.Tracking.Logistic.Mobile.UI;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile
{
    public partial class InputDateTimeView : DynamicPropertyControl
    {
        public InputDateTimeView() : base()
        {
            this.InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (this.BindingContext is InputDateTimeViewModel model && this.DynamicFieldDateTime != null)
            {
                this.DynamicFieldDateTime.Focused += this.OnFocused;
            }

            // Clearing the binding context detaches the handler; a context of any other type
            // leaves the subscription unchanged.
            if (this.BindingContext == null && this.DynamicFieldDateTime != null)
            {
                this.DynamicFieldDateTime.Focused -= this.OnFocused;
            }
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (this.BindingContext is InputDateTimeViewModel model)
                {
                    await model.DisplayCalendar();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{GetType().Name}:OnCalandardFieldTapped");
                // The error is logged, then rethrown wrapped; because this is an async void
                // handler, the exception goes to the synchronization context, not to any awaiting
                // caller.
                throw new Exception("OnCalandardFieldTapped error!", ex);
            }
        }
    }
}
