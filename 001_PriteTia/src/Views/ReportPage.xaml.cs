/*
 * Drives the report form page, where the view model shows or hides the submit toolbar item, every
 * field loses focus once the report is submitted, tapping a field's row focuses it, and tapping
 * the map opens address selection. On Android the map is taken from MapContainer when the page
 * first appears. Before navigating to address selection, a cover grid is placed over the map. If
 * the page then disappears with the cover in place, the container is emptied, and the next
 * appearance puts the map back. Photo items in PhotoContainer are built in code by
 * LoadDataTemplate: each view binds to its own item, while its tap command binds to the page's
 * view model.
 */
using MvvmCross.Commands;
using PriteTia.Models;
using PriteTia.ViewModels;
using ReactiveUI;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportPage : BasePage<ReportPageViewModel>
    {
        /// <summary>
        /// Kept so that AddOrRemoveToolbarItem can remove and re-add this same instance.
        /// </summary>
        private ToolbarItem _submitToolbarItem;
        /// <summary>
        /// Used on Android only. The map is kept across appearances because OnDisappearing empties
        /// MapContainer and OnAppearing has to put it back.
        /// </summary>
        private CustomControls.ExtendedMap _map;
        /// <summary>
        /// Added over the map just before address selection opens; its presence tells
        /// OnDisappearing to clear the container.
        /// </summary>
        private Grid _mapCover;

        public ReportPage()
        {
            InitializeComponent();
            // The photo template is built in code, and LoadDataTemplate makes a fresh view for
            // each item.
            BindableLayout.SetItemTemplate(PhotoContainer, new DataTemplate(LoadDataTemplate));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform == Device.Android)
            {
                // On first appearance the map is the container's first child. The cover takes the
                // Surface colour and the map's Height as it stands at this moment.
                if (_map == null)
                {
                    _map = (CustomControls.ExtendedMap)MapContainer.Children
                        .First();
                    _mapCover = new Grid
                    {
                        BackgroundColor = (Color)Helpers.ResourceHelper.GetResourceValue("Surface"),
                        HeightRequest = _map.Height
                    };                    
                }
                else
                {
                    // On a later appearance after OnDisappearing cleared the container, the map
                    // goes back in; if it is still there, it is not added twice.
                    if (!MapContainer.Children.Any())
                        MapContainer.Children.Add(_map);
                    _map.IsVisible = true;
                }
                MapContainer.IsVisible = true;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The container is hidden and cleared only after a tap has added the cover. Clearing
            // removes both the map and the cover, and OnAppearing restores only the map.
            if (Device.RuntimePlatform == Device.Android &&
                MapContainer.Children.Contains(_mapCover))
            {
                MapContainer.IsVisible = false;
                MapContainer.Children.Clear();
            }
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            SetInitialToolbar();

            // WhenAnyValue also reports the current value when subscribed, so a false value does
            // nothing. Once ReportSubmitted turns true, all five form fields are unfocused.
            ViewModel.WhenAnyValue(viewModel => viewModel.ReportSubmitted)
                     .Subscribe(reportSubmitted =>
                     {
                         if (reportSubmitted)
                         {
                             EmailReportEntry.Unfocus();
                             NameReportEntry.Unfocus();
                             CommentsReportEditor.Unfocus();
                             LocationReportEntry.Unfocus();
                             PhoneNumberEntry.Unfocus();
                         }
                     });

        }

        private void SetInitialToolbar()
        {
            // Made each time a view model is set and added at once; later ShowSubmitToolbarItem
            // changes toggle this same item.
            _submitToolbarItem = new ToolbarItem
            {
                Text = Copy.ReportAProblem_SubmitButton,
                Order = ToolbarItemOrder.Primary,
                Priority = 0,
                Command = ViewModel.SubmitFormCommand,
            };
            ToolbarItems.Add(_submitToolbarItem);
        }

        protected override void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnViewModelPropertyChanged(sender, e);
            if (e.PropertyName == nameof(ViewModel.ShowSubmitToolbarItem))
            {
                AddOrRemoveToolbarItem(ViewModel.ShowSubmitToolbarItem, _submitToolbarItem);
            }
        }

        /// <summary>
        /// Works the same in both directions: adding an item that is already present, or removing
        /// one that is absent, does nothing, so repeated change events cannot duplicate the item.
        /// </summary>
        private void AddOrRemoveToolbarItem(bool add, ToolbarItem toolbarItem)
        {
            if (add)
            {
                if (!ToolbarItems.Contains(toolbarItem))
                    ToolbarItems.Add(toolbarItem);
            }
            else
            {
                if (ToolbarItems.Contains(toolbarItem))
                    ToolbarItems.Remove(toolbarItem);
            }
        }

        /// <summary>
        /// A tap on the location row opens address selection instead of focusing an entry.
        /// </summary>
        private void LocationTapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            NavigateToAddressSelection();
        }

        private void NameTapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            NameReportEntry.Focus();
        }

        private void EmailTapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            EmailReportEntry.Focus();
        }

        private void PhoneNumberTapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            PhoneNumberEntry.Focus();
        }

        private void CommentsTapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            CommentsReportEditor.Focus();
        }

        private void OnMapClicked(object sender, Xamarin.Forms.GoogleMaps.MapClickedEventArgs e)
        {
            NavigateToAddressSelection();
        }

        private void OnMapPinClicked(object sender, Xamarin.Forms.GoogleMaps.PinClickedEventArgs e)
        {
            NavigateToAddressSelection();
        }

        private void OnMapLabelClicked(object sender, MapLabelClickedEventArgs e)
        {
            NavigateToAddressSelection();
        }

        /// <summary>
        /// On Android the cover goes over the map first, and the command runs about 10 ms later on
        /// a Task.Delay continuation, off the main thread. On other platforms it runs at once. Both
        /// paths pass a default Position, so no tap coordinates reach the command.
        /// </summary>
        private void NavigateToAddressSelection()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                MapContainer.Children.Add(_mapCover);
                Task.Delay(10).ContinueWith((t) => ViewModel.MapClickedCommand.ExecuteAsync(default(Xamarin.Forms.GoogleMaps.Position)));
            }
            else
            {
                ViewModel.MapClickedCommand.ExecuteAsync(default(Xamarin.Forms.GoogleMaps.Position));
            }

        }

        private Grid LoadDataTemplate()
        {
            // Each item's view is 120 high. Row 0 holds both the image frame and the limit label,
            // so the label overlays the frame's bottom.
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
            // The command binding uses Source = this because the item view's binding context is
            // the photo item, not the view model. The parameter binding has no source, so it reads
            // ImageId from that item.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding
            {
                Path = "ViewModel.PreviewImageCommand",
                Source = this
            });
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding
            {
                Path = "ImageId"
            });
            grid.GestureRecognizers.Add(tapGesture);

            var imageFrame = new Frame
            {
                CornerRadius = 20,
                Padding = new Thickness(0),
                HasShadow = false,
                IsClippedToBounds = true
            };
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
            // The icon panel's visibility is derived from the item's ImageCode string through
            // StringToVisibilityConverter.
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
            // Bound to the icon panel's IsVisible through InverseVisibilityConverter, so the image
            // view's visibility follows the icon panel's.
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

            // The label sits at the end of row 0 with a margin of 10 on every side, drawn over the
            // frame.
            var limitLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(10, 10, 10, 10)
            };
            Grid.SetRow(limitLabel, 0);
            limitLabel.SetBinding(Label.TextProperty, new Binding("LimitText"));
            grid.Children.Add(limitLabel);

            return grid;
        }

        private object FindResource(string key)
        {
            // A key in the page's own resources takes precedence; otherwise it is looked up in the
            // application's resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            return Application.Current.Resources[key];
        }
    }
}
