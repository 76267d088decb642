using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Forms.Pages;
using MvvmCross.Forms.Views;
using PriteTia.Common.Services;
using PriteTia.Data.Data;
using PriteTia.Data.Enums;
using PriteTia.ViewModels;
using PriteTia.ViewModels.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{
    public partial class PublicEventsPage : BasePage<PublicEventsPageViewModel>
    {
        public PublicEventsPage()
        {
            InitializeComponent();

            var set = this.CreateBindingSet<PublicEventsPage, PublicEventsPageViewModel>();

            // Both this item-click binding and the per-card tap recogniser target commands, so the
            // page responds to taps through either path.
            set.Bind(PublicEventListView).For(s => s.ItemClick).To(vm => vm.PublicEventSelectedCommand);

            set.Apply();

            // The template is set after the bindings are applied, and every cell is built from
            // this factory, so layout changes belong in LoadDataTemplate rather than XAML.
            PublicEventListView.ItemTemplate = LoadDataTemplate();
        }

        /// <summary>
        /// Builds one card per list item, with a 10-unit colour strip in column 0 and name, date
        /// and bell in column 1.
        /// </summary>
        public DataTemplate LoadDataTemplate()
        {
            return
                new DataTemplate(() =>
                {
                    Frame content;
                    Grid firstGrid;
                    Grid eventColor;
                    Grid detailsGrid;
                    Label eventName;
                    StackLayout stackLayout;
                    Label eventDateText;
                    Label notificationIcon;
                    TapGestureRecognizer tapGestureRecognizer;
                    ViewCell root;

                    // On Android the card floats with rounded corners, side margins and a shadow;
                    // on other platforms it fills the row edge to edge with square corners and no
                    // shadow.
                    content = new Frame
                    {
                        Padding = new Thickness(0),
                        CornerRadius = Device.RuntimePlatform == Device.Android ? 10 : 0,
                        Margin = Device.RuntimePlatform == Device.Android ? new Thickness(16, 5, 16, 5) : new Thickness(0),
                        HasShadow = Device.RuntimePlatform == Device.Android
                    };
                    // Dynamic resources let the card colours follow theme changes while the cell
                    // is displayed.
                    content.SetDynamicResource(Xamarin.Forms.VisualElement.BackgroundColorProperty, "GridCellRowBackgroundColour");
                    content.SetDynamicResource(Frame.BorderColorProperty, "ContentBorder");

                    // GestureRecogniser
                    tapGestureRecognizer = new TapGestureRecognizer();
                    // The command is resolved from the page's view model, not from the cell's
                    // item, because the cell's binding context is the list item; the whole item is
                    // passed as the parameter.
                    tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding { Source = Me, Path = "ViewModel.EventItemClickedCommand" });
                    tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                    content.GestureRecognizers.Add(tapGestureRecognizer);

                    eventColor = new Grid
                    {
                        Opacity = 0.7
                    };
                    // SummaryColor is an enum, so the converter from application resources maps it
                    // to a colour; a missing resource key throws when a cell is built.
                    eventColor.SetBinding
                    (
                        Xamarin.Forms.VisualElement.BackgroundColorProperty,
                        new Binding { Converter = (IValueConverter)Xamarin.Forms.Application.Current.Resources["PublicEventColorEnumToColorConverter"], Path = "SummaryColor" }
                    );

                    // iOS truncates long names to one line, Android wraps them, and any other
                    // platform keeps one line without an ellipsis.
                    eventName = new Label
                    {
                        LineBreakMode = Device.RuntimePlatform == Device.iOS
                            ? LineBreakMode.TailTruncation
                            : Device.RuntimePlatform == Device.Android ? LineBreakMode.WordWrap : LineBreakMode.NoWrap
                    };
                    eventName.SetBinding
                    (
                        Xamarin.Forms.Label.TextProperty,
                        new Binding { Path = "EventSummary.Name" }
                    );

                    eventDateText = new Label();
                    // ConverterParameter is the string "False", which is passed to the converter
                    // as text.
                    eventDateText.SetBinding
                    (
                        Xamarin.Forms.Label.TextProperty,
                        new Binding
                        {
                            Converter = (IValueConverter)Xamarin.Forms.Application.Current.Resources["PublicEventOccurenceToDateRangeTextConverter"],
                            ConverterParameter = "False", Path = "EventOccurrence"
                        }
                    );
                    // The date line is hidden for occurrences where the visibility converter
                    // reports no range, so only the bell may remain in that row.
                    eventDateText.SetBinding
                    (
                        Xamarin.Forms.VisualElement.IsVisibleProperty,
                        new Binding
                        {
                            Converter = (IValueConverter)Xamarin.Forms.Application.Current.Resources["PublicEventOccurenceToDateRangeVisibilityConverter"],
                            Path = "EventOccurrence"
                        }
                    );

                    notificationIcon = new Label
                    {
                        Margin = new Thickness(15, 0, 0, 0),
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center,
                        Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["Icomoon"],
                        Text = Xamarin.Forms.Application.Current.Resources["Notifications"] as string
                    };
                    // The bell shows only while EventSubscribed is true; its glyph comes from the
                    // Icomoon font style.
                    notificationIcon.SetBinding
                    (
                        Xamarin.Forms.VisualElement.IsVisibleProperty,
                        new Binding { Path = "EventSubscribed" }
                    );
                    notificationIcon.SetDynamicResource(Xamarin.Forms.Label.TextColorProperty, "NotificationSettingsIconColour");

                    stackLayout = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Margin = new Thickness(0, 10, 0, 0),
                        Children =
                        {
                            eventDateText,
                            notificationIcon
                        }
                    };
                    // Row 1 places the date and bell under the name; eventName stays in the
                    // default row 0.
                    Grid.SetRow(stackLayout, 1);

                    detailsGrid = new Grid
                    {
                        VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness(0, 15, 0, 15),
                        RowDefinitions = {
                            new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") },
                            new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") },
                        },
                        Children =
                        {
                            eventName,
                            stackLayout
                        }
                    };
                    // Column 1 is the star column, so the details take all width left after the
                    // strip and the 10-unit spacing.
                    Grid.SetColumn(detailsGrid, 1);

                    firstGrid = new Grid
                    {
                        ColumnSpacing = 10,
                        ColumnDefinitions = {
                            new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("10") },
                            new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                        },
                        Children =
                        {
                            eventColor,
                            detailsGrid
                        }
                    };

                    content.Content = firstGrid;

                    root = new ViewCell
                    {
                        View = content
                    };
                    
                    return root;
                });
        }
    }
}
