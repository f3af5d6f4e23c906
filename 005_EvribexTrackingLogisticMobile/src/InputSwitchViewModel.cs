/*
 * On/off form field that mirrors IsToggled into PayloadValue as a bool and applies dynamic
 * property rules on each change. SetValue accepts only textual booleans, and validation always
 * reports Valid.
 */
namespace Evribex.Tracking.Logistic.Mobile
{
    public class InputSwitchViewModel : Input
    {

        bool _isToggled = false;
        public bool IsToggled
        {
            get => _isToggled;
            set
            {
                // Only a real change does anything. The payload and rules are updated before the
                // backing field, so IsToggled still returns the old value while
                // ApplyDynamicPropertyRules runs.
                if (_isToggled != value)
                {
                    PayloadValue = (object)value;
                    ApplyDynamicPropertyRules(value);
                    SetProperty<bool>(ref _isToggled, value);
                }
            }
        }

        public override void SetValue(object value)
        {
            if (value != null )
            {
                bool val;
                // bool.TryParse accepts "true" or "false" regardless of case and surrounding
                // whitespace, so inputs such as "1" or "yes" are ignored.
                if (bool.TryParse(value.ToString(), out val))
                {
                    IsToggled = val;
                }
            }
        }

        public override void ApplyValidation(bool force)
        {
            IsValid = EnumValidationStatus.Valid;

            ValidationStatusColor = CalculateValidationStatusColor(Enabled, IsValid);

            if (force)
            {
                RaisePropertyValidStatusChanged();
            }
        }
    }
}
