namespace PriteTia.Views
{
    using PriteTia.Model;
    using PriteTia.ViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlFilePath("Views/PublicEventsPage.xaml")]
    public partial class PublicEventsPage:BasePage<PublicEventsPageViewModel>
    {
        /// <summary>
        /// Builds the header cell for each date group: a 1-unit separator row above an auto-sized
        /// row holding the bold date text.
        /// </summary>
        private DataTemplate CreateGroupHeaderTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new ViewCell { StyleId = "none" };

                var grid = new Grid();
                // Dynamic resources are used so the colours follow a theme change while the page
                // is open.
                grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "GridCellRowBackgroundColour");
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var separator = new Grid();
                separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "Surface");
                grid.Children.Add(separator);

                var dateLabel = new Label
                {
                    Margin = new Thickness(16, 16, 0, 0),
                    FontSize = 15,
                    FontAttributes = FontAttributes.Bold
                };
                Grid.SetRow(dateLabel, 1);
                // The converter is looked up each time a header cell is created, and the label
                // binds to the group's Date.
                dateLabel.SetBinding(Label.TextProperty, new Binding("Date", converter: FindConverter("PublicEventDateToGroupHeaderTextConverter")));
                grid.Children.Add(dateLabel);

                cell.View = grid;
                return cell;
            });
        }

        /// <summary>
        /// Page resources take precedence; otherwise the key must exist in the application
        /// resources.
        /// </summary>
        private IValueConverter FindConverter(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return (IValueConverter)value;
            }

            return (IValueConverter)Application.Current.Resources[key];
        }
    }
}
