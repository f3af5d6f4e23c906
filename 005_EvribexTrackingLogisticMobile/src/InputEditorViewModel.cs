/*
 * Free-text form field whose string lives in PayloadValue. EntryText cleans numeric input before
 * storing it. SetValue loads an initial value, optionally from a device setting. ApplyValidation
 * checks emptiness against Mandatory and, when set, a regular expression. It matches
 * InputEntryViewModel except that the status event is raised only on force.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class InputEditorViewModel : Input
    {
        public const string DefaultEntryValue = "";
        protected string _validationRegEx = string.Empty;

        public Keyboard KeyboardType { get; set; } = Keyboard.Default;

        public InputEditorViewModel(Keyboard keyboardType)
        {
            KeyboardType = keyboardType;
            // MapTo starts empty, so SetValue maps null to an empty string unless MapTo is later
            // set to "setting".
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
                // With a numeric keyboard, commas become dots and the text must parse as an
                // invariant decimal that allows only a decimal point. For example, "3,5" is stored
                // as "3.5", while "-1" or "1e3" fail and the previous value is kept. An empty
                // string is always accepted.
                if (KeyboardType == Keyboard.Numeric && input != null)
                {
                    var prevVal = PayloadValue;
                    input = input.Replace(',', '.');
                    if (input != string.Empty && decimal.TryParse(input, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _) == false)
                    {
                        // The cast assumes the previous payload is a string or null.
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
                // With MapTo "setting", a null value is replaced by the device setting stored
                // under this input's Key. It becomes empty when the device or its settings are
                // absent or the lookup returns null.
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
                    // Uses the entry view model's constant, which is also an empty string.
                    EntryText = InputEntryViewModel.DefaultEntryValue;
                }
            }
            catch
            {
            }
        }

        public override void ApplyValidation(bool force)
        {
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
                // Regex.IsMatch succeeds on a match anywhere in the text, so a pattern must be
                // anchored with ^ and $ to constrain the whole value.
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

            if (force)
            {
                RaisePropertyValidStatusChanged();
            }
        }
    }
}
