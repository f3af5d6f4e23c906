/*
 * Hosts the event list: when the binding context becomes an EventListViewModel, the page asks it
 * to load the list, and list taps go to the same model to open an event's detail page.
 */
using Evribex.Tracking.Logistic.Mobile.Controls.EventList;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Views;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventListView : BaseContentPage
    {
        public EventListView()
        {
            InitializeComponent();
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            // Ties the filter popup to the filter button.
            FilterPopUp.RelatedElement = FilterButton;
        }

        protected override GoBackBehaviour GoBackBehaviour => GoBackBehaviour.GoCalendar;

        protected override async void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Runs on every context change; contexts of any other type are ignored.
            if (this.BindingContext is EventListViewModel viewModel)
            {
                await viewModel.InitEventsListScreen();
            }
        }

        private async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Reads the tapped row from the list's SelectedItem, and the cast throws if it is not
            // an EventItem.
            EventItem item = (EventItem)((Xamarin.Forms.ListView)sender).SelectedItem;

            if (this.BindingContext is EventListViewModel viewModel)
            {
                await viewModel.OpenEventDetailPage(item);
            }
        }
    }

}
