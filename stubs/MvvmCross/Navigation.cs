// Stand-in for MvvmCross navigation: IMvxNavigationService (typed navigation, navigation for a result, URL routes declared
// with [assembly: MvxNavigation], navigation facades, Close, ChangePresentation) and the presentation hints.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MvvmCross.Core;
using MvvmCross.Forms.Presenters;
using MvvmCross.Logging;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;

namespace MvvmCross.Presenters.Hints
{
    public abstract class MvxPresentationHint
    {
    }

    public class MvxPopToRootPresentationHint : MvxPresentationHint
    {
        public MvxPopToRootPresentationHint(bool animated = true)
        {
            Animated = animated;
        }

        public bool Animated { get; }
    }
}

namespace MvvmCross.Navigation
{
    /// <summary>A URL route: a regex (named groups become parameters) to a view model or an IMvxNavigationFacade.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class MvxNavigationAttribute : Attribute
    {
        public MvxNavigationAttribute(Type viewModelOrFacade, string uriRegex)
        {
            ViewModelOrFacade = viewModelOrFacade;
            UriRegex = uriRegex;
        }

        public Type ViewModelOrFacade { get; }
        public string UriRegex { get; }
    }

    public interface IMvxNavigationFacade
    {
        Task<MvxViewModelRequest> BuildViewModelRequest(string url, IDictionary<string, string> currentParameters);
    }

    public interface IMvxNavigationService
    {
        Task Navigate<TViewModel>() where TViewModel : IMvxViewModel;
        Task Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>;
        Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param) where TViewModel : IMvxViewModel<TParameter, TResult>;
        Task<bool> Navigate(string path);
        Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result = default);
        Task<bool> ChangePresentation(MvxPresentationHint hint);
    }

    /// <summary>
    /// Builds view models through the container and runs ctor -> Init(bundle) -> Prepare() -> Prepare(param) ->
    /// Initialize(), shows the page while Initialize runs, and completes once both are done.
    /// </summary>
    public class MvxNavigationService : IMvxNavigationService
    {
        private List<KeyValuePair<Regex, Type>> _routes;

        private static IMvxFormsPagePresenter Presenter => Mvx.IoCProvider.Resolve<IMvxFormsPagePresenter>();

        public async Task Navigate<TViewModel>() where TViewModel : IMvxViewModel
            => await Show(Create(typeof(TViewModel), null));

        public async Task Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>
            => await Show(Create(typeof(TViewModel), null, vm => ((IMvxViewModel<TParameter>)vm).Prepare(param)));

        public async Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param) where TViewModel : IMvxViewModel<TParameter, TResult>
        {
            var viewModel = Create(typeof(TViewModel), null, vm => ((IMvxViewModel<TParameter>)vm).Prepare(param));
            var result = PendingResults.Add(viewModel);
            await Show(viewModel);
            return await result is TResult value ? value : default;
        }

        public async Task<bool> Navigate(string path)
        {
            var request = await Route(path);
            if (request == null)
                return false;
            await Show(Create(request.ViewModelType, request.ParameterValues));
            return true;
        }

        public async Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result = default)
        {
            PendingResults.SetOutcome(viewModel, result);
            var closed = await Presenter.Close(viewModel);
            PendingResults.Complete(viewModel);
            return closed;
        }

        public Task<bool> ChangePresentation(MvxPresentationHint hint) => Presenter.ChangePresentation(hint);

        private static IMvxViewModel Create(Type viewModelType, IDictionary<string, string> parameters, Action<IMvxViewModel> prepare = null)
        {
            var viewModel = (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(viewModelType);
            if (parameters != null)
                CallInit(viewModel, parameters);
            viewModel.Prepare();
            prepare?.Invoke(viewModel);
            return viewModel;
        }

        /// <summary>Calls a public Init method, each parameter read from the bundle by its name.</summary>
        private static void CallInit(IMvxViewModel viewModel, IDictionary<string, string> parameters)
        {
            var init = viewModel.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(m => m.Name == "Init");
            if (init == null)
                return;
            var parser = Mvx.IoCProvider.CanResolve(typeof(IMvxStringToTypeParser)) ? Mvx.IoCProvider.Resolve<IMvxStringToTypeParser>() : new MvxStringToTypeParser();
            var values = new Dictionary<string, string>(parameters, StringComparer.OrdinalIgnoreCase);
            // Each Init parameter is parsed from the bundle string that has the same name.
            // MvvmCross also accepts an Init with a single object parameter and fills that
            // object's properties from the bundle, which this stub does not do.
            var arguments = init.GetParameters()
                .Select(p => parser.ReadValue(values.TryGetValue(p.Name, out var raw) ? raw : null, p.ParameterType, p.Name))
                .ToArray();
            init.Invoke(viewModel, arguments);
        }

        private static async Task Show(IMvxViewModel viewModel)
        {
            var initialize = viewModel.Initialize();
            await Presenter.Show(viewModel);
            try
            {
                await initialize;
            }
            catch (Exception e)
            {
                Mvx.IoCProvider.Resolve<IMvxLog>().ErrorException($"{viewModel.GetType().Name}.Initialize failed", e);
            }
        }

        /// <summary>Matches the app's [assembly: MvxNavigation] routes; parameters are the named groups plus the query string.</summary>
        private async Task<MvxViewModelRequest> Route(string url)
        {
            _routes ??= Mvx.IoCProvider.Resolve<IMvxApplication>().GetType().Assembly.GetCustomAttributes<MvxNavigationAttribute>()
                .Select(a => new KeyValuePair<Regex, Type>(new Regex(a.UriRegex, RegexOptions.IgnoreCase), a.ViewModelOrFacade)).ToList();
            foreach (var route in _routes)
            {
                var match = route.Key.Match(url ?? string.Empty);
                if (!match.Success)
                    continue;
                var parameters = new Dictionary<string, string>();
                var query = url.IndexOf('?');
                if (query >= 0)
                {
                    foreach (var pair in url.Substring(query + 1).Split('&', StringSplitOptions.RemoveEmptyEntries))
                    {
                        var parts = pair.Split('=', 2);
                        parameters[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : string.Empty;
                    }
                }
                foreach (var name in route.Key.GetGroupNames().Where(n => !int.TryParse(n, out _)))
                {
                    if (match.Groups[name].Success)
                        parameters[name] = Uri.UnescapeDataString(match.Groups[name].Value);
                }
                if (typeof(IMvxNavigationFacade).IsAssignableFrom(route.Value))
                {
                    var facade = (IMvxNavigationFacade)Mvx.IoCProvider.IoCConstruct(route.Value);
                    return await facade.BuildViewModelRequest(url, parameters);
                }
                return new MvxViewModelRequest(route.Value, new MvxBundle(parameters), new MvxBundle());
            }
            return null;
        }
    }

    /// <summary>Navigations awaiting a result: completed by Close (with its result) or when the page leaves for good (default).</summary>
    internal static class PendingResults
    {
        private static readonly Dictionary<IMvxViewModel, (TaskCompletionSource<object> Source, object Outcome, bool Closing)> Pending = new Dictionary<IMvxViewModel, (TaskCompletionSource<object>, object, bool)>();

        internal static Task<object> Add(IMvxViewModel viewModel)
        {
            var source = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (Pending)
            {
                Pending[viewModel] = (source, null, false);
            }
            return source.Task;
        }

        /// <summary>The first Close decides the outcome; a later one for the same view model changes nothing.</summary>
        internal static void SetOutcome(IMvxViewModel viewModel, object outcome)
        {
            lock (Pending)
            {
                if (Pending.TryGetValue(viewModel, out var entry) && !entry.Closing)
                    Pending[viewModel] = (entry.Source, outcome, true);
            }
        }

        /// <summary>Completes the view model's pending navigation with the outcome set by Close, if any.</summary>
        public static void Complete(IMvxViewModel viewModel)
        {
            (TaskCompletionSource<object> Source, object Outcome, bool Closing) entry;
            lock (Pending)
            {
                if (!Pending.Remove(viewModel, out entry))
                    return;
            }
            entry.Source.TrySetResult(entry.Outcome);
        }
    }
}
