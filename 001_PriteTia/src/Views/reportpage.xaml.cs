using MvvmCross.Commands;
using PriteTia.Models;
using PriteTia.ViewModels;
using ReactiveUI;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PriteTia.Views
{
    [Xamarin.Forms.Xaml.XamlFilePath("Views/ReportPage.xaml")]
    public partial class ReportPage : BasePage<ReportPageViewModel>
    {
        private ToolbarItem _submitToolbarItem;
        private CustomControls.ExtendedMap _map;
        private Grid _mapCover;

        public ReportPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform == Device.Android)
            {
                if (_map == null)
                {
                    // The first child is taken to be the map from the XAML. The cover copies the
                    // map's current height once, so later size changes to the map do not reach it.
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
                    // The container is empty only after OnDisappearing cleared it. Re-adding the
                    // cached map here also leaves the cover out, so the map shows again when the
                    // page returns.
                    if (!MapContainer.Children.Any())
                        MapContainer.Children.Add(_map);
                    _map.IsVisible = true;
                }
                MapContainer.IsVisible = true;
            }
        }

        /// <summary>
        /// The container is cleared only when the cover was added, which means only after an
        /// Android navigation to address selection. This drops both the map and the cover, so
        /// OnAppearing has to put the map back.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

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

            // Only a true value clears focus on all five fields. A false value leaves focus as it
            // is.
            ViewModel.WhenAnyValue(viewModel => viewModel.ReportSubmitted)
                     .Subscribe(reportSubmitted =>
                     {
                         if (reportSubmitted)
                         {
                             EmailReportEntry.Unfocus();
                             NameReportEntry.Unfocus();
                             CommentsReportEditor.Unfocus();
                             LocationReportEditor.Unfocus();
                             PhoneNumberEntry.Unfocus();
                         }
                     });

        }

        /// <summary>
        /// The item is kept in a field so the same instance can be removed and added back later.
        /// </summary>
        private void SetInitialToolbar()
        {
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
        /// The Contains checks keep the item from being added twice and make removal a no-op when
        /// it is already gone. Repeated property changes with the same value therefore do nothing.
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
        /// On Android the cover grid goes into the map container before navigating, so the map is
        /// hidden behind a surface-coloured block while address selection opens. The command then
        /// runs about 10 ms later on a continuation, which gives the cover a chance to be laid out
        /// first. Every map, pin, label and location tap routes here.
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
    }
}
