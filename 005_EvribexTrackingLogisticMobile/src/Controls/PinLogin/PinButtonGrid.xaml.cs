/*
 * Grid that sizes every child as a square fitted to a 3-column by 4-row keypad layout each time it
 * is laid out. It rounds PinButton children and scales their font from that size. Portrait keeps
 * the spacing, and landscape drops it to fit.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile.Controls.PinLogin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class PinButtonGrid: Xamarin.Forms.Grid
    {
        /// <summary>
        /// Fraction removed from each side; at 0 the full cell size is used.
        /// </summary>
        private const double BUTTON_REDUCE_FACTOR = 0;

        public PinButtonGrid()
        {
            base.ColumnSpacing = 15;
            base.RowSpacing = 20;
        }
        
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Skips the zero-sized passes that can come before real layout.
            if (width > 0 || height > 0)
            {
                if (height > width)
                {
                    base.ColumnSpacing = 15;
                    base.RowSpacing = 20;
                }
                else
                {
                    base.ColumnSpacing = 0;
                    base.RowSpacing = 0;
                }
                foreach (var child in base.Children)
                {
                    // The cell side is the smaller of column width and row height. For example, at
                    // 300 by 500 in portrait: (300-30)/3 = 90 and (500-60)/4 = 110, so children
                    // become 90 by 90.
                    double widthPerColumn = (width - (2 * base.ColumnSpacing)) / 3;
                    double heightPerRow = (height - (3 * base.RowSpacing)) / 4;
                    if (widthPerColumn < heightPerRow)
                    {
                        child.WidthRequest = widthPerColumn - (widthPerColumn * BUTTON_REDUCE_FACTOR);
                        child.HeightRequest = widthPerColumn - (widthPerColumn * BUTTON_REDUCE_FACTOR);
                    }
                    else
                    {
                        child.WidthRequest = heightPerRow - (heightPerRow * BUTTON_REDUCE_FACTOR);
                        child.HeightRequest = heightPerRow - (heightPerRow * BUTTON_REDUCE_FACTOR);
                    }


                    if (child is PinButton control)
                    {
                        // A radius of half the width makes the square button round; for 90, that
                        // is a radius of 45 and a font size of 30.
                        control.CornerRadius = (int) (control.WidthRequest / 2);
                        control.FontSize = control.WidthRequest / 3;
                    }
                }

                base.VerticalOptions = LayoutOptions.CenterAndExpand;
                base.HorizontalOptions = LayoutOptions.CenterAndExpand;
            }
        }
    }
}
