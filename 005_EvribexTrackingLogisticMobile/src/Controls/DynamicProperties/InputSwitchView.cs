/*
 * Builds a yes/no field: a Switch bound to IsToggled and Enabled, inside the shared label frame.
 */
using Evribex.Tracking.Logistic.Mobile.UI;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// A yes/no field of the preparation screen.
    /// </summary>
    public class InputSwitchView : DynamicPropertyControl
    {
        public InputSwitchView()
        {
            // Unlike the other fields, the switch subscribes to no focus events.
            var toggle = new Switch();
            toggle.SetBinding(Switch.IsToggledProperty, nameof(InputSwitchViewModel.IsToggled));
            toggle.SetBinding(IsEnabledProperty, nameof(Input.Enabled));
            Content = InputLayout.Create(toggle);
        }
    }
}
