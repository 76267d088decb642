using System;
using System.Collections;
using System.Globalization;
using PriteTia.Models;
using Xamarin.Forms;

namespace PriteTia.Converters
{
    /// <summary>
    /// Visible when the value is not null.
    /// </summary>
    public class ObjectToVisibilityConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value != null;
    }

    /// <summary>
    /// Visible when the bool is false.
    /// </summary>
    public class InverseVisibilityConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool visible && visible);
    }

    /// <summary>
    /// Visible when the text is not empty.
    /// </summary>
    public class StringToVisibilityConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !string.IsNullOrEmpty(value as string);
    }

    /// <summary>
    /// Visible when the collection has at least one item.
    /// </summary>
    public class EnumerableToVisibilityConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is IEnumerable items && items.GetEnumerator().MoveNext();
    }

    /// <summary>
    /// Visible when an address is set.
    /// </summary>
    public class AddressToVisibilityConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is Address;
    }

    /// <summary>
    /// Always hidden on Android; elsewhere visible unless the value is false.
    /// </summary>
    public class HideAndroidVisibilityConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            Device.RuntimePlatform != Device.Android && !(value is bool visible && !visible);
    }

    /// <summary>
    /// Visible when the occurrence has a start date to show.
    /// </summary>
    public class PublicEventOccurenceToDateRangeVisibilityConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is EventOccurrence occurrence && !string.IsNullOrWhiteSpace(occurrence.StartDate);
    }
}
