/*
 * Mirrors two view-model values into this page's own bindable properties and switches visual
 * states when the page is resized. Once the view model is set, subscriptions copy MyPlaceText and
 * IsHomeAddressSet from the view model onto the page whenever they change. On each size change, a
 * state name is chosen from the orientation and the device idiom and applied to five named
 * elements.
 */
using System;
using System.Reactive.Linq;
using MvvmCross.Forms.Presenters.Attributes;
using PriteTia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Splat;
using ReactiveUI;

namespace PriteTia.Views
{
    [MvxMasterDetailPagePresentation(Position = MasterDetailPosition.Detail, NoHistory = true)]
    public partial class HomePage : BasePage<HomePageViewModel>
    {
        /// <summary>
        /// Until the view-model subscription pushes a value, this property holds Copy.SetupMyPlace
        /// as its default.
        /// </summary>
        public static readonly BindableProperty MyPlaceTextProperty = BindableProperty.Create(nameof(MyPlaceText), typeof(string), typeof(HomePage), Copy.SetupMyPlace, BindingMode.TwoWay);
        public static readonly BindableProperty IsHomeAddressSetProperty = BindableProperty.Create(nameof(IsHomeAddressSet), typeof(bool), typeof(HomePage), false, BindingMode.TwoWay);

        // ===========================================================================
        // Public Properties
        // ===========================================================================
        public string MyPlaceText
        {
            get => (string)GetValue(MyPlaceTextProperty);
            set => SetValue(MyPlaceTextProperty, value);
        }

        public bool IsHomeAddressSet
        {
            get => (bool)GetValue(IsHomeAddressSetProperty);
            set => SetValue(IsHomeAddressSetProperty, value);
        }

        // ===========================================================================
        // Constructors
        // ===========================================================================
        public HomePage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            SizeChanged += (sender, args) =>
            {
                // Width decides orientation first, and idiom only splits the portrait case:
                // 800x600 gives Landscape on any device, 600x800 on a tablet gives Portrait, and
                // 400x700 on a phone gives PortraitPhone.
                var name = Width > Height ? "Landscape" : Device.Idiom == TargetIdiom.Tablet ? "Portrait" : "PortraitPhone";
                // Each element must declare a visual state group with these three names, or that
                // element will not change for that state.
                VisualStateManager.GoToState(ImgBackground, name);
                VisualStateManager.GoToState(GrdLandscape, name);
                VisualStateManager.GoToState(GrdPortrait, name);
                VisualStateManager.GoToState(ContentViewTitle, name);
                VisualStateManager.GoToState(LabelTitle, name);
            };
        }

        // ===========================================================================
        // Event Handlers
        // ===========================================================================
        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            // WhenAnyValue emits the current value right away and then each later change, so the
            // page matches the view model as soon as it is set.
            ViewModel.WhenAnyValue(viewModel => viewModel.MyPlaceText)
                .Subscribe(myPlaceText => MyPlaceText = myPlaceText);
            ViewModel.WhenAnyValue(viewModel => viewModel.IsHomeAddressSet)
                     .Subscribe(isHomeAddressSet => IsHomeAddressSet = isHomeAddressSet);
        }

        /// <summary>
        /// The navigation bar is hidden here, so the menu button opens the side menu of the
        /// master-detail root itself.
        /// </summary>
        private void OnMenuTapped(object sender, EventArgs e)
        {
            // If the root page is not a MasterDetailPage, the tap does nothing.
            if (Application.Current.MainPage is MasterDetailPage masterDetailPage)
                masterDetailPage.IsPresented = true;
        }
    }
}
