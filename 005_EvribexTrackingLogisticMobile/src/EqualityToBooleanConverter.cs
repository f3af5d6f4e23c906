/*
 * Binding converter that yields true when the bound value equals the converter parameter by
 * object.Equals, so two nulls match but a string "1" never matches an int 1; it works one way
 * only.
 */
using System;
using System.Globalization;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class EqualityToBooleanConverter : Xamarin.Forms.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return object.Equals(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
