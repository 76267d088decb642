/*
 * Builds a notifications settings screen in code. A grid holds a heading, an address line, four
 * toggle rows bound two-way to view-model properties, an overlay over those rows, and a repeating
 * notification history list. The overlay's visibility is bound through an inverse converter to
 * PushNotificationsEnabled, and tapping it runs a view-model command. Once the view model is set,
 * a Done toolbar item is created, and the toolbar is rebuilt on every appearance. Resource lookups
 * check page resources before application resources.
 */
using MvvmCross.Forms.Presenters.Attributes;
using PriteTia.Converters;
using PriteTia.CustomControls;
using PriteTia.Models;
using PriteTia.Services;
using PriteTia.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{
    [MvxContentPagePresentation(WrapInNavigationPage = false, Animated = true)]
    public partial class NotificationsSettingsPage : BasePage<NotificationsSettingsPageViewModel>
    {
        ToolbarItem _tiDoneToolbarItem;
        private NotificationsSettingsPage Me;

        public NotificationsSettingsPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            // The item is built once and reused by every ReCreateToolbar call; its action awaits
            // the view model's DoneButtonCommand.
            _tiDoneToolbarItem = new ToolbarItem(
                "tiNext",
                string.Empty,
                async () => await ViewModel.DoneButtonCommand.ExecuteAsync(),
                ToolbarItemOrder.Primary, 0)
            {
                Text = PriteTia.Copy.Done
            };

            ReCreateToolbar();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ReCreateToolbar();
        }

        private void ReCreateToolbar()
        {
            // The item is null until OnViewModelSet has run, so earlier calls do nothing. Clearing
            // before adding keeps repeated appearances from stacking duplicate Done items. When
            // IsDoneVisible is false, the existing items are left untouched.
            if (_tiDoneToolbarItem != null && ViewModel.IsDoneVisible)
            {
                ToolbarItems.Clear();
                ToolbarItems.Add(_tiDoneToolbarItem);
            }
        }

        private void InitializeComponent()
        {
            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("Me", this);
            if (StyleId == null)
            {
                StyleId = "Me";
            }
            Me = this;

            Title = Copy("Notifications");
            Resources.Add("HideAndroidVisibilityConverter", new HideAndroidVisibilityConverter());
            Resources.Add("AddressToVisibilityConverter", new AddressToVisibilityConverter());

            var layout = new Grid { RowSpacing = 0 };
            layout.SetDynamicResource(VisualElement.BackgroundColorProperty, "Background");
            for (var row = 0; row < 8; row++)
            {
                layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var headingLabel = new Label
            {
                Text = Copy("IWantTheseNotifications"),
                Padding = new Thickness(16, 4, 16, 4),
                FontAttributes = HeadingFontAttributes()
            };
            headingLabel.SetDynamicResource(VisualElement.StyleProperty, "HeadingLabel");
            headingLabel.SetDynamicResource(VisualElement.BackgroundColorProperty, "Background");
            Grid.SetRow(headingLabel, 0);
            layout.Children.Add(headingLabel);

            var addressLabel = new Label { Padding = new Thickness(16, 0, 16, 4) };
            addressLabel.SetDynamicResource(VisualElement.StyleProperty, "MediumLabel");
            addressLabel.SetDynamicResource(Label.TextColorProperty, "MediumEmphasis");
            addressLabel.SetDynamicResource(VisualElement.BackgroundColorProperty, "Background");
            addressLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedAddress", converter: (IValueConverter)StaticResource("AddressToVisibilityConverter")));
            var notificationsForSpan = new Span();
            notificationsForSpan.SetBinding(Span.TextProperty, "NotificationsForLabelText");
            var addressSpan = new Span();
            addressSpan.SetBinding(Span.TextProperty, "SelectedAddress.CompleteAddress");
            addressLabel.FormattedText = new FormattedString
            {
                Spans = { notificationsForSpan, new Span { Text = " " }, addressSpan }
            };
            Grid.SetRow(addressLabel, 1);
            layout.Children.Add(addressLabel);

            var binNightFrame = CreateToggleRow("BinNightReminders", "BinNightReminders", new Thickness(0, 2, 0, 1));
            binNightFrame.SetBinding(VisualElement.IsVisibleProperty, "BinNotificationVisible");
            Grid.SetRow(binNightFrame, 2);
            layout.Children.Add(binNightFrame);

            var alertsFrame = CreateToggleRow("GalmeliaAlerts", "AdhocAlertsChecked", new Thickness(0, 0, 0, 1));
            Grid.SetRow(alertsFrame, 3);
            layout.Children.Add(alertsFrame);

            var jobsFrame = CreateToggleRow("JobsAtCouncil", "JobsAtCouncilChecked", new Thickness(0, 0, 0, 1));
            Grid.SetRow(jobsFrame, 4);
            layout.Children.Add(jobsFrame);

            var waterRestrictionFrame = CreateToggleRow("WaterRestrictionChanges", "WaterRestrictionChanges", new Thickness(0, 0, 0, 1));
            ((Grid)waterRestrictionFrame.Content).VerticalOptions = LayoutOptions.Start;
            Grid.SetRow(waterRestrictionFrame, 5);
            layout.Children.Add(waterRestrictionFrame);

            var disabledOverlay = new Grid { Opacity = 0.5 };
            Grid.SetRow(disabledOverlay, 2);
            Grid.SetRowSpan(disabledOverlay, 4);
            disabledOverlay.SetDynamicResource(VisualElement.BackgroundColorProperty, "GridCellRowBackgroundColour");
            disabledOverlay.SetBinding(VisualElement.IsVisibleProperty, new Binding("PushNotificationsEnabled", converter: (IValueConverter)StaticResource("InverseVisibilityConverter")));
            var disabledTap = new TapGestureRecognizer();
            disabledTap.SetBinding(TapGestureRecognizer.CommandProperty, "DisabledNotificationTappedCommand");
            disabledOverlay.GestureRecognizers.Add(disabledTap);
            layout.Children.Add(disabledOverlay);

            var historyTitle = new Label
            {
                Style = (Style)StaticResource("HeadingLabel"),
                Text = Copy("NotificationHistoryTitle"),
                Margin = new Thickness(16, 4, 16, 4),
                FontAttributes = HeadingFontAttributes()
            };
            historyTitle.SetDynamicResource(Label.TextColorProperty, "Text");
            historyTitle.SetBinding(VisualElement.IsVisibleProperty, "NotificationHistoryVisible");
            Grid.SetRow(historyTitle, 7);
            layout.Children.Add(historyTitle);

            var historyScroll = new ScrollView();
            Grid.SetRow(historyScroll, 8);
            historyScroll.SetBinding(VisualElement.IsVisibleProperty, "NotificationHistoryVisible");

            var historyItems = new RepeaterView<NotificationHistory>();
            historyItems.SetBinding(RepeaterView<NotificationHistory>.ItemsSourceProperty, "NotificationHistoryItems");
            historyItems.SetBinding(VisualElement.IsVisibleProperty, new Binding("NotificationHistoryItems", converter: (IValueConverter)StaticResource("EnumerableToVisibilityConverter")));
            historyItems.SetValue(View.MarginProperty, new Thickness(0));
            historyItems.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(4));
            historyItems.SetValue(StackLayout.SpacingProperty, Device.RuntimePlatform == Device.Android ? 8d : 0d);

            var historyItemTemplate = new DataTemplate();
            var historyItemTemplateLoader = new NotificationHistoryItemTemplate
            {
                parentValues = new object[] { historyItemTemplate, historyItems, historyScroll, layout, this },
                root = this
            };
            ((IDataTemplate)historyItemTemplate).LoadTemplate = historyItemTemplateLoader.LoadDataTemplate;
            historyItems.SetValue(RepeaterView<NotificationHistory>.ItemTemplateProperty, historyItemTemplate);

            historyScroll.Content = historyItems;
            layout.Children.Add(historyScroll);

            Content = layout;
        }

        /// <summary>
        /// The row grid sits inside a zero-padding frame with a separator background, so the row
        /// margin shows as divider lines. For example, a margin of (0,2,0,1) gives a two-unit line
        /// above the row and a one-unit line below it.
        /// </summary>
        private Frame CreateToggleRow(string copyKey, string toggledPath, Thickness rowMargin)
        {
            var rowGrid = new Grid
            {
                Style = (Style)StaticResource("GridCellRowNarrow"),
                Margin = rowMargin
            };
            rowGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "Surface");
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            rowGrid.Children.Add(new Label
            {
                Text = Copy(copyKey),
                VerticalOptions = LayoutOptions.CenterAndExpand
            });

            var toggle = new Switch { VerticalOptions = LayoutOptions.CenterAndExpand };
            toggle.SetBinding(Switch.IsToggledProperty, toggledPath, BindingMode.TwoWay);
            // Attaches On/Off states so the thumb and track colours follow the switch through
            // dynamic resources.
            VisualStateManager.GetVisualStateGroups(toggle).Add(CreateToggleStates());
            Grid.SetColumn(toggle, 1);
            rowGrid.Children.Add(toggle);

            var frame = new Frame
            {
                Padding = new Thickness(0),
                HasShadow = false,
                Content = rowGrid
            };
            frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "SeparatorColor");
            return frame;
        }

        /// <summary>
        /// Only the On state sets the track colour; the Off state changes just the thumb.
        /// </summary>
        private static VisualStateGroup CreateToggleStates()
        {
            var onState = new VisualState { Name = "On" };
            onState.Setters.Add(new Setter { Property = Switch.ThumbColorProperty, Value = new DynamicResource("ToggleOn") });
            onState.Setters.Add(new Setter { Property = Switch.OnColorProperty, Value = new DynamicResource("BackgroundOn") });

            var offState = new VisualState { Name = "Off" };
            offState.Setters.Add(new Setter { Property = Switch.ThumbColorProperty, Value = new DynamicResource("ToggleOff") });

            var group = new VisualStateGroup { Name = "CommonStates" };
            group.States.Add(onState);
            group.States.Add(offState);
            return group;
        }

        private static FontAttributes HeadingFontAttributes()
        {
            return Device.RuntimePlatform == Device.iOS ? FontAttributes.Bold : FontAttributes.None;
        }

        private static string Copy(string key)
        {
            // Resolves copy text by calling the markup extension directly with a null service
            // provider.
            return (string)((IMarkupExtension)new CopyExtension { Key = key }).ProvideValue(null);
        }

        private object StaticResource(string key)
        {
            // Page resources come first, so converters registered in InitializeComponent are found
            // here; other keys fall back to the application dictionary.
            if (Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }

        private sealed class NotificationHistoryItemTemplate : TemplateLoader<NotificationsSettingsPage>
        {
            /// <summary>
            /// Each history item gets a new cell. Its tap command binds with root as the source, so
            /// the command is taken from the page's view model rather than from the cell's own
            /// context.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new NotificationHistoryCell();
                cell.HistoryTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ViewModel.NotificationHistoryClickedCommand", source: root));
                return cell;
            }
        }
    }
}
