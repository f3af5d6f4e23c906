/*
 * A Label subclass that adds two integer bindable properties, Lines and MaxLines, so they can be
 * set from XAML or through data binding.
 */
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class MultiLineLabel : Label
    {
        /// <summary>
        /// A value of -1 is used as the default when neither property has been set.
        /// </summary>
        private static readonly int defaultLineSetting = -1;
        private static readonly int defaultMaxLineSetting = -1;

        /// <summary>
        /// The registered name "Lines" matches the CLR property below, which XAML and binding rely
        /// on to connect the two.
        /// </summary>
        public static readonly BindableProperty LinesProperty =
            BindableProperty.Create("Lines", typeof(int),
                typeof(MultiLineLabel), defaultLineSetting);

        public static readonly BindableProperty MaxLinesProperty =
            BindableProperty.Create("MaxLines", typeof(int),
                typeof(MultiLineLabel), defaultMaxLineSetting);

        public int Lines
        {
            get => (int)GetValue(LinesProperty);
            set => SetValue(LinesProperty, value);
        }

        public int MaxLines
        {
            get => (int)GetValue(MaxLinesProperty);
            set => SetValue(MaxLinesProperty, value);
        }
    }
}
