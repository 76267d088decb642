using System.Collections.Generic;
using MvvmCross.Commands;
using PriteTia.Helpers;
using PriteTia.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteTia.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchAddressControl
    {
        /// <summary>
        /// Each bindable property here has a matching wrapper property further down that reads and
        /// writes through GetValue and SetValue. This lets pages bind commands and state from their
        /// context onto the control.
        /// </summary>
        public static readonly BindableProperty ContactCouncilCommandProperty =
            BindableProperty.Create(nameof(ContactCouncilCommand), typeof(IMvxAsyncCommand), typeof(SearchAddressControl));

        public static readonly BindableProperty ToggleSearchCommandProperty =
            BindableProperty.Create(nameof(ToggleSearchCommand), typeof(IMvxCommand), typeof(SearchAddressControl));

        public static readonly BindableProperty SearchCommandProperty =
            BindableProperty.Create(nameof(SearchCommand), typeof(IMvxAsyncCommand<string>), typeof(SearchAddressControl));

        public static readonly BindableProperty AddressSelectedCommandProperty =
            BindableProperty.Create(nameof(AddressSelectedCommand), typeof(IMvxAsyncCommand<Address>), typeof(SearchAddressControl));

        public static readonly BindableProperty SearchResultsProperty =
            BindableProperty.Create(nameof(SearchResults), typeof(IEnumerable<Address>), typeof(SearchAddressControl));

        /// <summary>
        /// ShowResults defaults to false, so the results stay hidden until a binding or a caller
        /// sets it.
        /// </summary>
        public static readonly BindableProperty ShowResultsProperty =
            BindableProperty.Create(nameof(ShowResults), typeof(bool), typeof(SearchAddressControl), false);

        public static readonly BindableProperty SelectedAddressProperty =
            BindableProperty.Create(nameof(SelectedAddress), typeof(Address), typeof(SearchAddressControl));

        public static readonly BindableProperty SearchTextProperty =
            BindableProperty.Create(nameof(SearchText), typeof(string), typeof(SearchAddressControl));

        public static readonly BindableProperty SearchBarFocusedCommandProperty =
            BindableProperty.Create(nameof(SearchBarFocusedCommand), typeof(IMvxCommand<bool>), typeof(SearchAddressControl));

        /// <summary>
        /// This flag also starts at false, so the no-results message is hidden until it is bound or
        /// set.
        /// </summary>
        public static readonly BindableProperty NoResultsFoundMessageVisibleProperty =
            BindableProperty.Create(nameof(NoResultsFoundMessageVisible), typeof(bool), typeof(SearchAddressControl), false);

        public static readonly BindableProperty NoResultsFoundMessageTextProperty =
            BindableProperty.Create(nameof(NoResultsFoundMessageText), typeof(string), typeof(SearchAddressControl));

        /// <summary>
        /// Subscribers receive the bar's own FocusEventArgs before SearchBarFocusedCommand runs.
        /// </summary>
        public event System.EventHandler<FocusEventArgs> SearchBarFocused;

        public SearchAddressControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each time the binding context changes, a new SearchBar is built to replace the current
        /// one. The handlers are detached from the previous bar first, so the dropped bar can no
        /// longer start searches or raise focus events alongside the new one.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (SearchBar != null)
            {
                SearchBar.TextChanged -= SearchBarOnTextChanged;
                SearchBar.Focused -= RaiseSearchBarFocused;
            }
            SearchBar = new SearchBar
            {
                Placeholder = Copy.SearchAddress,
                BackgroundColor = (Color)ResourceHelper.GetResourceValue("SearchBarBackgroundColour"),
                CancelButtonColor = (Color)ResourceHelper.GetResourceValue("Error"),
                PlaceholderColor = (Color)ResourceHelper.GetResourceValue("SearchBarPlaceholderColour"),
                TextColor = (Color)ResourceHelper.GetResourceValue("SearchBarTextColour"),
                Opacity = 1,
                HeightRequest = 42
            };
            // The bar only gets its platform-specific look if an effect is registered under this
            // resolution name.
            SearchBar.Effects.Add(Effect.Resolve("PriteTia.SearchBarEffect"));
            SearchBar.TextChanged += SearchBarOnTextChanged;
            SearchBar.Focused += RaiseSearchBarFocused;
            // The new bar inherits this control's BindingContext. The TwoWay "SearchText" path
            // below therefore resolves against that context object, not against this control's own
            // SearchText property. Typing pushes text into the context, and changes made there
            // show up in the bar.
            SearchBar.BindingContext = BindingContext;
            SearchBar.SetBinding(Xamarin.Forms.SearchBar.TextProperty, new Binding("SearchText", BindingMode.TwoWay));

            // Assigning the content swaps the new bar into the layout in place of any earlier one.
            CvSearchBar.Content = SearchBar;

            // A freshly created bar starts unfocused, so the focus state that matches IsVisible is
            // applied again here.
            SetSearchFocus();
        }

        /// <summary>
        /// Handles the bar's Focused event. It notifies event subscribers first and then the bound
        /// command, passing e.IsFocused.
        /// </summary>
        protected virtual void RaiseSearchBarFocused(object sender, FocusEventArgs e)
        {
            SearchBarFocused?.Invoke(sender, e);

            // If no command is bound, the null-conditional yields a null bool?. GetValueOrDefault
            // turns that into false, so Execute only runs when a command exists and CanExecute
            // accepts the value.
            if ((SearchBarFocusedCommand?.CanExecute(e.IsFocused)).GetValueOrDefault())
            {
                SearchBarFocusedCommand.Execute(e.IsFocused);
            }
        }

        /// <summary>
        /// This is async void because it is an event handler. Every text change starts
        /// SearchCommand with the new text. Nothing here delays or cancels earlier calls, so fast
        /// typing can leave several searches running at once.
        /// </summary>
        private async void SearchBarOnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Text changes made while no command is bound are ignored rather than queued.
            if (SearchCommand != null)
            {
                await SearchCommand.ExecuteAsync(e.NewTextValue);
            }
        }

        /// <summary>
        /// This reference is replaced on every binding context change. Anything holding an older
        /// bar no longer refers to the one on screen.
        /// </summary>
        public SearchBar SearchBar { get; set; }

        public IMvxAsyncCommand ContactCouncilCommand
        {
            get => (IMvxAsyncCommand)GetValue(ContactCouncilCommandProperty);
            set => SetValue(ContactCouncilCommandProperty, value);
        }

        public IMvxCommand ToggleSearchCommand
        {
            get => (IMvxCommand)GetValue(ToggleSearchCommandProperty);
            set => SetValue(ToggleSearchCommandProperty, value);
        }

        public IMvxAsyncCommand<string> SearchCommand
        {
            get => (IMvxAsyncCommand<string>)GetValue(SearchCommandProperty);
            set => SetValue(SearchCommandProperty, value);
        }

        public IMvxAsyncCommand<Address> AddressSelectedCommand
        {
            get => (IMvxAsyncCommand<Address>)GetValue(AddressSelectedCommandProperty);
            set => SetValue(AddressSelectedCommandProperty, value);
        }

        public IEnumerable<Address> SearchResults
        {
            get => (IEnumerable<Address>)GetValue(SearchResultsProperty);
            set => SetValue(SearchResultsProperty, value);
        }

        public bool ShowResults
        {
            get => (bool)GetValue(ShowResultsProperty);
            set => SetValue(ShowResultsProperty, value);
        }

        public Address SelectedAddress
        {
            get => (Address)GetValue(SelectedAddressProperty);
            set => SetValue(SelectedAddressProperty, value);
        }

        public string SearchText
        {
            get => (string)GetValue(SearchTextProperty);
            set => SetValue(SearchTextProperty, value);
        }

        public IMvxCommand<bool> SearchBarFocusedCommand
        {
            get => (IMvxCommand<bool>)GetValue(SearchBarFocusedCommandProperty);
            set => SetValue(SearchBarFocusedCommandProperty, value);
        }

        public bool NoResultsFoundMessageVisible
        {
            get => (bool)GetValue(NoResultsFoundMessageVisibleProperty);
            set => SetValue(NoResultsFoundMessageVisibleProperty, value);
        }

        public string NoResultsFoundMessageText
        {
            get => (string)GetValue(NoResultsFoundMessageTextProperty);
            set => SetValue(NoResultsFoundMessageTextProperty, value);
        }

        /// <summary>
        /// Keeps focus in step with visibility. When the control is visible the bar takes focus.
        /// When it is hidden the bar loses focus and its text is cleared. For example, hiding the
        /// control while it shows "12 High" sets Text to an empty string. That raises TextChanged,
        /// so SearchCommand runs once with the empty string. It also pushes the empty text through
        /// the TwoWay binding.
        /// </summary>
        private void SetSearchFocus()
        {
            if (IsVisible)
                SearchBar?.Focus();
            else
            {
                SearchBar?.Unfocus();
                if (SearchBar != null)
                {
                    SearchBar.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// This override runs for every property change on the control. Only a change to IsVisible
        /// triggers any extra work.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Comparing against IsVisibleProperty.PropertyName avoids a hard-coded string, so the
            // check tracks the property's registered name.
            if (propertyName == IsVisibleProperty.PropertyName)
                SetSearchFocus();
        }
    }
}
