/*
 * Single-line text or number form field whose string lives in PayloadValue. EntryText reverts
 * numeric input that does not parse. SetValue fills the field from a given value, a device setting
 * or an empty default. ApplyValidation sets IsValid from Mandatory and an optional regular
 * expression. It raises the status event on force, or when a disabled field's status changes.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Evribex.Tracking.Logistic.Mobile.Model;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class InputEntryViewModel : Input
    {
        /// <summary>
        /// Written to EntryText when SetValue gets null outside the setting mapping;
        /// InputEditorViewModel reuses it.
        /// </summary>
        public const string DefaultEntryValue = "";

        protected string _validationRegEx = string.Empty;

        public Keyboard KeyboardType { get; set; } = Keyboard.Default;

        public InputEntryViewModel(Keyboard keyboardType)
        {
            KeyboardType = keyboardType;
            MapTo = string.Empty;
        }

        public string ValidationRegEx
        {
            get => _validationRegEx;
            set => _validationRegEx = value;
        }
        
        public string EntryText
        {
            get => PayloadValue != null ? (string)PayloadValue : string.Empty;
            set
            {
                var input = value;
                // For a numeric keyboard, "3,5" is stored as "3.5". Input that fails an invariant
                // decimal parse with only a decimal point allowed, such as "-1", keeps the
                // previous value.
                if (KeyboardType == Keyboard.Numeric && input != null)
                {
                    var prevVal = PayloadValue;
                    input = input.Replace(',', '.');
                    if (input != string.Empty && decimal.TryParse(input, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _) == false)
                    {
                        input = (string)prevVal;
                    }
                }
                
                PayloadValue = input;
                RaiseCurrentPropertyChanged(nameof(EntryText));
            }
        }

        public string MapTo { get; set; }

        public override void SetValue(object value)
        {
            try
            {
                // With MapTo "setting", a null value loads the device setting for Key, or empty
                // when it cannot be found.
                if (MapTo == "setting" && value == null)
                {
                    EntryText = App.Current.Context.CurrentDevice?.DeviceSettings?.GetPropertyValue(Key) ?? string.Empty;
                }
                else if (value != null)
                {
                    EntryText = value.ToString();
                }
                else
                {
                    EntryText = DefaultEntryValue;
                }
            }
            catch
            {
            }
        }

        public override void ApplyValidation(bool force)
        {
            // Captured before re-evaluation so the event check below can compare the old status
            // with the new one.
            var prevValidStatus = IsValid;

            if (!Mandatory && string.IsNullOrEmpty((string)PayloadValue))
            {
                IsValid = EnumValidationStatus.Optional;
            }
            else if (Mandatory && string.IsNullOrEmpty((string)PayloadValue))
            {
                IsValid = EnumValidationStatus.Invalid;
            }
            else if (!string.IsNullOrEmpty(_validationRegEx))
            {
                // An unanchored pattern matches any substring, so "\d+" accepts "a1b".
                if (Regex.IsMatch((string)PayloadValue, _validationRegEx))
                {
                    IsValid = EnumValidationStatus.Valid;
                }
                else
                {
                    IsValid = EnumValidationStatus.Invalid;
                }
            }
            else
            {
                IsValid = EnumValidationStatus.Valid;
            }

            ValidationStatusColor = CalculateValidationStatusColor(Enabled, IsValid);

            // Besides force, the event fires when the field is disabled and its status actually
            // changed from an earlier evaluated state other than None. For example, a disabled
            // field going from Valid to Invalid after code set its value.
            if (force || (!Enabled && prevValidStatus != EnumValidationStatus.None && prevValidStatus != IsValid))
            {
                RaisePropertyValidStatusChanged();
            }
        }
    }
}
