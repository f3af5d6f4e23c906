/*
 * Text form field kept as a string in PayloadValue. TextValue routes text beginning with "$"
 * through GetTranslatedValueFromResource and stores other text verbatim. SetValue loads values
 * through TextValue, and ApplyValidation checks emptiness against Mandatory. Like the entry field,
 * it raises the status event on force or when a disabled field's status changes.
 */
using System;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class InputParagraphViewModel : Input
    {
        public InputParagraphViewModel()
        {
        }

        public string TextValue
        {
            get
            {
                return PayloadValue != null ? (string)PayloadValue : string.Empty;
            }
            set
            {
                // Only text starting with "$" goes through GetTranslatedValueFromResource;
                // anything else, including null, is stored as given.
                if (value != null && value.StartsWith("$"))
                {
                    PayloadValue = GetTranslatedValueFromResource(value);
                }
                else
                {
                    PayloadValue = value;
                }

                RaiseCurrentPropertyChanged(nameof(TextValue));
            }
        }

        public override void ApplyValidation(bool force)
        {
            var prevValidStatus = IsValid;

            if (!Mandatory && string.IsNullOrEmpty((string)PayloadValue))
            {
                IsValid = EnumValidationStatus.Optional;
            }
            else if (Mandatory && string.IsNullOrEmpty((string)PayloadValue))
            {
                IsValid = EnumValidationStatus.Invalid;
            }
            else
            {
                IsValid = EnumValidationStatus.Valid;
            }

            
            ValidationStatusColor = CalculateValidationStatusColor(Enabled, IsValid);

            // Also raised when a disabled field's status changes from an earlier evaluated state
            // other than None.
            if (force || (!Enabled && prevValidStatus != EnumValidationStatus.None && prevValidStatus != IsValid))
            {
                RaisePropertyValidStatusChanged();
            }
        }

        public override void SetValue(object value)
        {
            try
            {
                if (value != null)
                {
                    TextValue = value.ToString();
                }
                else
                {
                    // Null becomes an empty string, which validates as Optional, or as Invalid
                    // when Mandatory.
                    TextValue = string.Empty;
                }
            }
            catch
            {
            }
        }
    }
}
