// Stands in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: it hosts the Forms Application, sends its
// start, sleep and resume, routes the back key to the page on top and the night mode to RequestedThemeChanged,
// and creates the app's exported renderers for the elements on screen after each turn of the main loop.
using System;
using System.Linq;
using Android.Content.Res;
using StandIns;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::AndroidX.AppCompat.App.AppCompatActivity
    {
        private Application _application;
        private bool _started;
        private bool _paused;

        protected FormsAppCompatActivity()
        {
        }

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            MainLoop.Idle -= OnIdle;
            MainLoop.Idle += OnIdle;
            // A page the platform shows is enabled on it: alerts it asked for (DisplayAlert) then reach the screen.
            application.PageAppearing += (sender, page) => page.IsPlatformEnabled = true;
            if (State >= LifecycleState.Started && !_started)
            {
                _started = true;
                application.SendStart();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_application != null && !_started)
            {
                _started = true;
                _application.SendStart();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_paused)
            {
                _paused = false;
                _application?.SendResume();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            _paused = true;
            _application?.SendSleep();
        }

        protected override void OnDestroy()
        {
            MainLoop.Idle -= OnIdle;
            base.OnDestroy();
        }

        /// <summary>The top modal page, else an open flyout (closes), else the main page handles the key (pops); if nothing does, the activity finishes.</summary>
        public override void OnBackPressed()
        {
            var page = _application?.MainPage;
            var modal = page?.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                {
                    page.Navigation.PopModalAsync();
                }
                return;
            }
            // An open flyout (the drawer) takes the key first and closes.
            if (page is FlyoutPage flyout && flyout.IsPresented)
            {
                flyout.IsPresented = false;
                return;
            }
            if (page == null || !page.SendBackButtonPressed())
            {
                base.OnBackPressed();
            }
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            _application?.TriggerThemeChanged(new AppThemeChangedEventArgs(_application.RequestedTheme));
        }

        // The platform's view of the screen: every element of the page tree gets its exported renderer once.
        private void OnIdle(object sender, EventArgs e)
        {
            if (_application?.MainPage != null && !IsFinishing)
            {
                Render(_application.MainPage);
            }
        }

        private void Render(Element element)
        {
            if (element is VisualElement visual && !Platform.Renderers.TryGetValue(element, out _)
                && Registrar.Registered.GetHandlerType(element.GetType()) != null)
            {
                Platform.Renderers.Add(element, null);
                Platform.Renderers.AddOrUpdate(element, Platform.CreateRendererWithContext(visual, this));
            }
            else if (element is ScrollView scroll && !Platform.Renderers.TryGetValue(element, out _))
            {
                // The platform's scroll view scrolls at once, so ScrollToAsync completes.
                Platform.Renderers.Add(element, null);
                ((IScrollViewController)scroll).ScrollToRequested += (s, e) =>
                {
                    scroll.SetScrolledPosition(e.ScrollX, e.ScrollY);
                    ((IScrollViewController)scroll).SendScrollFinished();
                };
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                Render(child);
            }
        }
    }
}
