// Stands in for Xamarin.Forms.GoogleMaps: the map view. Nothing is drawn: pins, shapes, selection and camera are
// state the app and tests read; the Send* methods are what a screen's taps and gestures do to the map.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms.GoogleMaps
{
    public enum MapType
    {
        Street,
        Satellite,
        Hybrid,
        Terrain,
        None
    }

    /// <summary>Which user gestures and controls the map allows.</summary>
    public sealed class UiSettings
    {
        public bool ScrollGesturesEnabled { get; set; } = true;
        public bool ZoomGesturesEnabled { get; set; } = true;
        public bool RotateGesturesEnabled { get; set; } = true;
        public bool TiltGesturesEnabled { get; set; } = true;
        public bool ZoomControlsEnabled { get; set; } = true;
        public bool CompassEnabled { get; set; } = true;
        public bool MyLocationButtonEnabled { get; set; }
        public bool MapToolbarEnabled { get; set; } = true;
    }

    /// <summary>
    /// A Web Mercator map: at zoom z the world is 256 * 2^z dp wide. The camera (CameraPosition) and the region it shows
    /// (VisibleRegion, from the view's size, or a 360 x 640 dp phone screen before layout) are null until the first
    /// InitialCameraUpdate or camera move. CameraIdled follows each burst of moves on the main thread.
    /// </summary>
    public class Map : View
    {
        private const double WorldSize = 256d;
        private const double MinZoom = 2d;
        private const double MaxZoom = 21d;
        private bool _cameraMoved;
        private bool _idledPending;

        public static readonly BindableProperty MapTypeProperty =
            BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);

        public static readonly BindableProperty MyLocationEnabledProperty =
            BindableProperty.Create(nameof(MyLocationEnabled), typeof(bool), typeof(Map), false);

        public static readonly BindableProperty IsTrafficEnabledProperty =
            BindableProperty.Create(nameof(IsTrafficEnabled), typeof(bool), typeof(Map), false);

        public static readonly BindableProperty SelectedPinProperty =
            BindableProperty.Create(nameof(SelectedPin), typeof(Pin), typeof(Map), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((Map)b).SelectedPinChanged?.Invoke(b, new SelectedPinChangedEventArgs((Pin)n)));

        public static readonly BindableProperty InitialCameraUpdateProperty =
            BindableProperty.Create(nameof(InitialCameraUpdate), typeof(CameraUpdate), typeof(Map), null,
                propertyChanged: (b, o, n) => ((Map)b).OnInitialCameraUpdateChanged((CameraUpdate)n));

        public static readonly BindableProperty CameraPositionProperty =
            BindableProperty.Create(nameof(CameraPosition), typeof(CameraPosition), typeof(Map), null, BindingMode.OneWayToSource);

        public Map()
        {
            var pins = new ObservableCollection<Pin>();
            // A removed pin cannot stay selected.
            pins.CollectionChanged += (s, e) =>
            {
                if (SelectedPin != null && !pins.Contains(SelectedPin))
                    SelectedPin = null;
            };
            Pins = pins;
        }

        public event EventHandler<PinClickedEventArgs> PinClicked;
        public event EventHandler<SelectedPinChangedEventArgs> SelectedPinChanged;
        public event EventHandler<InfoWindowClickedEventArgs> InfoWindowClicked;
        public event EventHandler<MapClickedEventArgs> MapClicked;
        public event EventHandler<MapLongClickedEventArgs> MapLongClicked;
        public event EventHandler<CameraMoveStartedEventArgs> CameraMoveStarted;
        public event EventHandler<CameraIdledEventArgs> CameraIdled;

        public IList<Pin> Pins { get; }
        public IList<Polygon> Polygons { get; } = new List<Polygon>();
        public IList<Polyline> Polylines { get; } = new List<Polyline>();
        public UiSettings UiSettings { get; } = new UiSettings();

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        public bool MyLocationEnabled
        {
            get => (bool)GetValue(MyLocationEnabledProperty);
            set => SetValue(MyLocationEnabledProperty, value);
        }

        public bool IsTrafficEnabled
        {
            get => (bool)GetValue(IsTrafficEnabledProperty);
            set => SetValue(IsTrafficEnabledProperty, value);
        }

        public Pin SelectedPin
        {
            get => (Pin)GetValue(SelectedPinProperty);
            set => SetValue(SelectedPinProperty, value);
        }

        /// <summary>Where the camera starts; it places the camera until the first move.</summary>
        public CameraUpdate InitialCameraUpdate
        {
            get => (CameraUpdate)GetValue(InitialCameraUpdateProperty);
            set => SetValue(InitialCameraUpdateProperty, value);
        }

        public CameraPosition CameraPosition
        {
            get => (CameraPosition)GetValue(CameraPositionProperty);
            private set => SetValue(CameraPositionProperty, value);
        }

        public MapSpan VisibleRegion { get; private set; }

        /// <summary>Centres the camera on the span, zoomed so the whole span is visible.</summary>
        public void MoveToRegion(MapSpan mapSpan, bool animate = true) =>
            MoveCamera(new CameraPosition(mapSpan.Center, ZoomFor(mapSpan)), false);

        public void MoveCamera(CameraUpdate cameraUpdate) => MoveCamera(cameraUpdate.CameraPosition, false);

        public Task AnimateCamera(CameraUpdate cameraUpdate, TimeSpan? duration = null)
        {
            MoveCamera(cameraUpdate.CameraPosition, false);
            return Task.CompletedTask;
        }

        /// <summary>A user's pan or pinch to the given camera, as far as UiSettings allows.</summary>
        public void SendCameraGesture(CameraUpdate cameraUpdate)
        {
            var current = CameraPosition ?? cameraUpdate.CameraPosition;
            var target = UiSettings.ScrollGesturesEnabled ? cameraUpdate.Position : current.Target;
            var zoom = UiSettings.ZoomGesturesEnabled ? cameraUpdate.Zoom : current.Zoom;
            if (CameraPosition == null || target != current.Target || zoom != current.Zoom)
                MoveCamera(new CameraPosition(target, zoom, current.Bearing, current.Tilt), true);
        }

        /// <summary>
        /// A tap on the screen at the position: the topmost visible pin whose marker (32 x 48 dp above its point) is
        /// there gets it, else the topmost clickable polygon around it or polyline within 12 dp of it, else the map.
        /// </summary>
        public void SendTap(Position position)
        {
            var (x, y) = ToScreen(position);
            var pin = Pins.Where(p => p.IsVisible)
                .Select(p => (Pin: p, At: ToScreen(p.Position)))
                .Where(p => Math.Abs(x - p.At.X) <= 16d && y - p.At.Y >= -48d && y - p.At.Y <= 4d)
                .OrderByDescending(p => p.Pin.ZIndex)
                .Select(p => p.Pin)
                .FirstOrDefault();
            if (pin != null)
            {
                SendPinClicked(pin);
                return;
            }

            var shape = Polygons.Where(g => g.IsClickable && Encloses(g.Positions, x, y))
                .Select(g => (g.ZIndex, Tap: (Action)g.SendTap))
                .Concat(Polylines.Where(l => l.IsClickable && IsNear(l.Positions, x, y, l.StrokeWidth / 2d + 12d))
                    .Select(l => (l.ZIndex, Tap: (Action)l.SendTap)))
                .OrderByDescending(s => s.ZIndex)
                .FirstOrDefault();
            if (shape.Tap != null)
                shape.Tap();
            else
                SendMapClicked(position);
        }

        /// <summary>A tap on a pin: PinClicked, then the pin is selected unless a handler set Handled.</summary>
        public void SendPinClicked(Pin pin)
        {
            var args = new PinClickedEventArgs(pin);
            PinClicked?.Invoke(this, args);
            if (!args.Handled)
                SelectedPin = pin;
        }

        /// <summary>A tap on the map away from pins and shapes: the selection is cleared, then MapClicked.</summary>
        public void SendMapClicked(Position position)
        {
            SelectedPin = null;
            MapClicked?.Invoke(this, new MapClickedEventArgs(position));
        }

        public void SendMapLongClicked(Position position) =>
            MapLongClicked?.Invoke(this, new MapLongClickedEventArgs(position));

        public void SendInfoWindowClicked(Pin pin) =>
            InfoWindowClicked?.Invoke(this, new InfoWindowClickedEventArgs(pin));

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (CameraPosition != null)
                PlaceCamera(CameraPosition);
        }

        private void OnInitialCameraUpdateChanged(CameraUpdate cameraUpdate)
        {
            if (cameraUpdate != null && !_cameraMoved)
                PlaceCamera(cameraUpdate.CameraPosition);
        }

        private void MoveCamera(CameraPosition cameraPosition, bool isGesture)
        {
            _cameraMoved = true;
            CameraMoveStarted?.Invoke(this, new CameraMoveStartedEventArgs(isGesture));
            PlaceCamera(cameraPosition);
        }

        private void PlaceCamera(CameraPosition cameraPosition)
        {
            var camera = new CameraPosition(cameraPosition.Target, Math.Min(Math.Max(cameraPosition.Zoom, MinZoom), MaxZoom),
                cameraPosition.Bearing, cameraPosition.Tilt);
            // Near the camera a degree of longitude covers dpPerDegree, a degree of latitude 1/cos(latitude) times more.
            var dpPerDegree = WorldSize * Math.Pow(2d, camera.Zoom) / 360d;
            VisibleRegion = new MapSpan(camera.Target, ViewHeight * MapSpan.CosLatitude(camera.Target.Latitude) / dpPerDegree,
                ViewWidth / dpPerDegree);
            CameraPosition = camera;

            if (_idledPending)
                return;
            _idledPending = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                _idledPending = false;
                CameraIdled?.Invoke(this, new CameraIdledEventArgs(CameraPosition));
            });
        }

        private double ViewWidth => Width > 0 ? Width : 360d;
        private double ViewHeight => Height > 0 ? Height : 640d;

        private double ZoomFor(MapSpan span) => Math.Log2(Math.Min(ViewWidth / span.LongitudeDegrees,
            ViewHeight * MapSpan.CosLatitude(span.Center.Latitude) / span.LatitudeDegrees) * 360d / WorldSize);

        /// <summary>The position's Web Mercator point in dp at the current zoom.</summary>
        private (double X, double Y) ToScreen(Position position)
        {
            var size = WorldSize * Math.Pow(2d, CameraPosition?.Zoom ?? 0d);
            var sin = Math.Sin(Math.Min(Math.Max(position.Latitude, -85.0511), 85.0511) * Math.PI / 180d);
            return ((position.Longitude + 180d) / 360d * size, (0.5 - Math.Log((1 + sin) / (1 - sin)) / (4 * Math.PI)) * size);
        }

        private bool Encloses(IList<Position> ring, double x, double y)
        {
            var inside = false;
            for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
            {
                var (xi, yi) = ToScreen(ring[i]);
                var (xj, yj) = ToScreen(ring[j]);
                if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi) + xi)
                    inside = !inside;
            }
            return inside;
        }

        private bool IsNear(IList<Position> line, double x, double y, double tolerance)
        {
            for (var i = 1; i < line.Count; i++)
            {
                var (ax, ay) = ToScreen(line[i - 1]);
                var (bx, by) = ToScreen(line[i]);
                var lengthSquared = (bx - ax) * (bx - ax) + (by - ay) * (by - ay);
                var t = lengthSquared == 0 ? 0 : Math.Clamp(((x - ax) * (bx - ax) + (y - ay) * (by - ay)) / lengthSquared, 0d, 1d);
                if (Math.Sqrt(Math.Pow(x - ax - t * (bx - ax), 2) + Math.Pow(y - ay - t * (by - ay), 2)) <= tolerance)
                    return true;
            }
            return false;
        }
    }
}
