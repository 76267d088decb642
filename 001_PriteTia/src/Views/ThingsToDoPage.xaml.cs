/*
 * Shows a Google map of features with a sliding bottom sheet that holds the details of the
 * selected feature. The constructor builds the toolbar items, item templates and size handlers,
 * but everything that reads the view model waits for OnViewModelSet. OnViewModelSet subscribes to
 * the pin, polyline and polygon lists and to bottom-sheet visibility, and binds the collapse
 * interaction. Map shapes are kept in step with the view model by diffing on each FeatureSummary's
 * Properties.Id, not by clearing the map. Size changes recompute the panel ratio, navigation-bar
 * height and picture height, then show the panel again in its current state.
 */
using FFImageLoading.Forms;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using PriteTia.Behaviours;
using PriteTia.CustomControls;
using PriteTia.Interaction;
using PriteTia.Models;
using PriteTia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Polygon = Xamarin.Forms.GoogleMaps.Polygon;

namespace PriteTia.Views
{
    [MvxContentPagePresentation(WrapInNavigationPage = false)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThingsToDoPage : BasePage<ThingsToDoViewModel>
    {
        #region BindableProperties

        /// <summary>
        /// Defaults to 0 until a height is set or bound.
        /// </summary>
        public static readonly BindableProperty NavigationBarHeightProperty =
            BindableProperty.Create("NavigationBarHeight",
                                    typeof(double),
                                    typeof(ThingsToDoPage),
                                    0d,
                                    BindingMode.TwoWay
            );

        /// <summary>
        /// The 270 default matches the portrait value from CalculateBottomSheetPictureHeight.
        /// OnSizeChanged overwrites it with 270 or 350, and each carousel image binds its
        /// HeightRequest to it.
        /// </summary>
        public static readonly BindableProperty BottomSheetPictureHeightProperty =
            BindableProperty.Create("BottomSheetPictureHeight",
                                    typeof(double),
                                    typeof(ThingsToDoPage),
                                    270d,
                                    BindingMode.TwoWay
            );

        /// <summary>
        /// Set in the opposite sense to IsHeaderAddressVisible by the panel state handler: it is
        /// true only while the panel is expanded.
        /// </summary>
        public static readonly BindableProperty IsBodyAddressVisibleProperty =
            BindableProperty.Create("IsBodyAddressVisible",
                                    typeof(bool),
                                    typeof(ThingsToDoPage),
                                    false,
                                    BindingMode.TwoWay
            );

        public static readonly BindableProperty IsHeaderAddressVisibleProperty =
           BindableProperty.Create("IsHeaderAddressVisible",
                                   typeof(bool),
                                   typeof(ThingsToDoPage),
                                   false,
                                   BindingMode.TwoWay
           );

        #endregion

        #region Fields

        /// <summary>
        /// Created once and reused. UpdateSearchToolbar and OnViewModelSet add and remove this same
        /// instance, guarded by Contains so it never appears twice.
        /// </summary>
        private readonly ToolbarItem _tiSearchToolbarItem;
        private readonly ToolbarItem _tiFilterToolbarItem;
        /// <summary>
        /// Resolved from the sliding panel's title view; its height drives TitleViewHeightRequest.
        /// </summary>
        private readonly Label _labelFeatureTitle;
        /// <summary>
        /// Backing field whose setter moves the Requested subscription from the old interaction to
        /// the new one.
        /// </summary>
        private IMvxInteraction _collapseBottomSheetInteraction;

        #endregion

        #region Add attached properties dynamically
        /// <summary>
        /// Written only when App.NavigationBarHeight differs from it, and passed to
        /// UpdateLayoutOrientation.
        /// </summary>
        public double NavigationBarHeight
        {
            get { return (double)GetValue(NavigationBarHeightProperty); }
            set { SetValue(NavigationBarHeightProperty, value); }
        }

        public double BottomSheetPictureHeight
        {
            get { return (double)GetValue(BottomSheetPictureHeightProperty); }
            set { SetValue(BottomSheetPictureHeightProperty, value); }
        }

        public bool IsBodyAddressVisible
        {
            get { return (bool)GetValue(IsBodyAddressVisibleProperty); }
            set { SetValue(IsBodyAddressVisibleProperty, value); }
        }

        public bool IsHeaderAddressVisible
        {
            get { return (bool)GetValue(IsHeaderAddressVisibleProperty); }
            set { SetValue(IsHeaderAddressVisibleProperty, value); }
        }
        #endregion

        #region Constructor

        public ThingsToDoPage()
        {
            InitializeComponent();
            ExternalLinksRepeater.ItemTemplate = CreateExternalLinkTemplate();
            // The loader gets this page as its parent value, so its FindByName can reach the
            // page's name scope and bind each image height to BottomSheetPictureHeight.
            BottomSheetPicturesCarousel.ItemTemplate = new DataTemplate(new PictureTemplateLoader { parentValues = new object[] { this }, root = this }.LoadDataTemplate);

            // The command lambda reads ViewModel only when tapped, so it still works although
            // ViewModel is not set yet while the constructor runs.
            _tiSearchToolbarItem = new ToolbarItem
            {
                IconImageSource = new FontImageSource
                {
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["IcomoonFontFamily"],
                    Glyph = (string)Application.Current.Resources["Search"],
                    Size = 20,
                    Color = (OnPlatform<Color>)Application.Current.Resources["ToolBarTextColor"]
                },
                Command = new MvxCommand(() => ViewModel.ToggleSearchCommand.Execute()),
                Order = ToolbarItemOrder.Primary,
                BindingContext = new Binding(nameof(ViewModel.ToggleSearchCommand))
            };

            _tiFilterToolbarItem = new ToolbarItem
            {
                IconImageSource = new FontImageSource
                {
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["IcomoonFontFamily"],
                    Glyph = (string)Application.Current.Resources["Filter"],
                    Size = 20,
                    Color = (OnPlatform<Color>)Application.Current.Resources["ToolBarTextColor"]
                },
                Command = new MvxCommand(() => ViewModel.OpenLayersButtonCommand.Execute()),
                Order = ToolbarItemOrder.Primary,
                BindingContext = new Binding(nameof(ViewModel.OpenLayersButtonCommand))
            };

            // The title view must contain a Label registered under the FeatureTitle name, because
            // the next line subscribes to the result without a null check.
            _labelFeatureTitle =
                SlidingPanel.TitleView.FindByName<Label>(nameof(FeatureTitle));

            _labelFeatureTitle.SizeChanged += OnLabelFeatureTitleSizeChanged;

            SizeChanged += OnSizeChanged;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Bound one-way from the view model in OnViewModelSet. Assigning null detaches the
        /// handler, and replacing the value first unhooks the old interaction so it cannot trigger
        /// a collapse later.
        /// </summary>
        public IMvxInteraction CollapseBottomSheetInteraction
        {
            get => _collapseBottomSheetInteraction;
            set
            {
                if (_collapseBottomSheetInteraction != null)
                    _collapseBottomSheetInteraction.Requested -= OnCollapseBottomSheetRequested;

                _collapseBottomSheetInteraction = value;

                if (_collapseBottomSheetInteraction != null)
                    _collapseBottomSheetInteraction.Requested += OnCollapseBottomSheetRequested;
            }
        }
        #endregion

        #region Event Methods
        /// <summary>
        /// Only an expanded panel is collapsed; a collapsed or hidden panel is left as it is.
        /// </summary>
        private void OnCollapseBottomSheetRequested(object sender, EventArgs e)
        {
            if (SlidingPanel.CurrentState == SlidingPanelState.Expanded)
                SlidingPanel.ShowCollapsedPanel(700);
        }

        /// <summary>
        /// Returns true only when the stored height changed, so OnSizeChanged knows whether the
        /// layout has already been updated with the new value. The comparison is an exact equality
        /// of doubles.
        /// </summary>
        private bool UpdateNavigationBarHeight()
        {
            var navigationBarHeight = App.NavigationBarHeight;

            if (NavigationBarHeight != navigationBarHeight)
            {
                NavigationBarHeight = navigationBarHeight;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The updateLayout flag makes UpdateLayoutOrientation run once per size change. It runs
        /// before the picture height is recomputed when the navigation-bar height changed, and
        /// after it otherwise. SetPanelRatio runs first so the later calls use the new ratio.
        /// </summary>
        private void OnSizeChanged(object sender, EventArgs e)
        {
            SlidingPanel.SetPanelRatio();

            bool updateLayout = true;

            if (UpdateNavigationBarHeight())
            {
                SlidingPanel.UpdateLayoutOrientation(Width, NavigationBarHeight);

                updateLayout = false;
            }

            // For example, 400 by 800 is portrait and gives 270, while 800 by 400 gives 350. Equal
            // width and height count as landscape.
            BottomSheetPictureHeight = CalculateBottomSheetPictureHeight(IsPortrait(Width, Height));

            if (updateLayout)
                SlidingPanel.UpdateLayoutOrientation(Width, NavigationBarHeight);

            // The panel is shown again in its current state so its position fits the new size. Any
            // state other than collapsed or expanded hides the panel.
            switch (SlidingPanel.CurrentState)
            {
                case SlidingPanelState.Collapsed:
                    SlidingPanel.ShowCollapsedPanel(700);
                    break;
                case SlidingPanelState.Expanded:
                    SlidingPanel.ShowExpandedPanel(700);
                    break;
                default:
                    SlidingPanel.HidePanel(1);
                    break;
            }
        }

        private double CalculateBottomSheetPictureHeight(bool isPortrait)
        {
            return isPortrait ? 270 : 350;
        }

        private bool IsPortrait(double width, double height)
        {
            return width < height;
        }

        /// <summary>
        /// Only SearchActive and Images get extra handling here; every other property change goes
        /// to the base class alone.
        /// </summary>
        protected override void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnViewModelPropertyChanged(sender, e);

            if (e.PropertyName == nameof(ViewModel.SearchActive))
                UpdateSearchToolbar();
            else if (e.PropertyName == nameof(ViewModel.Images))
                UpdateDotsProgressIndicator();
        }

        private void UpdateDotsProgressIndicator()
        {
            BottomSheetDotsProgressIndicatorView.Refresh(ViewModel.Images);
        }

        /// <summary>
        /// While search is active, both toolbar items are removed. Otherwise they are added back
        /// filter first, then search, the same order OnViewModelSet uses. The Contains checks make
        /// repeated calls harmless.
        /// </summary>
        private void UpdateSearchToolbar()
        {
            if (ViewModel.SearchActive)
            {
                if (ToolbarItems.Contains(_tiSearchToolbarItem))
                    ToolbarItems.Remove(_tiSearchToolbarItem);

                if (ToolbarItems.Contains(_tiFilterToolbarItem))
                    ToolbarItems.Remove(_tiFilterToolbarItem);
            }
            else
            {
                if (!ToolbarItems.Contains(_tiFilterToolbarItem))
                    ToolbarItems.Add(_tiFilterToolbarItem);

                if (!ToolbarItems.Contains(_tiSearchToolbarItem))
                    ToolbarItems.Add(_tiSearchToolbarItem);
            }
        }

        /// <summary>
        /// This is the first point where ViewModel is available, so all view-model subscriptions
        /// are made here. ReactiveUI's WhenAnyValue emits the current value on subscribe, so the
        /// initial pins, shapes and bottom-sheet state are applied at once.
        /// </summary>
        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            UpdateNavigationBarHeight();

            if (!ToolbarItems.Contains(_tiFilterToolbarItem))
                ToolbarItems.Add(_tiFilterToolbarItem);

            if (!ToolbarItems.Contains(_tiSearchToolbarItem))
                ToolbarItems.Add(_tiSearchToolbarItem);

            SlidingPanel.WhenSlidingPanelStateChanged += SlidingPanel_WhenSlidingPanelStateChanged;

            // When visibility turns false, an expanded panel stays open and only a panel in
            // another state is hidden.
            ViewModel.WhenAnyValue(x => x.IsBottomSheetVisible)
                .Subscribe(isBottomSheetVisible =>
                {
                    if (isBottomSheetVisible)
                        SlidingPanel.ShowCollapsedPanel(700);
                    else if (SlidingPanel.CurrentState != SlidingPanelState.Expanded)
                        SlidingPanel.HidePanel(700);
                });

            ViewModel.WhenAnyValue(viewModel => viewModel.MapPins)
                    .Subscribe(OnMapPinsChanged);

            ViewModel.WhenAnyValue(viewModel => viewModel.MapPolylines)
                    .Subscribe(OnMapPolylinesChanged);

            ViewModel.WhenAnyValue(viewModel => viewModel.MapPolygons)
                    .Subscribe(OnMapPolygonsChanged);

            // The binding set has to be applied after the Requested handler setup above is
            // possible, because setting CollapseBottomSheetInteraction hooks
            // OnCollapseBottomSheetRequested.
            var set = this.CreateBindingSet<ThingsToDoPage, ThingsToDoViewModel>();
            set.Bind(this)
                .For(view => view.CollapseBottomSheetInteraction)
                .To(viewModel => viewModel.CollapseBottomSheetInteraction)
                .OneWay();
            set.Apply();
        }

        /// <summary>
        /// Diffs in two passes. First, polygons on the map whose Id is missing from the new list
        /// are removed; ToList takes a snapshot so removing during the loop is allowed. Second, new
        /// polygons whose Id is not yet on the map are added. For example, with map {A,B} and list
        /// {B,C}, A is removed, the existing B instance stays, and C is added. A null list counts
        /// as empty and clears the map. Map polygons must carry a FeatureSummary Tag or the casts
        /// throw, while new items without one are skipped.
        /// </summary>
        private void OnMapPolygonsChanged(List<Polygon> mapPolygons)
        {
            mapPolygons = mapPolygons ?? new List<Polygon>();

            foreach (var mapPolygon in GoogleMapInstance.Polygons.ToList())
            {
                var feature = (FeatureSummary)mapPolygon.Tag;

                if (!mapPolygons.Any(mapPolygon => (mapPolygon.Tag is FeatureSummary fs) && fs.Properties.Id == feature.Properties.Id))
                {
                    GoogleMapInstance.Polygons.Remove(mapPolygon);
                }
            }

            var featureIds = GoogleMapInstance.Polygons.Select(p => ((FeatureSummary)p.Tag).Properties.Id).ToList();

            foreach (var mapPolygon in mapPolygons.Where(mapPolygon => mapPolygon.Tag is FeatureSummary fs && featureIds.All(id => id != fs.Properties.Id)))
            {
                // The Clicked handler is attached through an MvvmCross weak subscription, and only
                // when a polygon is added, so polygons that stay on the map are not subscribed
                // twice.
                mapPolygon.GetType().GetEvent("Clicked").WeakSubscribe(mapPolygon, OnMapPolygonClick);

                GoogleMapInstance.Polygons.Add(mapPolygon);
            }
        }

        /// <summary>
        /// Uses the same two-pass, Id-based diff as OnMapPolygonsChanged, with a null list clearing
        /// all polylines.
        /// </summary>
        private void OnMapPolylinesChanged(List<Polyline> mapPolylines)
        {
            mapPolylines = mapPolylines ?? new List<Polyline>();

            foreach (var mapPolyline in GoogleMapInstance.Polylines.ToList())
            {
                var feature = (FeatureSummary)mapPolyline.Tag;

                if (!mapPolylines.Any(mapPolyline => (mapPolyline.Tag is FeatureSummary fs) && fs.Properties.Id == feature.Properties.Id))
                {
                    GoogleMapInstance.Polylines.Remove(mapPolyline);
                }
            }

            var featureIds = GoogleMapInstance.Polylines.Select(p => ((FeatureSummary)p.Tag).Properties.Id).ToList();

            foreach (var mapPolyline in mapPolylines.Where(mapPolyline => mapPolyline.Tag is FeatureSummary fs && featureIds.All(id => id != fs.Properties.Id)))
            {
                mapPolyline.GetType().GetEvent("Clicked").WeakSubscribe(mapPolyline, OnMapPolylineClick);

                GoogleMapInstance.Polylines.Add(mapPolyline);
            }
        }

        /// <summary>
        /// Passes the polyline's Tag, its FeatureSummary, to FeatureSelectedCommand. A null
        /// command, or CanExecute returning false, means nothing happens.
        /// </summary>
        private void OnMapPolylineClick(object sender, EventArgs e)
        {
            var polyline = (Polyline)sender;

            if (ViewModel.FeatureSelectedCommand?.CanExecute(polyline.Tag) == true)
                ViewModel.FeatureSelectedCommand.Execute(polyline.Tag);
        }

        private void OnMapPolygonClick(object sender, EventArgs e)
        {
            var polygon = (Polygon)sender;

            if (ViewModel.FeatureSelectedCommand?.CanExecute(polygon.Tag) == true)
                ViewModel.FeatureSelectedCommand.Execute(polygon.Tag);
        }

        /// <summary>
        /// Uses the same Id-based diff as the shape handlers, but pins get no click subscription
        /// here.
        /// </summary>
        private void OnMapPinsChanged(List<Pin> mapPins)
        {
            mapPins = mapPins ?? new List<Pin>();

            foreach (var mapPin in GoogleMapInstance.Pins.ToList())
            {
                var feature = (FeatureSummary)mapPin.Tag;

                if (!mapPins.Any(mapPin => (mapPin.Tag is FeatureSummary fs) && fs.Properties.Id == feature.Properties.Id))
                {
                    GoogleMapInstance.Pins.Remove(mapPin);
                }
            }

            var featureIds = GoogleMapInstance.Pins.Select(p => ((FeatureSummary)p.Tag).Properties.Id).ToList();

            foreach (var mapPin in mapPins.Where(mapPin => mapPin.Tag is FeatureSummary fs && featureIds.All(id => id != fs.Properties.Id)))
            {
                GoogleMapInstance.Pins.Add(mapPin);
            }
        }

        /// <summary>
        /// Expanding shows the close label and the body address, then scrolls the body to the top
        /// without animation so it opens at its start. Any other state shows the open label and the
        /// header address instead.
        /// </summary>
        private async void SlidingPanel_WhenSlidingPanelStateChanged(object sender, StateChangedEventArgs e)
        {
            if (e.State == SlidingPanelState.Expanded)
            {
                CloseLabel.IsVisible = true;
                OpenLabel.IsVisible = false;
                IsBodyAddressVisible = true;
                IsHeaderAddressVisible = false;

                await BottomSheetBodyScrollView.ScrollToAsync(0, 0, false);
            }
            else
            {
                OpenLabel.IsVisible = true;
                CloseLabel.IsVisible = false;
                IsBodyAddressVisible = false;
                IsHeaderAddressVisible = true;
            }
        }

        /// <summary>
        /// Back first collapses an expanded panel, then on a second press clears the selected
        /// feature; both cases consume the press. With the panel in any other state it returns
        /// false, so normal back navigation proceeds.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            switch (SlidingPanel.CurrentState)
            {
                case SlidingPanelState.Expanded:
                    SlidingPanel.HidePanel(1);
                    SlidingPanel.ShowCollapsedPanel(700);

                    return true;
                case SlidingPanelState.Collapsed:
                    ViewModel.CleanSelectedFeature();
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A page that reappears with its panel expanded is reset to collapsed, using the same
        /// hide-then-collapse sequence as the back button.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (SlidingPanel.CurrentState == SlidingPanelState.Expanded)
            {
                SlidingPanel.HidePanel(1);
                SlidingPanel.ShowCollapsedPanel(700);
            }
        }

        private void OnLabelFeatureTitleSizeChanged(object sender, EventArgs e)
        {
            // The title view is kept 24 units taller than the label, for example 64 for a 40-high
            // label.
            SlidingPanel.TitleViewHeightRequest = _labelFeatureTitle.Height + 24;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            FeatureDescriptionWebView = null;
        }
        #endregion

        /// <summary>
        /// The cell's binding context is the link item itself. The command is therefore bound with
        /// the page as its source, and "." passes the tapped link as the parameter. The icon text
        /// comes from the link's Type through the converter, and the title from its Title.
        /// </summary>
        private DataTemplate CreateExternalLinkTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var tapGesture = new TapGestureRecognizer();
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("ViewModel.FeatureExternalLinkClickedCommand", source: this));
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(tapGesture);

                var iconLabel = new Label();
                Grid.SetColumn(iconLabel, 0);
                iconLabel.SetBinding(Label.TextProperty,
                    new Binding("Type", converter: (IValueConverter)LookupStaticResource("ExternalLinkTypeToIconConverter")));
                iconLabel.Margin = new Thickness(16, 0, 16, 0);
                iconLabel.Style = (Style)LookupStaticResource("Icomoon");
                iconLabel.FontSize = 20;
                iconLabel.SetDynamicResource(Label.TextColorProperty, "Primary");
                iconLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
                grid.Children.Add(iconLabel);

                var titleLabel = new Label();
                Grid.SetColumn(titleLabel, 1);
                titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
                titleLabel.FontSize = 16;
                titleLabel.Margin = new Thickness(0, 0, 16, 0);
                titleLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
                grid.Children.Add(titleLabel);

                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// Page resources are checked first, then application resources. The application
        /// dictionary's indexer throws KeyNotFoundException when the key is in neither.
        /// </summary>
        private object LookupStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Builds one carousel item: a cached image and an activity indicator, both tied to the
        /// item's IsLoading.
        /// </summary>
        private sealed class PictureTemplateLoader : TemplateLoader<ThingsToDoPage>
        {
            internal object LoadDataTemplate()
            {
                var layout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                var image = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    DownsampleToViewSize = true,
                    RetryCount = 2
                };
                image.SetBinding(CachedImage.SourceProperty, "ImageSource");
                // The source is looked up once, when the template is loaded. FindByName returns
                // null when no name scope in parentValues holds "Me".
                image.SetBinding(VisualElement.HeightRequestProperty, new Binding("BottomSheetPictureHeight", source: FindByName("Me")));
                image.SetBinding(CachedImage.FinishCommandProperty, "FinishCommand");

                var fadeOut = new FadeOutBehaviour();
                fadeOut.SetBinding(FadeOutBehaviour.IsVisibleProperty, "IsLoading");
                image.Behaviors.Add(fadeOut);

                layout.Children.Add(image);

                var loadingIndicator = new ActivityIndicator
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // The indicator is visible and spinning only while IsLoading is true, the same
                // flag the image's FadeOutBehaviour is bound to.
                loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
                loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");

                layout.Children.Add(loadingIndicator);

                return layout;
            }

            /// <summary>
            /// Walks parentValues in order and returns the first match from a BindableObject's name
            /// scope. Entries that are not bindable, or that have no name scope, are skipped.
            /// </summary>
            private object FindByName(string name)
            {
                foreach (var value in parentValues)
                {
                    if (value is BindableObject bindable)
                    {
                        var found = NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }

                return null;
            }
        }
    }
}
