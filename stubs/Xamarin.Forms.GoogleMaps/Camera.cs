// Stands in for Xamarin.Forms.GoogleMaps: camera positions, camera updates and the map's event data.
using System;

namespace Xamarin.Forms.GoogleMaps
{
    /// <summary>Where the camera looks (Target) and how close (Zoom, 0 = whole world 256 units wide, each step doubles).</summary>
    public sealed class CameraPosition : IEquatable<CameraPosition>
    {
        public CameraPosition(Position target, double zoom, double bearing = 0d, double tilt = 0d)
        {
            Target = target;
            Zoom = zoom;
            Bearing = bearing;
            Tilt = tilt;
        }

        public Position Target { get; }
        public double Zoom { get; }
        public double Bearing { get; }
        public double Tilt { get; }

        public bool Equals(CameraPosition other) => other is not null && Target == other.Target
            && Zoom == other.Zoom && Bearing == other.Bearing && Tilt == other.Tilt;
        public override bool Equals(object obj) => Equals(obj as CameraPosition);
        public override int GetHashCode() => HashCode.Combine(Target, Zoom, Bearing, Tilt);
        public override string ToString() => $"{Target} z{Zoom}";
    }

    /// <summary>A camera move to apply with Map.MoveCamera/AnimateCamera or Map.InitialCameraUpdate.</summary>
    public sealed class CameraUpdate
    {
        internal CameraUpdate(CameraPosition cameraPosition) => CameraPosition = cameraPosition;

        public CameraPosition CameraPosition { get; }
        public Position Position => CameraPosition.Target;
        public double Zoom => CameraPosition.Zoom;
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewPositionZoom(Position position, double zoom) =>
            new CameraUpdate(new CameraPosition(position, zoom));

        public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition) => new CameraUpdate(cameraPosition);
    }

    public sealed class CameraMoveStartedEventArgs : EventArgs
    {
        public CameraMoveStartedEventArgs(bool isGesture) => IsGesture = isGesture;

        /// <summary>True when the user's gesture moved the camera, false when the code did.</summary>
        public bool IsGesture { get; }
    }

    public sealed class CameraIdledEventArgs : EventArgs
    {
        public CameraIdledEventArgs(CameraPosition position) => Position = position;

        public CameraPosition Position { get; }
    }

    public sealed class MapClickedEventArgs : EventArgs
    {
        public MapClickedEventArgs(Position point) => Point = point;

        public Position Point { get; }
    }

    public sealed class MapLongClickedEventArgs : EventArgs
    {
        public MapLongClickedEventArgs(Position point) => Point = point;

        public Position Point { get; }
    }

    public sealed class PinClickedEventArgs : EventArgs
    {
        public PinClickedEventArgs(Pin pin) => Pin = pin;

        public Pin Pin { get; }

        /// <summary>A handler sets this to keep the map from selecting the pin.</summary>
        public bool Handled { get; set; }
    }

    public sealed class SelectedPinChangedEventArgs : EventArgs
    {
        public SelectedPinChangedEventArgs(Pin selectedPin) => SelectedPin = selectedPin;

        public Pin SelectedPin { get; }
    }

    public sealed class InfoWindowClickedEventArgs : EventArgs
    {
        public InfoWindowClickedEventArgs(Pin pin) => Pin = pin;

        public Pin Pin { get; }
    }
}
