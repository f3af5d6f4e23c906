/*
 * Builds a time field: a TimePicker bound to SelectedTime and Format, with the Input's Enabled
 * flag, inside the shared label frame.
 */
using Evribex.Tracking.Logistic.Mobile.UI;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// A time field of the preparation screen.
    /// </summary>
    public class InputTimeView : DynamicPropertyControl
    {
        public InputTimeView()
        {
            var picker = new TimePicker();
            picker.SetBinding(TimePicker.TimeProperty, nameof(InputTimeViewModel.SelectedTime));
            picker.SetBinding(TimePicker.FormatProperty, nameof(InputTimeViewModel.Format));
            picker.SetBinding(IsEnabledProperty, nameof(Input.Enabled));
            // As with the date field, only Focused is forwarded to the base control.
            picker.Focused += OnFocused;
            Content = InputLayout.Create(picker);
        }
    }
}
