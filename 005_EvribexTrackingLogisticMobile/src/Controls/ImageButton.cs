/*
 * A button that shows only an image on a transparent background. Its bindable Image property feeds
 * the Source of the base Xamarin.Forms ImageButton.
 */
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile.Controls
{
    /// <summary>
    /// A button showing only an image (XAML names the image Image).
    /// </summary>
    public class ImageButton : Xamarin.Forms.ImageButton
    {
        /// <summary>
        /// The change callback copies each new Image value into Source. A value set on Source
        /// directly does not flow back into Image.
        /// </summary>
        public static readonly BindableProperty ImageProperty =
            BindableProperty.Create(nameof(Image), typeof(ImageSource), typeof(ImageButton), propertyChanged: (b, o, n) => ((ImageButton)b).Source = (ImageSource)n);

        public ImageButton()
        {
            BackgroundColor = Color.Transparent;
        }

        public ImageSource Image
        {
            get => (ImageSource)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }
    }
}
