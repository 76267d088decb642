/*
 * Exposes the GoogleMaps map's imperative API as bindable properties and commands: the Pins
 * collection, MoveToRegion, UiSettings and the click events. Values coming in from bindings are
 * pushed to the map in propertyChanged callbacks. Map events go out through Execute, which checks
 * CanExecute first. The region binding runs both ways. Camera idles write VisibleRegion back, and
 * _isWritingRegion keeps that write-back from moving the camera again. Label clicks and map
 * readiness reach the map from outside, through the two public Raise methods.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using PriteTia.Helpers;
using PriteTia.Models;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace PriteTia.CustomControls
{
    /// <summary>
    /// The GoogleMaps map with bindable pins, region and commands, so pages drive it from their
    /// view models. The platform renderer calls RaiseOnMapReady once the native map exists.
    /// </summary>
    public class ExtendedMap : Map
    {
        /// <summary>
        /// Defaults to Constants.DefaultGoogleMapsCameraZoom, the same fallback
        /// HelperSettings.MapInitialZoomLevel uses.
        /// </summary>
        public static readonly BindableProperty MapInitialZoomLevelProperty =
            BindableProperty.Create(nameof(MapInitialZoomLevel), typeof(double), typeof(ExtendedMap), Constants.DefaultGoogleMapsCameraZoom);

        /// <summary>
        /// A span set from outside moves the camera onto it; each camera stop writes the region
        /// the map then shows back to the binding.
        /// </summary>
        public static readonly BindableProperty MapVisibleRegionProperty =
            BindableProperty.Create(nameof(MapVisibleRegion), typeof(MapSpan), typeof(ExtendedMap), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((ExtendedMap)bindable).OnMapVisibleRegionChanged((MapSpan)newValue));

        /// <summary>
        /// A new list replaces every pin on the map.
        /// </summary>
        public static readonly BindableProperty MapPinsProperty =
            BindableProperty.Create(nameof(MapPins), typeof(List<Pin>), typeof(ExtendedMap), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((ExtendedMap)bindable).OnMapPinsChanged((List<Pin>)newValue));

        /// <summary>
        /// False stops the user's pans and zooms; the app can still move the camera.
        /// </summary>
        public static readonly BindableProperty ManipulationEnabledProperty =
            BindableProperty.Create(nameof(ManipulationEnabled), typeof(bool), typeof(ExtendedMap), true, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((ExtendedMap)bindable).OnManipulationEnabledChanged((bool)newValue));

        /// <summary>
        /// Receives the clicked pin's Tag. For pins made by MapExtensions.ToGoogleMaps, that Tag is
        /// the feature summary.
        /// </summary>
        public static readonly BindableProperty FeatureSelectedCommandProperty =
            BindableProperty.Create(nameof(FeatureSelectedCommand), typeof(ICommand), typeof(ExtendedMap));

        public static readonly BindableProperty MapClickedCommandProperty =
            BindableProperty.Create(nameof(MapClickedCommand), typeof(ICommand), typeof(ExtendedMap));

        public static readonly BindableProperty MapLongClickedCommandProperty =
            BindableProperty.Create(nameof(MapLongClickedCommand), typeof(ICommand), typeof(ExtendedMap));

        public static readonly BindableProperty MapLabelClickedCommandProperty =
            BindableProperty.Create(nameof(MapLabelClickedCommand), typeof(ICommand), typeof(ExtendedMap));

        public static readonly BindableProperty MapReadyCommandProperty =
            BindableProperty.Create(nameof(MapReadyCommand), typeof(ICommand), typeof(ExtendedMap));

        /// <summary>
        /// True only during the camera-idle write-back. It lets OnMapVisibleRegionChanged tell a
        /// value the map reported from one set by a binding.
        /// </summary>
        private bool _isWritingRegion;

        public ExtendedMap()
        {
            // A pin carries its feature in Tag, so a pin tap selects that feature; map taps pass
            // the tapped position.
            PinClicked += (sender, e) => Execute(FeatureSelectedCommand, e.Pin.Tag);
            // Click commands get the tapped Position as their parameter.
            MapClicked += (sender, e) => Execute(MapClickedCommand, e.Point);
            MapLongClicked += (sender, e) => Execute(MapLongClickedCommand, e.Point);
            // The region is written with the flag raised, so the propertyChanged callback sees it
            // and skips MoveToRegion. Without the flag, every idle would also call MoveToRegion on
            // the region just reached.
            CameraIdled += (sender, e) =>
            {
                _isWritingRegion = true;
                MapVisibleRegion = VisibleRegion;
                _isWritingRegion = false;
            };
        }

        /// <summary>
        /// Raised only by RaiseMapLabelClicked, just before MapLabelClickedCommand runs.
        /// </summary>
        public event EventHandler<MapLabelClickedEventArgs> MapLabelClicked;

        public double MapInitialZoomLevel
        {
            get => (double)GetValue(MapInitialZoomLevelProperty);
            set => SetValue(MapInitialZoomLevelProperty, value);
        }

        public MapSpan MapVisibleRegion
        {
            get => (MapSpan)GetValue(MapVisibleRegionProperty);
            set => SetValue(MapVisibleRegionProperty, value);
        }

        public List<Pin> MapPins
        {
            get => (List<Pin>)GetValue(MapPinsProperty);
            set => SetValue(MapPinsProperty, value);
        }

        public bool ManipulationEnabled
        {
            get => (bool)GetValue(ManipulationEnabledProperty);
            set => SetValue(ManipulationEnabledProperty, value);
        }

        public ICommand FeatureSelectedCommand
        {
            get => (ICommand)GetValue(FeatureSelectedCommandProperty);
            set => SetValue(FeatureSelectedCommandProperty, value);
        }

        public ICommand MapClickedCommand
        {
            get => (ICommand)GetValue(MapClickedCommandProperty);
            set => SetValue(MapClickedCommandProperty, value);
        }

        public ICommand MapLongClickedCommand
        {
            get => (ICommand)GetValue(MapLongClickedCommandProperty);
            set => SetValue(MapLongClickedCommandProperty, value);
        }

        public ICommand MapLabelClickedCommand
        {
            get => (ICommand)GetValue(MapLabelClickedCommandProperty);
            set => SetValue(MapLabelClickedCommandProperty, value);
        }

        public ICommand MapReadyCommand
        {
            get => (ICommand)GetValue(MapReadyCommandProperty);
            set => SetValue(MapReadyCommandProperty, value);
        }

        /// <summary>
        /// Runs MapReadyCommand with a null parameter. The command's CanExecute must accept null,
        /// or it will not run.
        /// </summary>
        public void RaiseOnMapReady() => Execute(MapReadyCommand, null);

        /// <summary>
        /// A tap on one of the map's own labels (a place name), at the label's position.
        /// </summary>
        public void RaiseMapLabelClicked(Position position)
        {
            // Listeners on the event are invoked first, then the command runs with the same
            // position.
            MapLabelClicked?.Invoke(this, new MapLabelClickedEventArgs(position));
            Execute(MapLabelClickedCommand, position);
        }

        private void OnMapVisibleRegionChanged(MapSpan mapSpan)
        {
            // A null span is ignored. A set span moves the camera without animation (false).
            if (!_isWritingRegion && mapSpan != null)
                MoveToRegion(mapSpan, false);
        }

        private void OnMapPinsChanged(List<Pin> mapPins)
        {
            // The whole pin set is replaced each time a new list is assigned. Adding to the bound
            // List in place raises no change, so it never reaches the map. A null list leaves the
            // map with no pins.
            Pins.Clear();
            foreach (var pin in mapPins ?? new List<Pin>())
                Pins.Add(pin);
        }

        private void OnManipulationEnabledChanged(bool enabled)
        {
            // All four user gestures follow the flag together. Because propertyChanged does not
            // fire for the default true, the map keeps its own gesture settings until a value is
            // actually set.
            UiSettings.ScrollGesturesEnabled = enabled;
            UiSettings.ZoomGesturesEnabled = enabled;
            UiSettings.RotateGesturesEnabled = enabled;
            UiSettings.TiltGesturesEnabled = enabled;
        }

        private static void Execute(ICommand command, object parameter)
        {
            // A null command, or one whose CanExecute returns false, is skipped.
            if (command?.CanExecute(parameter) == true)
                command.Execute(parameter);
        }
    }
}
