/*
 * Form field that holds a date and optional time as a round-trip string in PayloadValue.
 * SelectedDate parses that string and writes it back. DisplayCalendar drives a date prompt and
 * then a time prompt through the private _date and _time bridges, which merge the chosen parts
 * into the stored value. SetValue loads an initial value, with special handling for DefaultValue.
 * ApplyValidation then sets IsValid and the colour from the stored string.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Evribex.Tracking.Logistic.Mobile.UI;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class InputDateTimeViewModel : Input
    {
        public InputDateTimeViewModel()
        {
            // A tap on the field runs DisplayCalendar through this command.
            DateTimeSelectedCommand = new SimpleCommand(DisplayCalendar);
        }

        public SimpleCommand DateTimeSelectedCommand { get; set; }

        public async Task DisplayCalendar()
        {
            // The date prompt starts on the stored day. When nothing is stored yet, SelectedDate
            // falls back to now, so the prompt opens on today. Cancelling leaves Ok false and
            // changes nothing.
            var dateResult = await UserDialogs.Instance.DatePromptAsync(new DatePromptConfig { IsCancellable = true, SelectedDate = SelectedDate?.Date });
            if (dateResult.Ok)
            {
                // Writing _date replaces only the calendar day and keeps any time of day already
                // stored.
                _date = dateResult.SelectedDate;

                // DateOnly skips the time prompt, and SelectedDate's getter also truncates its
                // result to midnight.
                if (!DateOnly)
                {
                    var timeResult =
                        await UserDialogs.Instance.TimePromptAsync(new TimePromptConfig { IsCancellable = true, SelectedTime = _time });
                    // _time's setter rebuilds the value as midnight of the stored day plus this
                    // span, so 14:30 gives that day at 14:30.
                    _time = timeResult.SelectedTime;
                }
            }
        }

        /// <summary>
        /// Returns null only when the stored string does not parse and DefaultValue is not "now".
        /// The cast requires PayloadValue to be a string or null, and the setter always stores a
        /// string.
        /// </summary>
        public DateTimeOffset? SelectedDate
        {
            get
            {
                DateTimeOffset? date = null;
                
                // Nothing stored yet reads as the current moment rather than null.
                if (PayloadValue == null)
                {
                    date = DateTimeOffset.Now;
                }
                else if (DateTimeOffset.TryParse((string)PayloadValue, out var d))
                {
                    date = d;
                }
                else if (DefaultValue != null && DefaultValue.ToString().Equals("now", StringComparison.CurrentCultureIgnoreCase))
                {
                    date = DateTimeOffset.Now;
                }
                
                // DateOnly drops the time of day, so a stored 14:30 reads as midnight of the same
                // day.
                if (DateOnly && date != null)
                {
                    return date.Value.Date;
                }
                
                return date;
            }

            set
            {
                // Stores the value as a round-trip string.
                PayloadValue = value?.ToString("o", CultureInfo.InvariantCulture);
                RaiseCurrentPropertyChanged(nameof(SelectedDate));
            }
        }

        /// <summary>
        /// Private bridge for DisplayCalendar: its getter preselects the time prompt, and its
        /// setter merges the chosen time into the stored day.
        /// </summary>
        private TimeSpan _time
        {
            get
            {
                // With no resolvable date, the prompt gets a zero span.
                if (!SelectedDate.HasValue)
                {
                    return TimeSpan.Zero;
                }

                return TimeSpan.FromTicks(SelectedDate.Value.Ticks);
            }

            set
            {
                // A time cannot be stored without a day, so it is dropped while SelectedDate is
                // null.
                if (!SelectedDate.HasValue)
                {
                    return;
                }

                var date = SelectedDate.Value;
                // Date has an unspecified kind, so this constructor applies the local offset,
                // giving local midnight of the stored day.
                date = new DateTimeOffset(date.Date);
                SelectedDate = date.AddTicks(value.Ticks);
            }
        }

        /// <summary>
        /// Write-only, and used only by DisplayCalendar to replace the day part.
        /// </summary>
        private DateTime _date
        {
            set
            {
                if (!SelectedDate.HasValue)
                {
                    // With no existing value, the time of day becomes midnight.
                    SelectedDate = new DateTimeOffset(value.Date);
                    return;
                }

                var date = new DateTimeOffset(value.Date);

                // Keeps the old time of day, so a stored 08:15 combined with a newly picked day
                // gives 08:15 on the new day.
                SelectedDate = date.AddTicks(SelectedDate.Value.TimeOfDay.Ticks);
            }
        }

        public bool DateOnly { get; set; }

        /// <summary>
        /// A value equal to a "now" default becomes the current moment. A value equal to any other
        /// default is parsed exactly as yyyy-MM-dd. Anything else goes through
        /// DateTimeOffset.Parse. Null, an empty string, or any exception swallowed by the catch
        /// leaves the previous value in place.
        /// </summary>
        public override void SetValue(object value)
        {
            try
            {
                if (value != null)
                {
                    if (DefaultValue != null && DefaultValue.ToString().Equals(value.ToString(), StringComparison.CurrentCultureIgnoreCase) && DefaultValue.ToString().Equals("now", StringComparison.CurrentCultureIgnoreCase))
                    {
                        SelectedDate = DateTimeOffset.Now;
                    }
                    else if (DefaultValue != null && DefaultValue.ToString().Equals(value.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        // The parsed DateTime converts implicitly to a DateTimeOffset at the local
                        // offset.
                        SelectedDate = DateTime.ParseExact(DefaultValue.ToString(), "yyyy-MM-dd",
                            CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        var valueString = value.ToString();
                        if (valueString != string.Empty)
                        {
                            SelectedDate = DateTimeOffset.Parse(valueString);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets IsValid from the stored string, then recomputes the colour. The status-changed
        /// event is raised only when force is true.
        /// </summary>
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
            else if (DefaultValue != null && !DefaultValue.ToString().Equals("now", StringComparison.CurrentCultureIgnoreCase))
            {
                // A fixed default date acts as a placeholder the user must change. A selection on
                // the same day as the default is Invalid, and so is a default not written as
                // yyyy-MM-dd.
                try
                {
                    DateTimeOffset defaultDate = DateTimeOffset.ParseExact(DefaultValue.ToString(), "yyyy-MM-dd",
                        CultureInfo.InvariantCulture);
                    var inDate = defaultDate.Date;
                    if (inDate == SelectedDate?.Date)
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
                // With no default, or with a "now" default, any stored string that parses is
                // Valid.
                if (PayloadValue != null && DateTimeOffset.TryParse((string)PayloadValue, out _))
                {
                    IsValid = EnumValidationStatus.Valid;
                }
                else
                {
                    IsValid = EnumValidationStatus.Invalid;
                }
            }
            
            ValidationStatusColor = CalculateValidationStatusColor(Enabled, IsValid);

            if (force)
            {
                RaisePropertyValidStatusChanged();
            }
        }

        /// <summary>
        /// Forces the Invalid state and its colour without raising the status-changed event.
        /// </summary>
        public void MarkAsInvalid()
        {
            IsValid = EnumValidationStatus.Invalid;
            ValidationStatusColor = CalculateValidationStatusColor(Enabled, IsValid);
        }
    }
}
