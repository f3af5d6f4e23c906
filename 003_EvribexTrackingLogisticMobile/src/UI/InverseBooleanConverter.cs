/*
 * Negates a boolean binding value in both directions; as a markup extension it returns itself so
 * that XAML can use it inline.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile.UI
{
    /// <summary>
    /// Shows the opposite of a boolean (XAML: {ui:InverseBooleanConverter}).
    /// </summary>
    public class InverseBooleanConverter : IMarkupExtension, IValueConverter
    {
        /// <summary>
        /// Null or any non-boolean value counts as false, so it converts to true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
