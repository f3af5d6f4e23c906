/*
 * Holds one event type for a filter list together with an on/off flag, and exposes the type's
 * translated name plus an icon name and a color that switch with the flag, for data binding.
 */
using System.ComponentModel;
using Evribex.Tracking.Logistic;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class EventFilterItem : INotifyPropertyChanged
    {
        private bool _active;

        public event PropertyChangedEventHandler PropertyChanged;

        public EventTypes EventType { get; set; }

        public string EventTypeTranslated => ResourceHelper.GetEventFromResources(EventType);

        public bool Active
        {
            get => _active;
            set
            {
                // Only SelectedIcon and Color are announced, not Active itself. Both read _active,
                // so the new value must be stored before the events fire.
                _active = value;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedIcon)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Color)));
            }
        }

        public string SelectedIcon
        {
            get
            {
                if (!Active)
                {
                    return "far-circle";
                }

                return "fas-check-circle";
            }
        }

        public Color Color
        {
            get
            {
                if (!Active)
                {
                    return Color.Gray;
                }

                return Color.Green;
            }
        }
    }
}
