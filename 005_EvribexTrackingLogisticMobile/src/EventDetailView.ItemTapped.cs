/*
 * Opens an EventItemInformationView for a tapped EventItem row, then clears the list selection.
 * Also builds a two-column grid template whose labels bind to the DocumentTypeTranslated,
 * DocumentNumber and DocumentDate properties of each row's binding context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Evribex.Tracking.Logistic.Mobile.UI;
using Evribex.Tracking.Logistic.Mobile.Views;

namespace Evribex.Tracking.Logistic.Mobile
{
	public partial class EventDetailView : BaseContentPage
	{

		void List_OnItemTapped(object sender, ItemTappedEventArgs e)
		{
			// Returns early when the tap carries no item, so the cast below never runs on null.
			if (e.Item == null)
			{
				return;
			}

			var eventItem = (EventItem)e.Item;
			var page = new EventItemInformationView(eventItem);
			// PushAsync is not awaited, so the deselect runs before navigation finishes.
			Navigation.PushAsync(page);

			// Manually deselect item
			((ListView)sender).SelectedItem = null;
		}

		/// <summary>
		/// Each read of this property creates a new DataTemplate, which calls CreateDocumentView to
		/// build a separate grid per templated row.
		/// </summary>
		static DataTemplate DocumentTemplate => new DataTemplate(CreateDocumentView);

		static object CreateDocumentView()
		{
			var grid = new Grid
			{
				Padding = new Thickness(4)
			};
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var documentType = new Label();
			Grid.SetRow(documentType, 0);
			Grid.SetColumn(documentType, 0);
			documentType.SetBinding(Label.TextProperty, "DocumentTypeTranslated");
			grid.Children.Add(documentType);

			var documentNumber = new Label
			{
				HorizontalOptions = LayoutOptions.Start,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			Grid.SetRow(documentNumber, 0);
			Grid.SetColumn(documentNumber, 1);
			documentNumber.SetBinding(Label.TextProperty, "DocumentNumber");
			grid.Children.Add(documentNumber);

			var documentDate = new Label
			{
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
			};
			// The date goes under the number in the right column, so the left cell of row 1 stays
			// empty.
			Grid.SetRow(documentDate, 1);
			Grid.SetColumn(documentDate, 1);
			documentDate.SetBinding(Label.TextProperty, "DocumentDate");
			grid.Children.Add(documentDate);

			return grid;
		}
	}
}
