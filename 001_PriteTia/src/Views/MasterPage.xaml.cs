using MvvmCross.Forms.Presenters.Attributes;
using PriteTia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxMasterDetailPagePresentation(MasterDetailPosition.Master, NoHistory = true)]
    public partial class MasterPage : BasePage<MasterViewModel>
    {
        /// <summary>
        /// Presented as the master pane with NoHistory, so this menu never enters the back stack.
        /// </summary>
        public MasterPage()
        {
            // Loads the compiled XAML layout; named elements stay null until this has run.
            this.InitializeComponent();
        }

        /// <summary>
        /// Builds the menu in code: the app's own pages, the council's web links, then the version
        /// lines. Every row runs the view model command of the same name when tapped.
        /// </summary>
        private void InitializeComponent()
        {
            // A flyout page must have a title.
            Title = "Menu";
            SetDynamicResource(BackgroundColorProperty, "Surface");

            var menu = new StackLayout { Padding = new Thickness(16), Spacing = 0 };
            AddMenuItem(menu, "Home", "Home", "HomePageIconColour", nameof(MasterViewModel.HomePageCommand));
            AddMenuItem(menu, "Feedback to Council", "Feedback", "FeedbackToCouncilIconColour", nameof(MasterViewModel.FeedbackCommand));
            AddMenuItem(menu, "Notification Settings", "Notifications", "NotificationSettingsIconColour", nameof(MasterViewModel.NotificationSettingsCommand));
            AddMenuItem(menu, "Settings", "Settings", "SettingsIconColour", nameof(MasterViewModel.SettingsCommand));
            AddMenuItem(menu, "Airport", "Airplane", "AirportIconColour", nameof(MasterViewModel.AirportCommand));
            AddMenuItem(menu, "Arts and Culture", "Cac", "GalmeliaArtsAndCultureIconColour", nameof(MasterViewModel.CACCommand));
            AddMenuItem(menu, "Council", "Council", "CouncilIconColour", nameof(MasterViewModel.CouncilCommand));
            AddMenuItem(menu, "Disaster Information", "Disaster", "DisasterInformationIconColour", nameof(MasterViewModel.DisasterCommand));
            AddMenuItem(menu, "Cycling and Walking", "Cycling", "CyclingandWalkingIconColour", nameof(MasterViewModel.CyclingandWalkingCommand));
            AddMenuItem(menu, "Parking", "Parking_RV", "ParkingIconColour", nameof(MasterViewModel.ParkingCommand));
            AddMenuItem(menu, "Beach Report", "Beach_Swimming", "BeachReportIconColour", nameof(MasterViewModel.BeachReportCommand));
            AddMenuItem(menu, "Book a Public Space", "Community_Hall", "BookPublicSpaceIconColour", nameof(MasterViewModel.BookPublicSpaceCommand));
            AddMenuItem(menu, "Find a Lost Pet", "FindLostPet", "FindLostPetIconColour", nameof(MasterViewModel.PetCommand));
            AddMenuItem(menu, "Jobs at Council", "Jobs", "JobsAtCouncilIconColour", nameof(MasterViewModel.JobsCommand));
            AddMenuItem(menu, "Weather", "Weather", "WeatherIconColour", nameof(MasterViewModel.WeatherCommand));
            AddMenuItem(menu, "Library", "Library", "LibraryIconColour", nameof(MasterViewModel.LibraryCommand));
            AddMenuItem(menu, "Privacy", "Lock", "PrivacyIconColour", nameof(MasterViewModel.PrivacyCommand));
            AddMenuItem(menu, "Mayor and Councillors", "MayorCouncillors", "MayorCouncillorsIconColour", nameof(MasterViewModel.MayorCouncillorsCommand));
            AddMenuItem(menu, "Public Transport", "PublicTransport", "PublicTransportIconColour", nameof(MasterViewModel.PublicTransportCommand));
            AddMenuItem(menu, "Register Your Dog", "PawPlus", "RegisterYourDogIconColour", nameof(MasterViewModel.RegisterDogCommand));
            AddMenuItem(menu, "Vibrance Magazine", "Vibrance", "VibranceMagazineIconColour", nameof(MasterViewModel.VibranceCommand));

            foreach (var (path, format) in new[] { ("Version", "Version {0}"), ("Build", "Build {0}"), ("Environment", "{0}") })
            {
                var label = new Label { FontSize = 12, Margin = new Thickness(0, 8, 0, 0) };
                label.SetBinding(Label.TextProperty, path, stringFormat: format);
                label.SetDynamicResource(Label.TextColorProperty, "MenuItemTextSubColor");
                if (path == "Environment")
                    label.SetBinding(IsVisibleProperty, nameof(MasterViewModel.ShowEnvironmentName));
                menu.Children.Add(label);
            }

            Content = new ScrollView { Content = menu };
        }

        private static void AddMenuItem(StackLayout menu, string text, string glyphKey, string colourKey, string commandPath)
        {
            var icon = new Label
            {
                Text = (string)Application.Current.Resources[glyphKey],
                Style = (Style)Application.Current.Resources["Icomoon"],
                FontSize = 22,
                WidthRequest = 40,
                VerticalOptions = LayoutOptions.Center
            };
            icon.SetDynamicResource(Label.TextColorProperty, colourKey);
            var label = new Label { Text = text, VerticalOptions = LayoutOptions.Center };
            label.SetDynamicResource(Label.TextColorProperty, "MenuItemTextColor");

            var row = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(0, 10), Children = { icon, label } };
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            row.GestureRecognizers.Add(tap);
            menu.Children.Add(row);
        }
    }
}
