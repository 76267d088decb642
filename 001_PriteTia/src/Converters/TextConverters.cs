using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PriteTia.Helpers;
using PriteTia.Models;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace PriteTia.Converters
{
    /// <summary>
    /// Text in capitals, as headings show it.
    /// </summary>
    public class CapitalizationConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value?.ToString().ToUpper(culture);
    }

    /// <summary>
    /// The first message of a validation's error list.
    /// </summary>
    public class FirstValidationErrorConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => (value as IEnumerable<string>)?.FirstOrDefault();
    }

    public class EnumerableToFirstItemConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => (value as IEnumerable)?.Cast<object>().FirstOrDefault();
    }

    /// <summary>
    /// A category icon name to its icon font glyph.
    /// </summary>
    public class TextToIcomoonFontConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => ThingsToDoCategoryExtensions.GetGlyph(value as string);
    }

    /// <summary>
    /// A category colour such as "#005a94" to a Color.
    /// </summary>
    public class CategoryTextToColourConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => ThingsToDoCategoryExtensions.GetColour(value as string);
    }

    /// <summary>
    /// Hands the map's camera-idle event arguments to the command.
    /// </summary>
    public class CameraIdledEventArgsConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value as CameraIdledEventArgs;
    }

    /// <summary>
    /// Hands the clicked pin's feature (its Tag) to the command.
    /// </summary>
    public class PinClickedEventArgsConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => (value as PinClickedEventArgs)?.Pin?.Tag;
    }

    /// <summary>
    /// "Email" or "WebSite" glyph for a link.
    /// </summary>
    public class ExternalLinkTypeToIconConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            ResourceHelper.GetResourceValue(value is ExternalLinkType.Email ? "Email" : "WebSite");
    }

    public class BinTypeToTitleTextConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is int binTypeId && binTypeId == (int)BinType.Yellow ? Copy.BinYellow : Copy.BinGreen;
    }

    public class BinTypeToColorConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            ResourceHelper.GetResourceValue(value is int binTypeId && binTypeId == (int)BinType.Yellow ? "RecycleBin" : "GeneralBin");
    }

    /// <summary>
    /// One of the ten event colours of the theme (EventColorOne to EventColorTen).
    /// </summary>
    public class PublicEventColorEnumToColorConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => ResourceHelper.GetResourceValue($"EventColor{value}");
    }

    /// <summary>
    /// A day heading of the events list, e.g. "Today" or "Saturday 5 March".
    /// </summary>
    public class PublicEventDateToGroupHeaderTextConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is DateTime date ? (date.Date == DateTime.Today ? Copy.Today : date.ToString("dddd d MMMM")) : null;
    }

    /// <summary>
    /// When an occurrence runs. A parameter of "False" leaves out the date of a one-day occurrence
    /// (the list heading already shows it) and gives the times only.
    /// </summary>
    public class PublicEventOccurenceToDateRangeTextConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is EventOccurrence occurrence) || string.IsNullOrWhiteSpace(occurrence.StartDate))
            {
                return null;
            }

            var start = occurrence.StartDateTime;
            var end = occurrence.EndDateTime;
            if ("False".Equals(parameter as string, StringComparison.OrdinalIgnoreCase) && start.Date == end.Date)
            {
                return end > start ? $"{start:h:mm tt} - {end:h:mm tt}" : $"{start:h:mm tt}";
            }

            return StringHelpers.GetDateString(start, end, isEvent: true);
        }
    }

    /// <summary>
    /// Shows the text as a link.
    /// </summary>
    public class SettingsTextToFormattedStringConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var formattedString = new FormattedString();
            formattedString.Spans.Add(new Span
            {
                Text = value as string,
                TextDecorations = TextDecorations.Underline,
                TextColor = (Color)ResourceHelper.GetResourceValue("Primary")
            });
            return formattedString;
        }
    }

    /// <summary>
    /// Wraps HTML in a page styled with the theme's text and link colours. A HtmlSourceConfiguration
    /// parameter sets the background, padding and colours it gives.
    /// </summary>
    public class HtmlSourceConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var config = parameter as HtmlSourceConfiguration ?? new HtmlSourceConfiguration();
            var text = config.TextColour ?? (Color)ResourceHelper.GetResourceValue("Text");
            var link = config.LinkColour ?? (Color)ResourceHelper.GetResourceValue("DefaultHtmlLinkColour");
            var visited = config.LinkVisitedColour ?? (Color)ResourceHelper.GetResourceValue("DefaultHtmlLinkVisitedColour");
            var background = config.BodyBackgroundColour.HasValue ? $"background-color:{config.BodyBackgroundColour.Value.ToHtmlColor()};" : string.Empty;
            var padding = string.IsNullOrEmpty(config.BodyPadding) ? string.Empty : $"padding:{config.BodyPadding};";
            var style = $"body{{margin:0;{padding}{background}color:{text.ToHtmlColor()};font-family:sans-serif;}}a{{color:{link.ToHtmlColor()};}}a:visited{{color:{visited.ToHtmlColor()};}}";

            return new HtmlWebViewSource
            {
                Html = $"<html><head><meta name='viewport' content='width=device-width, initial-scale=1'><style>{style}</style></head><body>{value}</body></html>"
            };
        }
    }
}
