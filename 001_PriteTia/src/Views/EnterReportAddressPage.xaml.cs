/*
 * Shows a map page for entering a report address, with a search toolbar button that is visible
 * only while the view model's search is inactive. The constructor builds that button once. It is
 * added when the view model is set, then removed or re-added whenever SearchActive changes. Back
 * presses go to the view model's cancel command, camera moves hide the info window, and size
 * changes switch the info-window visual states.
 */
using PriteTia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace PriteTia.Views
{
    public partial class EnterReportAddressPage : BasePage<EnterReportAddressPageViewModel>
    {
        /// <summary>
        /// One instance is kept so Contains and Remove find the same object; a fresh item would
        /// never match the one already shown.
        /// </summary>
        ToolbarItem _tiSearchToolbarItem;

        public EnterReportAddressPage()
        {
            InitializeComponent();

            // The command lambda reads ViewModel only when tapped, because ViewModel is not yet
            // assigned in the constructor.
            _tiSearchToolbarItem = new ToolbarItem()
            {
                IconImageSource = new FontImageSource
                {
                    FontFamily = (OnPlatform<string>)Xamarin.Forms.Application.Current.Resources["IcomoonFontFamily"],
                    Glyph = (string)Xamarin.Forms.Application.Current.Resources["Search"],
                    Size = 20
                },
                Command = new MvvmCross.Commands.MvxCommand(() => ViewModel.ToggleSearchCommand.Execute(null)),
                Order = ToolbarItemOrder.Primary,
                BindingContext = new Binding("ToggleSearchCommand")
            };
        }

        protected override void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnViewModelPropertyChanged(sender, e);
            if (e.PropertyName == "SearchActive")
            {
                if (ViewModel.SearchActive)
                {
                    if (ToolbarItems.Contains(_tiSearchToolbarItem))
                    {
                        ToolbarItems.Remove(_tiSearchToolbarItem);
                    }
                }
                else
                {
                    if (!ToolbarItems.Contains(_tiSearchToolbarItem))
                    {
                        ToolbarItems.Add(_tiSearchToolbarItem);
                    }
                }
            }

        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            // The Contains check prevents a second copy if a SearchActive change already added the
            // button.
            if(!ToolbarItems.Contains(_tiSearchToolbarItem))
            {
                ToolbarItems.Add(_tiSearchToolbarItem);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            ViewModel.CancelCommand.Execute();
            // Returning true stops the platform from popping the page, so leaving is up to
            // CancelCommand.
            return true;
        }

        void OnMapCameraMoveStarted(object sender, CameraMoveStartedEventArgs e)
        {
            // Camera events may fire before the view model is assigned.
            if (ViewModel != null)
            {
                ViewModel.ShowInfoWindow = false;
            }
        }

        void OnPageSizeChanged(object sender, System.EventArgs e)
        {
            // For example, 800x400 gives Landscape, while an equal width and height gives
            // Portrait.
            string state = Width > Height ? "Landscape" : "Portrait";
            VisualStateManager.GoToState(InfoWindow, state);
            VisualStateManager.GoToState(FrmInfoWindowPortrait, state);
            VisualStateManager.GoToState(FrmInfoWindowLandscape, state);
        }
    }
}
