/*
 * A page that lists an event's items, with the translated event type as its title. Each text cell
 * shows the item code as its main text and the product description as its detail.
 */
using System.Linq;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// The items of an event, one row each: code, product and quantity.
    /// </summary>
    public class EventItemInformationView : ContentPage
    {
        public EventItemInformationView(EventItem eventItem)
        {
            Title = eventItem.EventTypeTranslated;
            var template = new DataTemplate(typeof(TextCell));
            template.SetBinding(TextCell.TextProperty, nameof(ItemDetail.ItemCode));
            template.SetBinding(TextCell.DetailProperty, nameof(ItemDetail.ProductDescription));
            // The items are copied into a list once, when the page is built, so later changes to
            // the event's items do not reach the page.
            Content = new ListView
            {
                ItemsSource = eventItem.Event.Items.ToList().Select(i => new ItemDetail(i)).ToList(),
                ItemTemplate = template,
            };
        }
    }
}
