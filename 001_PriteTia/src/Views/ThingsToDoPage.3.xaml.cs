using System;
using MonkeyCache;
using PriteTia.ViewModels;
using MvvmCross.Forms.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{
    [MvxContentPagePresentation(WrapInNavigationPage = false)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThingsToDoPage : BasePage<ThingsToDoViewModel>
    {
        private DataTemplate CreateExternalLinkTemplate()
        {
            // The factory runs once per realized row, so every row gets its own grid, labels and
            // tap recognizer.
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                // Icon column sizes to its content; the title takes all remaining width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var tapGesture = new TapGestureRecognizer();
                // Command is bound with the page as source because each row's binding context is
                // the link itself; without an explicit source the path would resolve against the
                // link and find no command.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("ViewModel.FeatureExternalLinkClickedCommand", source: this));
                // "." passes the whole link item for this row as the command parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(tapGesture);

                var iconLabel = new Label();
                Grid.SetColumn(iconLabel, 0);
                iconLabel.SetBinding(Label.TextProperty,
                    new Binding("Type", converter: (IValueConverter)LookupStaticResource("ExternalLinkTypeToIconConverter")));
                iconLabel.Margin = new Thickness(16, 0, 16, 0);
                iconLabel.Style = (Style)LookupStaticResource("Icomoon");
                iconLabel.FontSize = 20;
                // Dynamic resource, so the icon colour follows later changes to "Primary".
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
        /// Page resources are checked first, then application resources; a key found in neither
        /// makes the application dictionary indexer throw.
        /// </summary>
        private object LookupStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            return Application.Current.Resources[key];
        }
	}
}
