namespace PriteTia.Views
{
    using MvvmCross.Forms.Views;
    using PriteTia.ViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnBoardingPage : MvxContentPage<OnBoardingViewModel>
    {
        public bool IsPortraitLayoutVisible { get; set; }
        public bool IsLandscapeLayoutVisible { get; set; }

        /// <summary>
        /// Registered under the CLR property name with default false, so neither layout arrangement
        /// shows until a value is set.
        /// </summary>
        public static readonly BindableProperty IsPortraitLayoutVisibleProperty =
            BindableProperty.Create(nameof(IsPortraitLayoutVisible), typeof(bool), typeof(OnBoardingPage), false);

        /// <summary>
        /// Set independently of the portrait flag; nothing here keeps the two flags exclusive.
        /// </summary>
        public static readonly BindableProperty IsLandscapeLayoutVisibleProperty =
            BindableProperty.Create(nameof(IsLandscapeLayoutVisible), typeof(bool), typeof(OnBoardingPage), false);
    }
}
