/*
 * Binding converter that turns a colour string into a Xamarin.Forms Color: the literal "Accent"
 * maps to the platform accent colour and anything else is parsed as hex, with null treated as an
 * empty string; ConvertBack just returns null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class StringToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var colorName = value?.ToString() ?? string.Empty;
            switch (colorName)
            {
                case "Accent":
                    return Color.Accent;
                default:
                    return Color.FromHex(colorName);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
