/*
 * Form field for a calendar day. The DateTime itself is kept in PayloadValue, and SelectedDate
 * reads it back as a day, falling back through parsing and a "now" default. SetValue loads initial
 * values with the same DefaultValue rules as the date-time field, truncated to the day.
 * ApplyValidation marks empty, mandatory and placeholder-default cases.
 */
using System;
using System.Globalization;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class InputDateViewModel : Input
    {
        /// <summary>
        /// Standard .NET short-date pattern, which depends on the current culture.
        /// </summary>
        public string Format { get; set; } = "d";

        public DateTime SelectedDate
        {
            get
            {
                if (PayloadValue == null)
                {
                    return DateTime.Now.Date;
                }

                // The setter stores a DateTime, but a string stored by other code is also parsed,
                // using the current culture.
                if (PayloadValue is DateTime storedDate)
                {
                    return storedDate.Date;
                }

                if (DateTime.TryParse(PayloadValue.ToString(), out var date))
                {
                    return date.Date;
                }
                
                if (DefaultValue != null && DefaultValue.ToString().Equals("now", StringComparison.CurrentCultureIgnoreCase))
                {
                    return DateTime.Now.Date;
                }
                
                // MinValue marks a stored value that neither parses nor is covered by a "now"
                // default.
                return DateTime.MinValue;
            }

            set
            {
                // Stores the DateTime object, not a string, which is why the getter and
                // ApplyValidation call ToString on the payload before checking it.
                PayloadValue = value;
                RaiseCurrentPropertyChanged(nameof(SelectedDate));
            }
        }

        /// <summary>
        /// A value equal to a "now" default becomes today. A value equal to any other default is
        /// parsed as yyyy-MM-dd. Anything else goes through DateTime.Parse. Null, empty input and
        /// swallowed parse failures keep the previous value.
        /// </summary>
        public override void SetValue(object value)
        {
            try
            {
                if (value != null)
                {
                    if (DefaultValue != null && DefaultValue.ToString().Equals(value.ToString(), StringComparison.CurrentCultureIgnoreCase) && DefaultValue.ToString().Equals("now", StringComparison.CurrentCultureIgnoreCase))
                    {
                        SelectedDate = DateTime.Now.Date;
                    }
                    else if (DefaultValue != null && DefaultValue.ToString().Equals(value.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        SelectedDate = DateTime.ParseExact(DefaultValue.ToString(), "yyyy-MM-dd",
                            CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        var valueString = value.ToString();
                        if (valueString != string.Empty)
                        {
                            // Parsing uses the current culture and drops the time, so an input
                            // carrying 14:30 keeps only its day.
                            SelectedDate = DateTime.Parse(valueString).Date;
                        }
                    }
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
            else if (DefaultValue != null && !DefaultValue.ToString().Equals("now", StringComparison.CurrentCultureIgnoreCase))
            {
                // A fixed yyyy-MM-dd default is a placeholder. Selecting that same day, or having
                // a default that does not parse, is Invalid.
                try
                {
                    DateTime defaultDate = DateTime.ParseExact(DefaultValue.ToString(), "yyyy-MM-dd",
                        CultureInfo.InvariantCulture);

                    if (defaultDate.Date == SelectedDate.Date)
                    {
                        IsValid = EnumValidationStatus.Invalid;
                    }
                    else
                    {
                        IsValid = EnumValidationStatus.Valid;
                    }
                }
                catch
                {
                    IsValid = EnumValidationStatus.Invalid;
                }
            }
            else
            {
                // Any non-empty value passes without a parse check, and SelectedDate reads an
                // unparseable one as MinValue.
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
