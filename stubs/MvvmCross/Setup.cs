// Stand-in for the MvvmCross Forms setup sequence that the platform setup (MvxFormsAndroidSetup) builds on: a fresh
// container, logging, InitializeFirstChance, the app, the Forms application, the page presenter, then the app start.
using System;
using System.Collections.Generic;
using System.Reflection;
using MvvmCross.Core;
using MvvmCross.Forms.Presenters;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.WebBrowser;
using MvvmCross.ViewModels;

namespace MvvmCross.Forms.Core
{
    public abstract class MvxFormsSetup<TApplication, TFormsApplication>
        where TApplication : class, IMvxApplication, new()
        where TFormsApplication : Xamarin.Forms.Application, new()
    {
        private Xamarin.Forms.Application _formsApplication;

        public virtual MvxLogProviderType GetDefaultLogProviderType() => MvxLogProviderType.Console;

        /// <summary>
        /// Every type other than Serilog gives the console provider here, including None. MvvmCross
        /// instead builds a matching provider for each log provider type it lists.
        /// </summary>
        protected virtual IMvxLogProvider CreateLogProvider()
            => GetDefaultLogProviderType() == MvxLogProviderType.Serilog ? new MvxSerilogLogProvider() : new MvxConsoleLogProvider();

        protected virtual void InitializeFirstChance()
        {
        }

        protected virtual void InitializeLastChance()
        {
        }

        /// <summary>Where pages are looked for: the Forms application's assembly and the platform setup's.</summary>
        public virtual IEnumerable<Assembly> GetViewAssemblies() => new[] { typeof(TFormsApplication).Assembly, GetType().Assembly };

        protected virtual IMvxApplication CreateApp() => new TApplication();

        protected virtual Xamarin.Forms.Application CreateFormsApplication() => new TFormsApplication();

        public virtual Xamarin.Forms.Application FormsApplication => _formsApplication ??= CreateFormsApplication();

        protected virtual IMvxFormsPagePresenter CreateFormsPagePresenter(IMvxFormsViewPresenter viewPresenter) => new MvxFormsPagePresenter(viewPresenter);

        /// <summary>The whole sequence; afterwards StartApp shows the first view model.</summary>
        public virtual void Initialize()
        {
            var ioc = new MvxIoCContainer();
            Mvx.IoCProvider = ioc;
            ioc.RegisterSingleton<IMvxIoCProvider>(ioc);
            ioc.RegisterSingleton<IMvxSettings>(new MvxSettings());
            ioc.RegisterSingleton<IMvxStringToTypeParser>(new MvxStringToTypeParser());
            ioc.RegisterSingleton<IMvxTypeToTypeLookupBuilder>(new MvxViewModelViewLookupBuilder());
            ioc.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService());
            ioc.LazyConstructAndRegisterSingleton<IMvxWebBrowserTask, MvxWebBrowserTask>();
            InitializePlatform();

            var logProvider = CreateLogProvider();
            ioc.RegisterSingleton(logProvider);
            ioc.RegisterSingleton(logProvider.GetLogFor("Mvx"));
            InitializeFirstChance();

            var app = CreateApp();
            ioc.RegisterSingleton(app);
            app.Initialize();

            _ = FormsApplication; // Forms initialised and the Forms application created before the presenter
            var presenter = CreateFormsPagePresenter(new ViewPresenter(() => FormsApplication, GetViewAssemblies()));
            ioc.RegisterSingleton(presenter);
            InitializeLastChance();
        }

        /// <summary>Platform registrations made right after the container exists.</summary>
        protected virtual void InitializePlatform()
        {
        }

        public void StartApp(object hint = null) => Mvx.IoCProvider.Resolve<IMvxAppStart>().Start(hint);

        private sealed class ViewPresenter : IMvxFormsViewPresenter
        {
            private readonly Func<Xamarin.Forms.Application> _formsApplication;

            public ViewPresenter(Func<Xamarin.Forms.Application> formsApplication, IEnumerable<Assembly> viewAssemblies)
            {
                _formsApplication = formsApplication;
                ViewAssemblies = viewAssemblies;
            }

            public Xamarin.Forms.Application FormsApplication => _formsApplication();
            public IEnumerable<Assembly> ViewAssemblies { get; }
        }
    }
}
