// Stands in for Xamarin.Forms.GoogleMaps: pins, shapes and marker bitmaps, kept as data.
using System;
using System.Collections.Generic;
using System.IO;

namespace Xamarin.Forms.GoogleMaps
{
    public enum PinType
    {
        Generic,
        Place,
        SavedPin,
        SearchResult
    }

    /// <summary>A marker bitmap; Id names it so native bitmaps can be shared.</summary>
    public sealed class BitmapDescriptor
    {
        internal BitmapDescriptor(Stream stream, string id)
        {
            Stream = stream;
            Id = id;
        }

        public string Id { get; }
        public Stream Stream { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromStream(Stream stream, string id = null) => new BitmapDescriptor(stream, id);
    }

    /// <summary>A marker at Position; the default marker's image sits above that point.</summary>
    public class Pin
    {
        public PinType Type { get; set; }
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
        public BitmapDescriptor Icon { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsDraggable { get; set; }
        public bool Flat { get; set; }
        public float Rotation { get; set; }
        public float Transparency { get; set; }
        public int ZIndex { get; set; }
        public object Tag { get; set; }
    }

    /// <summary>A closed shape; taps raise Clicked (sender: the polygon) when IsClickable.</summary>
    public class Polygon
    {
        public IList<Position> Positions { get; } = new List<Position>();
        public float StrokeWidth { get; set; } = 1f;
        public Color StrokeColor { get; set; } = Color.Blue;
        public Color FillColor { get; set; } = Color.Blue;
        public bool IsClickable { get; set; }
        public int ZIndex { get; set; }
        public object Tag { get; set; }

        public event EventHandler Clicked;

        /// <summary>Raises Clicked as a tap on the shape does.</summary>
        public void SendTap() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>A line through Positions; taps raise Clicked (sender: the polyline) when IsClickable.</summary>
    public class Polyline
    {
        public IList<Position> Positions { get; } = new List<Position>();
        public float StrokeWidth { get; set; } = 1f;
        public Color StrokeColor { get; set; } = Color.Blue;
        public bool IsClickable { get; set; }
        public int ZIndex { get; set; }
        public object Tag { get; set; }

        public event EventHandler Clicked;

        /// <summary>Raises Clicked as a tap on the line does.</summary>
        public void SendTap() => Clicked?.Invoke(this, EventArgs.Empty);
    }
}
