using Evribex.Tracking.Logistic.Mobile.Enums;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile.Controls
{
    /// <summary>
    /// The app's navigation page; the platform renderer animates each push and pop with TransitionType.
    /// </summary>
    public class TransitionNavigationPage : NavigationPage
    {
        public static readonly BindableProperty TransitionTypeProperty =
            BindableProperty.Create(nameof(TransitionType), typeof(TransitionType), typeof(TransitionNavigationPage), TransitionType.SlideFromRight);

        public TransitionNavigationPage(Page root) : base(root)
        {
        }

        public TransitionType TransitionType
        {
            get => (TransitionType)GetValue(TransitionTypeProperty);
            set => SetValue(TransitionTypeProperty, value);
        }
    }
}
