/*
 * Declares an Entry subclass whose constructor is empty and which adds no members, so it behaves
 * exactly like a plain Entry.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile.Controls.EventList
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class EventListSearchEntry : Entry
    {
        public EventListSearchEntry()
        {
        }
    }
}
