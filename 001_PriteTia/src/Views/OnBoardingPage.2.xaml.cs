using System;
using System.Threading.Tasks;
using MvvmCross.Forms.Views;
using PriteTia.CustomControls;
using PriteTia.ViewModels;
using Splat;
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
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (ViewModel.IsLoading == false)
                return;

            await Task.Delay(TimeSpan.FromMilliseconds(500));

            // Scrolls to the last slide without animation, then steps back one through
            // PreviousCommand; with an empty Items list the index is -1. Runs only while IsLoading
            // is true, after a 500 ms delay.
            await Carousel.ScrollTo(ViewModel.Items.Count - 1, animate: false);
            ViewModel.PreviousCommand.Execute(default);
        }

        public async Task ScrollCarouselTo(int position)
        {
            await Carousel.ScrollTo(position, animate: false);
        }

        /// <summary>
        /// Builds the page in code and registers Me, Root and Carousel in the page's name scope so
        /// bindings can find them by name.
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
    }
}
