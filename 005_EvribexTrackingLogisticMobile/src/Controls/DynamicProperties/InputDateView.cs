/*
 * Builds a date field: a DatePicker inside the shared label frame. The bindings mix names from
 * InputDateViewModel and Input, so the binding context must expose both sets of names.
 */
using Evribex.Tracking.Logistic.Mobile.UI;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// A date field of the preparation screen.
    /// </summary>
    public class InputDateView : DynamicPropertyControl
    {
        public InputDateView()
        {
            var picker = new DatePicker();
            picker.SetBinding(DatePicker.DateProperty, nameof(InputDateViewModel.SelectedDate));
            picker.SetBinding(DatePicker.FormatProperty, nameof(InputDateViewModel.Format));
            picker.SetBinding(IsEnabledProperty, nameof(Input.Enabled));
            // Only focus is forwarded to the base control. The picker has no Unfocused handler,
            // unlike the text field.
            picker.Focused += OnFocused;
            Content = InputLayout.Create(picker);
        }
    }
}
