using System;
using System.Collections.Generic;
using System.Linq;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Evribex.Tracking.Logistic.Mobile.UI;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// One field of an operation template (created from the template JSON by InputTypeConverter).
    /// </summary>
    public abstract class Input : BaseNotificationObject
    {
        private object _payloadValue;
        private EnumValidationStatus _isValid = EnumValidationStatus.None;
        private bool _enabled = true;
        private bool _visible = true;
        private string _display;
        private Color _validationStatusColor = Color.Gray;
        private bool _scanButtonVisible;

        public string Key { get; set; }

        public string Comment { get; set; }

        public bool Mandatory { get; set; }

        public int MaxLength { get; set; } = int.MaxValue;

        public object DefaultValue { get; set; }

        public IEnumerable<string> ShowOnTrue { get; set; }

        public IEnumerable<Input> ShowOnTrueProps { get; set; }

        public IEnumerable<string> ShowOnFalse { get; set; }

        public IEnumerable<Input> ShowOnFalseProps { get; set; }

        /// <summary>
        /// Raised when a change of the value changes the field's validity (the view model updates its category).
        /// </summary>
        public event EventHandler PropertyValidStatusChanged;

        public object PayloadValue
        {
            get => _payloadValue;
            set
            {
                _payloadValue = value;
                RaiseCurrentPropertyChanged();
                ApplyValidation(false);
            }
        }

        public EnumValidationStatus IsValid
        {
            get => _isValid;
            set => SetProperty(ref _isValid, value);
        }

        public bool Enabled
        {
            get => _enabled;
            set => SetProperty(ref _enabled, value);
        }

        public bool Visible
        {
            get => _visible;
            set => SetProperty(ref _visible, value);
        }

        public virtual string Display
        {
            get => _display;
            set => SetProperty(ref _display, GetTranslatedValueFromResource(value));
        }

        public Color ValidationStatusColor
        {
            get => _validationStatusColor;
            set => SetProperty(ref _validationStatusColor, value);
        }

        public bool ScanButtonVisible
        {
            get => _scanButtonVisible;
            set => SetProperty(ref _scanButtonVisible, value);
        }

        public abstract void SetValue(object value);

        public abstract void ApplyValidation(bool force);

        protected Color CalculateValidationStatusColor(bool enabled, EnumValidationStatus status)
        {
            if (!enabled)
                return Color.LightGray;
            return status switch
            {
                EnumValidationStatus.Valid => Color.Green,
                EnumValidationStatus.Invalid => Color.Red,
                _ => Color.Gray,
            };
        }

        protected void RaisePropertyValidStatusChanged()
        {
            PropertyValidStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shows the fields named by showOnTrue and hides those named by showOnFalse when the value is true, and the
        /// other way round when it is false.
        /// </summary>
        protected void ApplyDynamicPropertyRules(bool value)
        {
            foreach (Input input in ShowOnTrueProps ?? Enumerable.Empty<Input>())
                input.Visible = value;
            foreach (Input input in ShowOnFalseProps ?? Enumerable.Empty<Input>())
                input.Visible = !value;
        }

        /// <summary>
        /// A template text that names a resource key shows that resource's text; any other text is shown as it is.
        /// </summary>
        public static string GetTranslatedValueFromResource(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            return Resources.ResourceManager.GetString(value, Resources.Culture) ?? value;
        }
    }
}
