/*
 * Converts a bound value to a bool, true only for a string holding a non-whitespace character, for
 * example to show a view when text is present. It is also a markup extension that returns itself,
 * so XAML can use it inline.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile.UI
{
    public class StringNullOrEmptyBoolConverter : IMarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-strings become null via "as", so an int 5 yields false.
            return !string.IsNullOrWhiteSpace(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only.
            throw new NotImplementedException();
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
