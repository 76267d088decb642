using PriteTia.ViewModels;
using Xamarin.Forms;

namespace PriteTia.Views
{
    public partial class ReportPage : BasePage<ReportPageViewModel>
    {
        private Grid LoadDataTemplate()
        {
            Grid grid = new Grid
            {
                HeightRequest = 120,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
                }
            };

            var tapGesture = new TapGestureRecognizer();
            // The binding source is the page itself, because the template's binding context is the
            // item and the command lives on the page's view model.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding
            {
                Path = "ViewModel.PreviewImageCommand",
                Source = this
            });
            // No Source is set, so this resolves against the item, passing its ImageId to the
            // preview command.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding
            {
                Path = "ImageId"
            });
            grid.GestureRecognizers.Add(tapGesture);

            // Clipping to bounds keeps the photo inside the rounded corners.
            var imageFrame = new Frame
            {
                CornerRadius = 20,
                Padding = new Thickness(0),
                HasShadow = false,
                IsClippedToBounds = true
            };
            // Row 0 is the star row, so the frame fills the 120 height not used by the Auto row.
            Grid.SetRow(imageFrame, 0);
            imageFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Backgroundcolor"));

            var imgText = new StackLayout
            {
                StyleId = "imgText",
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 120,
                Padding = new Thickness(0, 0, 0, 16)
            };
            imgText.SetBinding(VisualElement.IsVisibleProperty, new Binding
            {
                Path = "ImageCode",
                Converter = (IValueConverter)FindResource("StringToVisibilityConverter")
            });

            var iconLabel = new Label
            {
                Margin = new Thickness(0),
                Style = (Style)FindResource("Icomoon"),
                FontSize = 40,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            iconLabel.SetBinding(Label.TextProperty, new Binding("ImageCode"));
            imgText.Children.Add(iconLabel);

            var imageView = new ContentView
            {
                WidthRequest = 120,
                Padding = new Thickness(0)
            };
            // Shown exactly when the icon block is hidden, so the photo and the icon never show
            // together; the icon block's visibility follows ImageCode.
            imageView.SetBinding(VisualElement.IsVisibleProperty, new Binding
            {
                Path = "IsVisible",
                Source = imgText,
                Converter = (IValueConverter)FindResource("InverseVisibilityConverter")
            });

            var image = new Image();
            image.SetBinding(Image.SourceProperty, new Binding("Source"));
            image.SetBinding(Image.AspectProperty, new Binding("Aspect"));
            imageView.Content = image;

            imageFrame.Content = new Grid
            {
                Children =
                {
                    imgText,
                    imageView
                }
            };
            grid.Children.Add(imageFrame);

            var limitLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(10, 10, 10, 10)
            };
            // Placed in row 0 with the frame and aligned to the end, so the limit text overlays
            // the bottom of the picture; the Auto row stays empty.
            Grid.SetRow(limitLabel, 0);
            limitLabel.SetBinding(Label.TextProperty, new Binding("LimitText"));
            grid.Children.Add(limitLabel);

            return grid;
        }

        /// <summary>
        /// Looks in the page's own resources first, then in the application's; if neither has the
        /// key, the application lookup throws.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            return Application.Current.Resources[key];
        }
    }
}
