using Evribex.Tracking.Logistic.Mobile.UI;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// A field filled from a list: focusing it opens the page's suggestion list, a scan button scans into it.
    /// </summary>
    public class InputAutoCompleteView : DynamicPropertyControl
    {
        private DynamicPropertiesViewModel dynamicPropertiesViewModel;

        public InputAutoCompleteView()
        {
            var entry = new Entry { IsReadOnly = true };
            entry.SetBinding(Entry.TextProperty, nameof(InputAutoCompleteViewModel.Text));
            entry.SetBinding(Entry.PlaceholderProperty, nameof(Input.Display));
            entry.SetBinding(IsEnabledProperty, nameof(Input.Enabled));
            entry.Focused += OnFocused;
            var scanButton = new ImageButton { Source = ImageSource.FromResource(Images.ImageConstants.AutoCompleteScan), BackgroundColor = Color.Transparent };
            scanButton.SetBinding(IsVisibleProperty, nameof(Input.ScanButtonVisible));
            scanButton.Clicked += OnScanFieldTapped;
            Content = InputLayout.Create(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { entry, scanButton } });
        }

        /// <summary>
        /// The page's view model, whose suggestion list this field fills.
        /// </summary>
        public void SetDynamicPropertiesBindingContent(DynamicPropertiesViewModel viewModel)
        {
            dynamicPropertiesViewModel = viewModel;
        }
    }
}
