/*
 * Switches between a portrait and a landscape layout by exposing two bindable visibility flags,
 * and sizes a carousel inside an absolute layout. The flags are computed once at construction and
 * again whenever OnSizeChanged runs, which also resizes the carousel first.
 */
using MvvmCross.Forms.Views;
using PriteTia.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TTDOnBoardingPage : MvxContentPage<TTDOnBoardingViewModel>
    {
        public static readonly BindableProperty IsPortraitLayoutVisibleProperty = BindableProperty.Create(nameof(IsPortraitLayoutVisible), typeof(bool), typeof(TTDOnBoardingPage), false, BindingMode.OneWay);
        public static readonly BindableProperty IsLandscapeLayoutVisibleProperty = BindableProperty.Create(nameof(IsLandscapeLayoutVisible), typeof(bool), typeof(TTDOnBoardingPage), false, BindingMode.OneWay);

        public TTDOnBoardingPage()
        {
            InitializeComponent();
            // Before the first layout pass, Width and Height are still -1. IsPortrait(-1, -1) is
            // therefore false, so the page starts with the landscape flag set.
            HandleLayouts();
        }

        public bool IsPortraitLayoutVisible
        {
            get => (bool)GetValue(IsPortraitLayoutVisibleProperty);
            set => SetValue(IsPortraitLayoutVisibleProperty, value);
        }

        public bool IsLandscapeLayoutVisible
        {
            get => (bool)GetValue(IsLandscapeLayoutVisibleProperty);
            set => SetValue(IsLandscapeLayoutVisibleProperty, value);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            NavigationPage.SetHasNavigationBar(this, false);
            Root.IsVisible = true;
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            // Position and width are proportional, so the carousel sits at the top-left and spans
            // the full width. Height is absolute, leaving 80 units below it; for example, a Root
            // height of 700 gives a 620-high carousel.
            AbsoluteLayout.SetLayoutBounds(Carousel, new Rectangle(0, 0, 1, Root.Height - 80));
            AbsoluteLayout.SetLayoutFlags(Carousel, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            HandleLayouts();
        }

        private bool IsPortrait(double width, double height)
        {
            // A square size counts as landscape, since 500 by 500 is not width < height.
            return width < height;
        }

        private void HandleLayouts()
        {
            IsPortraitLayoutVisible = IsPortrait(Width, Height);
            // Exactly one of the two flags is true at any time.
            IsLandscapeLayoutVisible = !IsPortrait(Width, Height);
        }
    }
}
