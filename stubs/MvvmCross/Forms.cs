// Stand-in for MvvmCross.Forms: MvxContentPage(+<T>), MvxMasterDetailPage(+<T>), the presentation attributes and the page
// presenter (master/detail, navigation stacks, page lifecycle sent by hand since headless Forms sends none).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using MvvmCross.Navigation;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;
using Xamarin.Forms;

namespace MvvmCross.Forms.Views
{
    public interface IMvxPage
    {
        IMvxViewModel ViewModel { get; set; }
    }

    /// <summary>Setting ViewModel sets BindingContext, announces "ViewModel" and calls OnViewModelSet; appearing drives the lifecycle.</summary>
    public class MvxContentPage : ContentPage, IMvxPage
    {
        private IMvxViewModel _viewModel;

        public IMvxViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                _viewModel = value;
                BindingContext = value;
                OnPropertyChanged(nameof(ViewModel));
                OnViewModelSet();
            }
        }

        protected virtual void OnViewModelSet()
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel?.ViewAppearing();
            _viewModel?.ViewAppeared();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _viewModel?.ViewDisappearing();
            _viewModel?.ViewDisappeared();
        }
    }

    public class MvxContentPage<TViewModel> : MvxContentPage where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }

    public class MvxMasterDetailPage : MasterDetailPage, IMvxPage
    {
        private IMvxViewModel _viewModel;

        public IMvxViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                _viewModel = value;
                BindingContext = value;
                OnPropertyChanged(nameof(ViewModel));
                OnViewModelSet();
            }
        }

        protected virtual void OnViewModelSet()
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel?.ViewAppearing();
            _viewModel?.ViewAppeared();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _viewModel?.ViewDisappearing();
            _viewModel?.ViewDisappeared();
        }
    }

    public class MvxMasterDetailPage<TViewModel> : MvxMasterDetailPage where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}

namespace MvvmCross.Forms.Presenters.Attributes
{
    public enum MasterDetailPosition
    {
        Root,
        Master,
        Detail
    }

    /// <summary>
    /// The MvvmCross page attributes also carry ViewType, ViewModelType, Title and
    /// HostViewModelType. Here only Animated, WrapInNavigationPage and NoHistory exist, and the
    /// presenter below never reads NoHistory.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public abstract class MvxBasePagePresentationAttribute : Attribute
    {
        public bool Animated { get; set; } = true;
        public bool WrapInNavigationPage { get; set; } = true;
        public bool NoHistory { get; set; }
    }

    public class MvxContentPagePresentationAttribute : MvxBasePagePresentationAttribute
    {
    }

    public class MvxNavigationPageAttribute : MvxBasePagePresentationAttribute
    {
    }

    public class MvxMasterDetailPagePresentationAttribute : MvxBasePagePresentationAttribute
    {
        public MvxMasterDetailPagePresentationAttribute(MasterDetailPosition position = MasterDetailPosition.Root)
        {
            Position = position;
        }

        public MasterDetailPosition Position { get; set; }
    }
}

namespace MvvmCross.Forms.Presenters
{
    public interface IMvxFormsViewPresenter
    {
        Xamarin.Forms.Application FormsApplication { get; }
        IEnumerable<Assembly> ViewAssemblies { get; }
    }

    /// <summary>
    /// In MvvmCross the presenter's Show takes an MvxViewModelRequest. Here it takes a view model
    /// that is already created, and these three methods are the presenter's whole surface.
    /// </summary>
    public interface IMvxFormsPagePresenter
    {
        Task<bool> Show(IMvxViewModel viewModel);
        Task<bool> Close(IMvxViewModel viewModel);
        Task<bool> ChangePresentation(MvxPresentationHint hint);
    }

    /// <summary>
    /// Places pages by their presentation attribute, on the main thread: a master/detail root replaces the main page,
    /// a master or detail goes into the root master/detail page (the detail wrapped in a NavigationPage), anything else is
    /// pushed onto the active NavigationPage or, with none, becomes the main page (wrapped unless told not to).
    /// After every change the pages that stopped or started showing get Disappearing/Appearing, and view models whose page
    /// left for good get ViewDestroy.
    /// </summary>
    public class MvxFormsPagePresenter : IMvxFormsPagePresenter
    {
        private readonly IMvxFormsViewPresenter _viewPresenter;
        private readonly List<Page> _visible = new List<Page>();
        private HashSet<Page> _inTree = new HashSet<Page>();
        private IDictionary<Type, Type> _pages;
        private bool _refreshing;
        private bool _dirty;

        public MvxFormsPagePresenter(IMvxFormsViewPresenter viewPresenter)
        {
            _viewPresenter = viewPresenter;
        }

        private Xamarin.Forms.Application FormsApplication => _viewPresenter.FormsApplication;

        /// <summary>Runs inline on the main thread, otherwise queues onto it.</summary>
        private static Task<bool> OnMainThread(Func<Task<bool>> work) => Device.IsInvokeRequired ? Device.InvokeOnMainThreadAsync(work) : work();

        public Task<bool> Show(IMvxViewModel viewModel) => OnMainThread(async () =>
        {
            var page = CreatePage(viewModel);
            var attribute = page.GetType().GetCustomAttribute<MvxBasePagePresentationAttribute>() ?? new MvxContentPagePresentationAttribute();
            var host = FormsApplication.MainPage as MasterDetailPage;
            var position = (attribute as MvxMasterDetailPagePresentationAttribute)?.Position;
            if (position == MasterDetailPosition.Root && page is MasterDetailPage root)
            {
                root.Master ??= new ContentPage { Title = " " };
                root.Detail ??= Wrap(new ContentPage());
                FormsApplication.MainPage = root;
            }
            else if (position == MasterDetailPosition.Master && host != null)
            {
                if (string.IsNullOrEmpty(page.Title))
                    page.Title = " ";
                host.Master = page;
            }
            else if (position == MasterDetailPosition.Detail && host != null)
            {
                host.Detail = attribute.WrapInNavigationPage ? Wrap(page) : page;
            }
            else if (ActiveNavigationPage() is NavigationPage navigationPage)
            {
                await navigationPage.PushAsync(page, attribute.Animated);
            }
            else
            {
                FormsApplication.MainPage = attribute.WrapInNavigationPage ? Wrap(page) : page;
            }
            Refresh();
            return true;
        });

        public Task<bool> Close(IMvxViewModel viewModel) => OnMainThread(async () =>
        {
            var page = Tree(FormsApplication.MainPage).FirstOrDefault(p => (p as IMvxPage)?.ViewModel == viewModel);
            if (!(page?.Parent is NavigationPage navigationPage) || navigationPage.RootPage == page)
                return false;
            if (navigationPage.CurrentPage == page)
                await navigationPage.PopAsync(true);
            else
                navigationPage.Navigation.RemovePage(page);
            Refresh();
            return true;
        });

        public Task<bool> ChangePresentation(MvxPresentationHint hint) => OnMainThread(async () =>
        {
            // Only MvxPopToRootPresentationHint is acted on. Every other hint returns false
            // without any change, including MvxClosePresentationHint, which MvvmCross handles by
            // closing the hint's view model.
            if (!(hint is MvxPopToRootPresentationHint popToRoot) || !(ActiveNavigationPage() is NavigationPage navigationPage))
                return false;
            await navigationPage.PopToRootAsync(popToRoot.Animated);
            Refresh();
            return true;
        });

        private Page CreatePage(IMvxViewModel viewModel)
        {
            if (_pages == null)
            {
                var lookup = Mvx.IoCProvider.CanResolve(typeof(IMvxTypeToTypeLookupBuilder)) ? Mvx.IoCProvider.Resolve<IMvxTypeToTypeLookupBuilder>() : new MvxViewModelViewLookupBuilder();
                _pages = lookup.Build(_viewPresenter.ViewAssemblies);
            }
            if (!_pages.TryGetValue(viewModel.GetType(), out var pageType))
                throw new InvalidOperationException($"No page found for {viewModel.GetType().FullName}");
            var page = (Page)Activator.CreateInstance(pageType);
            ((IMvxPage)page).ViewModel = viewModel;
            viewModel.ViewCreated();
            return page;
        }

        /// <summary>A NavigationPage whose pops (including ones the app makes through INavigation) update the lifecycle.</summary>
        private NavigationPage Wrap(Page page)
        {
            var navigationPage = new NavigationPage(page);
            navigationPage.Popped += (s, e) => Refresh();
            navigationPage.PoppedToRoot += (s, e) => Refresh();
            return navigationPage;
        }

        private NavigationPage ActiveNavigationPage()
        {
            var main = FormsApplication.MainPage;
            return main as NavigationPage ?? (main as MasterDetailPage)?.Detail as NavigationPage;
        }

        private static IEnumerable<Page> Tree(Page page)
        {
            if (page == null)
                return Enumerable.Empty<Page>();
            var children = page is NavigationPage navigationPage ? navigationPage.Navigation.NavigationStack
                : page is MasterDetailPage masterDetail ? new[] { masterDetail.Master, masterDetail.Detail }
                : Enumerable.Empty<Page>();
            return new[] { page }.Concat(children.SelectMany(Tree));
        }

        private static IEnumerable<Page> Showing(Page page)
        {
            if (page == null)
                return Enumerable.Empty<Page>();
            var children = page is NavigationPage navigationPage ? new[] { navigationPage.CurrentPage }
                : page is MasterDetailPage masterDetail ? new[] { masterDetail.Master, masterDetail.Detail }
                : Enumerable.Empty<Page>();
            return new[] { page }.Concat(children.SelectMany(Showing));
        }

        /// <summary>Re-entrant calls (a view model navigating while appearing) mark the work dirty and the outer call repeats.</summary>
        private void Refresh()
        {
            if (_refreshing)
            {
                _dirty = true;
                return;
            }
            _refreshing = true;
            try
            {
                do
                {
                    _dirty = false;
                    var showing = Showing(FormsApplication.MainPage).ToList();
                    foreach (var page in _visible.Where(p => !showing.Contains(p)).Reverse().ToList())
                    {
                        _visible.Remove(page);
                        page.SendDisappearing();
                    }
                    var tree = new HashSet<Page>(Tree(FormsApplication.MainPage));
                    foreach (var page in _inTree.Where(p => !tree.Contains(p)))
                    {
                        if ((page as IMvxPage)?.ViewModel is IMvxViewModel viewModel)
                        {
                            viewModel.ViewDestroy(true);
                            PendingResults.Complete(viewModel);
                        }
                    }
                    _inTree = tree;
                    foreach (var page in showing.Where(p => !_visible.Contains(p)))
                    {
                        if (_dirty)
                            break;
                        _visible.Add(page);
                        page.SendAppearing();
                    }
                }
                while (_dirty);
            }
            finally
            {
                _refreshing = false;
            }
        }
    }
}
