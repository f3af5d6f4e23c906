/*
 * Form field for a time of day, kept as a TimeSpan in PayloadValue. SelectedTime reads it back,
 * falling back to the current time or zero. SetValue maps a value equal to DefaultValue to the
 * current time and parses anything else. ApplyValidation checks only emptiness against Mandatory.
 */
using System;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class InputTimeViewModel : Input
    {
        /// <summary>
        /// Standard .NET short-time pattern, which depends on the current culture.
        /// </summary>
        public string Format { get; set; } = "t";

        public TimeSpan SelectedTime
        {
            get
            {
                if (PayloadValue == null)
                {
                    // Nothing stored reads as the current time to whole seconds, so 14:30:12.789
                    // gives 14:30:12.
                    return new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                }

                // Accepts a stored TimeSpan, or a string TimeSpan.TryParse understands, such as
                // "08:15".
                if (PayloadValue is TimeSpan time || TimeSpan.TryParse(PayloadValue.ToString(), out time))
                {
                    return time;
                }
                
                if (DefaultValue != null && DefaultValue.ToString().Equals("now", StringComparison.CurrentCultureIgnoreCase))
                {
                    return new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                }
                
                // DateTime.MinValue has zero hour, minute and second, so this is TimeSpan.Zero.
                return new TimeSpan(DateTime.MinValue.Hour, DateTime.MinValue.Minute, DateTime.MinValue.Second);
            }

            set
            {
                PayloadValue = value;
                RaiseCurrentPropertyChanged(nameof(SelectedTime));
            }
        }

        public override void SetValue(object value)
        {
            try
            {
                if (value != null)
                {
                    // Any value equal to DefaultValue, whatever that default is, loads the current
                    // time; no "now" check is made here.
                    if (DefaultValue != null && DefaultValue.ToString().Equals(value.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        SelectedTime = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                    }
                    else
                    {
                        // A failed parse leaves time at TimeSpan.Zero, which is still stored, so
                        // unreadable input becomes 00:00.
                        TimeSpan.TryParse(value.ToString(), out var time);
                        SelectedTime = time;
                    }
                }
                else
                {
                    // Clears the payload directly without the setter, so no SelectedTime change
                    // notice is raised.
                    PayloadValue = null;
                }
            }
            catch
            {
            }
        }
        
        public override void ApplyValidation(bool force)
        {
            if (!Mandatory && string.IsNullOrEmpty(PayloadValue?.ToString()))
            {
                IsValid = EnumValidationStatus.Optional;
            }
            else if (Mandatory && string.IsNullOrEmpty(PayloadValue?.ToString()))
            {
                IsValid = EnumValidationStatus.Invalid;
            }
            else
            {
                // Any non-empty value passes without checking that it parses.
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
