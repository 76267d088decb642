using System;
using PriteTia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{
    [XamlFilePath("Views/MyPlacePage.xaml")]
    public partial class MyPlacePage : BasePage<MyPlacePageViewModel>
    {
        /// <summary>
        /// Builds the row template for one external link: icon in an auto-width column, title
        /// filling the rest. The cell's binding context is the link item, so "Type" and "Title"
        /// resolve against it.
        /// </summary>
        private ViewCell CreateExternalLinkCell()
        {
            var cell = new ViewCell();

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var tap = new TapGestureRecognizer();
            // The command lives on the page's view model, not the item, so this binding's source
            // is the page itself rather than the cell's context.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ViewModel.ExternalLinkClickedCommand", source: this));
            // "." passes the whole tapped link item as the command parameter.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            grid.GestureRecognizers.Add(tap);

            var iconLabel = new Label();
            Grid.SetColumn(iconLabel, 0);
            // If the converter key is missing, the cast yields null and the raw Type value is
            // shown.
            iconLabel.SetBinding(Label.TextProperty, new Binding("Type", converter: FindStaticResource("ExternalLinkTypeToIconConverter") as IValueConverter));
            iconLabel.Style = FindStaticResource("Icomoon") as Style;
            iconLabel.FontSize = 26;
            iconLabel.SetDynamicResource(Label.TextColorProperty, "Primary");
            iconLabel.VerticalOptions = LayoutOptions.Center;
            grid.Children.Add(iconLabel);

            var titleLabel = new Label();
            Grid.SetColumn(titleLabel, 1);
            titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
            titleLabel.VerticalOptions = LayoutOptions.Center;
            titleLabel.SetDynamicResource(Label.TextColorProperty, "Text");
            grid.Children.Add(titleLabel);

            cell.View = grid;
            return cell;
        }

        /// <summary>
        /// Page resources are checked before application resources, so a page-level key overrides
        /// an app-wide one; returns null when neither has it.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
