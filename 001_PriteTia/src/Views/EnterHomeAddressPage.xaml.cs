/*
 * Shows a page with one primary toolbar item that runs the view model's next command. The item is
 * built once the view model is set, and the toolbar is rebuilt then and on every appearance.
 */
using PriteTia.ViewModels;
using Xamarin.Forms;

namespace PriteTia.Views
{
    public partial class EnterHomeAddressPage : BasePage<EnterHomeAddressPageViewModel>
    {
        #region Properties
        private ToolbarItem _tiNextToolbarItem;
        #endregion

        #region Constructor
        public EnterHomeAddressPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

			// The lambda reads ViewModel at tap time, not at creation.
			_tiNextToolbarItem = new ToolbarItem("tiNext", string.Empty, () => ViewModel.NextButtonCommand.Execute(), ToolbarItemOrder.Primary)
			{
				Text = Copy.Next
			};

			ReCreateToolbar();
        }
        #endregion

        #region Event handlers
        protected override void OnAppearing()
        {
			base.OnAppearing();

			ReCreateToolbar();
        }
        #endregion

        #region Functions
        private void ReCreateToolbar()
		{
			// If OnAppearing runs before OnViewModelSet, no item exists yet and the toolbar is
			// left as is.
			if (_tiNextToolbarItem != null)
			{
                // Clearing first keeps repeated calls from adding the item twice.
                ToolbarItems.Clear();
				ToolbarItems.Add(_tiNextToolbarItem);
			}
		}
		#endregion
    }
}
