/*
 * Builds the onboarding screen in code: a carousel of slides bound to the view model's Items and
 * Position, a bottom bar with a dot indicator and skip and next taps, and a half-transparent
 * loading overlay shown while IsLoading is true. Each size change resizes the carousel and re-runs
 * HandleLayouts, which sets the two orientation flags from Width and Height. If the page appears
 * while loading, it waits, jumps to the last slide and runs PreviousCommand. Slide views come from
 * ItemTemplateLoader.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using PriteTia.CustomControls;
using PriteTia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnBoardingPage : MvxContentPage<OnBoardingViewModel>
    {
        private OnBoardingPage Me;
        private AbsoluteLayout Root;
        private CustomCarouselViewControl Carousel;

        public OnBoardingPage()
        {
            InitializeComponent();

            // Before the first layout, Width and Height are both -1, so this call marks landscape
            // as visible until OnSizeChanged runs.
            HandleLayouts();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Both flags default to false, and HandleLayouts always sets them to opposite values.
        /// </summary>
        public static readonly BindableProperty IsPortraitLayoutVisibleProperty =
            BindableProperty.Create(nameof(IsPortraitLayoutVisible), typeof(bool), typeof(OnBoardingPage), false);

        public static readonly BindableProperty IsLandscapeLayoutVisibleProperty =
            BindableProperty.Create(nameof(IsLandscapeLayoutVisible), typeof(bool), typeof(OnBoardingPage), false);

        public bool IsPortraitLayoutVisible
        {
            get { return (bool)GetValue(IsPortraitLayoutVisibleProperty); }
            set { SetValue(IsPortraitLayoutVisibleProperty, value); }
        }

        public bool IsLandscapeLayoutVisible
        {
            get { return (bool)GetValue(IsLandscapeLayoutVisibleProperty); }
            set { SetValue(IsLandscapeLayoutVisibleProperty, value); }
        }

        void OnSizeChanged(object sender, System.EventArgs e)
        {
            // Only the position and the width are proportional, so the height is in absolute
            // units. For example, a Root height of 700 gives a carousel 620 high, which is the
            // space above the 80-unit bottom bar.
            AbsoluteLayout.SetLayoutBounds(Carousel, new Rectangle(0, 0, 1, Root.Height - 80));

            AbsoluteLayout.SetLayoutFlags(Carousel, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);

            HandleLayouts();
        }

        bool IsPortrait(double width, double height)
        {
            // A square size, such as 400 by 400, counts as landscape.
            return width < height;
        }

        void HandleLayouts()
        {
            IsPortraitLayoutVisible = IsPortrait(Width, Height);

            IsLandscapeLayoutVisible = !IsPortrait(Width, Height);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The scroll below only runs if the view model still reports loading when the page
            // appears.
            if (ViewModel.IsLoading == false)
                return;

            await Task.Delay(TimeSpan.FromMilliseconds(500));

            // The scroll goes to the last index without animation, for example index 3 for four
            // items. An empty Items list passes -1.
            await Carousel.ScrollTo(ViewModel.Items.Count - 1, animate: false);
            ViewModel.PreviousCommand.Execute(default);
        }

        public async Task ScrollCarouselTo(int position)
        {
            await Carousel.ScrollTo(position, animate: false);
        }

        /// <summary>
        /// Builds the whole view tree and registers Me, Root and Carousel in the page's name scope.
        /// It attaches OnSizeChanged before any layout happens.
        /// </summary>
        private void InitializeComponent()
        {
            Root = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0),
                Margin = Device.RuntimePlatform == Device.iOS
                    ? new Thickness(0, 30, 0, 0)
                    : new Thickness(0)
            };
            Root.SetDynamicResource(VisualElement.BackgroundColorProperty, "DefaultBackgroundColor");

            Carousel = new CustomCarouselViewControl
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            Me = this;

            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("Me", this);
            nameScope.RegisterName("Root", Root);
            nameScope.RegisterName("Carousel", Carousel);

            SizeChanged += OnSizeChanged;

            // Slides
            AbsoluteLayout.SetLayoutBounds(Carousel, new Rectangle(0, 0, 1, 0.9));
            AbsoluteLayout.SetLayoutFlags(Carousel, AbsoluteLayoutFlags.All);
            Carousel.SetBinding(ItemsView.ItemsSourceProperty, "Items");
            Carousel.SetBinding(CarouselView.PositionProperty, "Position");

            var itemTemplate = new DataTemplate();
            var itemTemplateLoader = new ItemTemplateLoader
            {
                parentValues = new object[] { itemTemplate, Carousel, Root, this },
                root = this
            };
            ((IDataTemplate)itemTemplate).LoadTemplate = itemTemplateLoader.LoadDataTemplate;
            Carousel.ItemTemplate = itemTemplate;
            Root.Children.Add(Carousel);

            // Bottom bar
            var bottomBar = new Grid();
            AbsoluteLayout.SetLayoutBounds(bottomBar, new Rectangle(0, 1, 1, 80));
            AbsoluteLayout.SetLayoutFlags(bottomBar, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            bottomBar.SetDynamicResource(VisualElement.BackgroundColorProperty, "DefaultBackgroundColor");
            bottomBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            bottomBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            bottomBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var dots = new DotsProgressIndicatorControl
            {
                IcomoonText = (string)Application.Current.Resources["FilledCircle"],
                IcomoonStyle = (Style)Application.Current.Resources["Icomoon"],
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(dots, 1);
            dots.SetBinding(DotsProgressIndicatorControl.ItemsSourceProperty, "Items");
            dots.SetBinding(DotsProgressIndicatorControl.PositionProperty, "Position");
            bottomBar.Children.Add(dots);

            var skipLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = (string)((IMarkupExtension)new CopyExtension { Key = "Skip" }).ProvideValue(null),
                FontSize = 16,
                Margin = new Thickness(0)
            };
            skipLabel.SetDynamicResource(Label.TextColorProperty, "Primary");

            var skipTap = new TapGestureRecognizer();
            skipTap.SetBinding(TapGestureRecognizer.CommandProperty, "SkipCommand");

            var skipButton = new ContentView
            {
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(30),
                Content = skipLabel
            };
            Grid.SetColumn(skipButton, 0);
            skipButton.SetBinding(VisualElement.IsVisibleProperty, "CanSkip");
            skipButton.GestureRecognizers.Add(skipTap);
            bottomBar.Children.Add(skipButton);

            var nextLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                Text = (string)((IMarkupExtension)new CopyExtension { Key = "Next" }).ProvideValue(null),
                FontSize = 16,
                FontAttributes = FontAttributes.Bold
            };
            nextLabel.SetDynamicResource(Label.TextColorProperty, "Primary");

            var nextTap = new TapGestureRecognizer();
            nextTap.SetBinding(TapGestureRecognizer.CommandProperty, "NextCommand");

            var nextButton = new ContentView
            {
                Padding = new Thickness(30),
                Content = nextLabel
            };
            Grid.SetColumn(nextButton, 2);
            nextButton.SetBinding(VisualElement.IsVisibleProperty, "CanSkip");
            nextButton.GestureRecognizers.Add(nextTap);
            bottomBar.Children.Add(nextButton);

            Root.Children.Add(bottomBar);

            // Loading overlay
            var loadingOverlay = new Grid { Opacity = 0.5 };
            AbsoluteLayout.SetLayoutBounds(loadingOverlay, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(loadingOverlay, AbsoluteLayoutFlags.All);
            loadingOverlay.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
            loadingOverlay.SetDynamicResource(VisualElement.BackgroundColorProperty, "Text");

            var activityIndicator = new ActivityIndicator
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Scale = Device.RuntimePlatform == Device.iOS ? 3
                    : Device.RuntimePlatform == Device.Android ? 1
                    : 0
            };
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
            activityIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
            activityIndicator.SetDynamicResource(ActivityIndicator.ColorProperty, "Primary");
            loadingOverlay.Children.Add(activityIndicator);

            Root.Children.Add(loadingOverlay);

            Content = Root;
        }

        /// <summary>
        /// Builds one slide: picture, title and message. The address slide (IsAddress) adds the two
        /// buttons that end the introduction, bound to the page's view model.
        /// </summary>
        private sealed class ItemTemplateLoader : TemplateLoader<OnBoardingPage>
        {
            /// <summary>
            /// The carousel calls this for each slide view it needs, and each call returns a new
            /// tree whose plain bindings resolve against that slide's item.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var image = new Image { Aspect = Aspect.AspectFit, HeightRequest = 250, Margin = new Thickness(50, 0) };
                image.SetBinding(Image.SourceProperty, "ImageResourceName");
                var title = new Label { FontSize = 24, HorizontalTextAlignment = TextAlignment.Center };
                title.SetBinding(Label.TextProperty, "Title");
                title.SetDynamicResource(Label.TextColorProperty, "Text");
                var message = new Label { FontSize = 18, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(10, 5, 10, 0) };
                message.SetBinding(Label.TextProperty, "Message");
                message.SetDynamicResource(Label.TextColorProperty, "OnboardingTextColor");

                var setHomeAddressButton = new Button { Text = Copy.SetupMyPlace };
                // The source is root because the slide's binding context is the item, not the
                // page.
                setHomeAddressButton.SetBinding(Button.CommandProperty, new Binding("ViewModel.SetHomeAddressCommand", source: root));
                var continueButton = new Button { Text = Copy.Continue };
                continueButton.SetBinding(Button.CommandProperty, new Binding("ViewModel.ContinueCommand", source: root));
                var addressButtons = new StackLayout { Margin = new Thickness(30, 20), Children = { setHomeAddressButton, continueButton } };
                addressButtons.SetBinding(VisualElement.IsVisibleProperty, "IsAddress");

                return new StackLayout { Padding = new Thickness(10, 0), Children = { image, title, message, addressButtons } };
            }
        }
    }
}
