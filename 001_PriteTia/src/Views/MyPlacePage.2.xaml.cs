using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PriteTia.ViewModels;

namespace PriteTia.Views
{
    [MvxNavigationPage()]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyPlacePage : BasePage<MyPlacePageViewModel>
    {
		public MyPlacePage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The factory runs once per created cell, so every row gets its own gesture, grid and
		/// labels.
		/// </summary>
		private DataTemplate CreateBinTemplate()
		{
			return new DataTemplate(() =>
			{
				var tapGesture = new TapGestureRecognizer();
				// The command is looked up on the page's ViewModel, not the row, because each
				// cell's BindingContext is the bin item; the tapped item itself goes as the
				// parameter.
				tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ViewModel.BinInformationClickedCommand", source: this));
				tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

				var grid = new Grid();
				grid.GestureRecognizers.Add(tapGesture);
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

				var icon = new Label
				{
					Text = (string)FindResource("Bin"),
					Style = (Style)FindResource("Icomoon"),
					FontSize = 26
				};
				// Icon colour and title both derive from BinTypeId through converters, so a new
				// bin type needs entries in both.
				icon.SetBinding(Label.TextColorProperty, new Binding("BinTypeId", converter: (IValueConverter)FindResource("BinTypeToColorConverter")));
				grid.Children.Add(icon);

				var details = new StackLayout { Spacing = 10 };
				Grid.SetColumn(details, 1);

				var header = new StackLayout { Orientation = StackOrientation.Horizontal };

				var title = new Label();
				title.SetBinding(Label.TextProperty, new Binding("BinTypeId", converter: (IValueConverter)FindResource("BinTypeToTitleTextConverter")));
				title.SetDynamicResource(Label.TextColorProperty, "Text");
				header.Children.Add(title);

				// The link text is resolved once per cell, with no service provider, rather than
				// bound.
				IMarkupExtension linkText = new CopyExtension { Key = "BinMoreInfoLinkText" };
				var moreInfo = new Label
				{
					Text = (string)linkText.ProvideValue(null),
					FontAttributes = FontAttributes.Bold
				};
				moreInfo.SetDynamicResource(Label.TextColorProperty, "Primary");
				header.Children.Add(moreInfo);

				details.Children.Add(header);

				var schedule = new Label { FontAttributes = FontAttributes.Bold };
				schedule.SetBinding(Label.TextProperty, new Binding("CollectionScheduleDescription"));
				schedule.SetDynamicResource(Label.TextColorProperty, "Text");
				details.Children.Add(schedule);

				grid.Children.Add(details);

				return new ViewCell { View = grid };
			});
		}

		/// <summary>
		/// Page resources are checked first so a page-level key overrides the application one; a
		/// key missing from both throws from the application dictionary.
		/// </summary>
		private object FindResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			return Application.Current.Resources[key];
		}
    }
}
