using System;
using System.Globalization;
using Xamarin.Forms;

namespace PriteTia.Converters
{
    /// <summary>
    /// Base of the app's converters, which only convert from the view model to the view.
    /// </summary>
    public abstract class OneWayConverter : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
