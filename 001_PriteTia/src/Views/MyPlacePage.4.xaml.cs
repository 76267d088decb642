#nullable disable
using Xamarin.Forms;
using PriteTia.ViewModels;

namespace PriteTia.Views
{
    public partial class MyPlacePage : BasePage<MyPlacePageViewModel>
    {
        /// <summary>
        /// Builds one list row per item, so it is meant for a DataTemplate factory and runs once
        /// per cell. The bindings resolve against each row's binding context, which must expose
        /// Label, Value and Unit.
        /// </summary>
        object LoadDataTemplate()
        {
            var nameLabel = new Label();
            nameLabel.SetBinding(Label.TextProperty, new Binding("Label"));
            // A dynamic resource, unlike a static lookup, follows later changes to the "Text"
            // theme entry, so a theme switch recolours existing rows.
            nameLabel.SetDynamicResource(Label.TextColorProperty, "Text");

            var separatorLabel = new Label()
            {
                Text = ":",
                Margin = new Thickness(0, 0, 5, 0),
            };
            separatorLabel.SetDynamicResource(Label.TextColorProperty, "Text");

            var valueLabel = new Label();
            valueLabel.SetBinding(Label.TextProperty, new Binding("Value"));
            valueLabel.SetDynamicResource(Label.TextColorProperty, "Text");

            var unitLabel = new Label();
            unitLabel.SetBinding(Label.TextProperty, new Binding("Unit"));
            unitLabel.SetDynamicResource(Label.TextColorProperty, "Text");

            return new ViewCell()
            {
                View = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    Children =
                    {
                        nameLabel,
                        separatorLabel,
                        valueLabel,
                        unitLabel
                    }
                }
            };
        }
    }
}
