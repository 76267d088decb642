using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using PriteTia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnBoardingPage : MvxContentPage<OnBoardingViewModel>
    {
        public OnBoardingPage()
        {
            InitializeComponent();

            HandleLayouts();

            NavigationPage.SetHasNavigationBar(this, false);
        }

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
            // Height is absolute (Root.Height minus the 80-unit footer) while x, y and width are
            // proportional, so the carousel spans the full width. On a 700-unit tall root the
            // carousel gets 620.
            AbsoluteLayout.SetLayoutBounds(Carousel, new Rectangle(0, 0, 1, Root.Height - 80));

            AbsoluteLayout.SetLayoutFlags(Carousel, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);

            HandleLayouts();
        }

        bool IsPortrait(double width, double height)
        {
            // A square size counts as landscape, and so does the not-yet-measured size at
            // construction, where both values are equal.
            return width < height;
        }

        void HandleLayouts()
        {
            IsPortraitLayoutVisible = IsPortrait(Width, Height);

            // The two flags are always opposites, so exactly one layout shows.
            IsLandscapeLayoutVisible = !IsPortrait(Width, Height);
        }
    }
}
