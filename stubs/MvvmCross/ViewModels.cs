// Stand-in for MvvmCross view models: MvxNotifyPropertyChanged, MvxViewModel(+<TIn,TOut>) and their lifecycle, MvxApplication,
// MvxAppStart, interactions, MvxViewModelRequest/MvxBundle, the view-model-to-page lookup and MvxValueEventArgs.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Navigation;

namespace MvvmCross.Base
{
    public class MvxValueEventArgs<T> : EventArgs
    {
        public MvxValueEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}

namespace MvvmCross.ViewModels
{
    /// <summary>PropertyChanged raised synchronously on the calling thread; the returned task is already complete.</summary>
    public abstract class MvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Task RaisePropertyChanged([CallerMemberName] string whichProperty = "")
        {
            // MvvmCross by default marshals this event to the main thread, and its returned task
            // completes after that dispatch.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(whichProperty));
            return Task.CompletedTask;
        }

        public Task RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            return RaisePropertyChanged(((MemberExpression)body).Member.Name);
        }

        public Task RaiseAllPropertiesChanged() => RaisePropertyChanged(string.Empty);

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected bool SetProperty<T>(ref T storage, T value, Action afterAction, [CallerMemberName] string propertyName = null)
        {
            if (!SetProperty(ref storage, value, propertyName))
                return false;
            afterAction?.Invoke();
            return true;
        }
    }

    /// <summary>
    /// Only ObservableCollection's two constructors are carried over. MvvmCross's
    /// MvxObservableCollection also has range methods such as AddRange, which raise one change
    /// notification for many items.
    /// </summary>
    public class MvxObservableCollection<T> : ObservableCollection<T>
    {
        public MvxObservableCollection()
        {
        }

        public MvxObservableCollection(IEnumerable<T> items) : base(items)
        {
        }
    }

    public interface IMvxViewModel : INotifyPropertyChanged
    {
        void Prepare();
        Task Initialize();
        void ViewCreated();
        void ViewAppearing();
        void ViewAppeared();
        void ViewDisappearing();
        void ViewDisappeared();
        void ViewDestroy(bool viewFinishing = true);
    }

    public interface IMvxViewModel<in TParameter> : IMvxViewModel
    {
        void Prepare(TParameter parameter);
    }

    public interface IMvxViewModelResult<TResult> : IMvxViewModel
    {
    }

    public interface IMvxViewModel<in TParameter, TResult> : IMvxViewModel<TParameter>, IMvxViewModelResult<TResult>
    {
    }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        public virtual void Prepare()
        {
        }

        public virtual Task Initialize() => Task.CompletedTask;

        public virtual void ViewCreated()
        {
        }

        public virtual void ViewAppearing()
        {
        }

        public virtual void ViewAppeared()
        {
        }

        public virtual void ViewDisappearing()
        {
        }

        public virtual void ViewDisappeared()
        {
        }

        public virtual void ViewDestroy(bool viewFinishing = true)
        {
        }
    }

    public abstract class MvxViewModel<TParameter, TResult> : MvxViewModel, IMvxViewModel<TParameter, TResult>
    {
        /// <summary>
        /// This is an empty virtual body here, while in MvvmCross this Prepare is abstract. A view
        /// model that does not override it compiles against this stub but not against the library.
        /// </summary>
        public virtual void Prepare(TParameter parameter)
        {
        }
    }

    public interface IMvxApplication
    {
        void Initialize();
    }

    public abstract class MvxApplication : IMvxApplication
    {
        public virtual void Initialize()
        {
        }

        /// <summary>Public non-abstract classes of the application's assembly.</summary>
        protected IEnumerable<Type> CreatableTypes() => GetType().Assembly.Creatable();

        protected void RegisterCustomAppStart<TMvxAppStart>() where TMvxAppStart : class, IMvxAppStart
            => Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMvxAppStart, TMvxAppStart>();
    }

    public interface IMvxAppStart
    {
        void Start(object hint = null);
        Task StartAsync(object hint = null);
    }

    public abstract class MvxAppStart : IMvxAppStart
    {
        protected MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService)
        {
            Application = application;
            NavigationService = navigationService;
        }

        protected IMvxApplication Application { get; }

        protected IMvxNavigationService NavigationService { get; }

        /// <summary>Starts without blocking; a failure is logged.</summary>
        public void Start(object hint = null)
        {
            StartAsync(hint).ContinueWith(t => Mvx.IoCProvider.Resolve<IMvxLog>().ErrorException("App start failed", t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        public Task StartAsync(object hint = null) => NavigateToFirstViewModel(hint);

        protected abstract Task NavigateToFirstViewModel(object hint = null);
    }

    public interface IMvxInteraction
    {
        event EventHandler Requested;
    }

    public class MvxInteraction : IMvxInteraction
    {
        public event EventHandler Requested;

        public void Raise() => Requested?.Invoke(this, EventArgs.Empty);
    }

    public interface IMvxInteraction<T>
    {
        event EventHandler<MvxValueEventArgs<T>> Requested;
    }

    public class MvxInteraction<T> : IMvxInteraction<T>
    {
        public event EventHandler<MvxValueEventArgs<T>> Requested;

        public void Raise(T request) => Requested?.Invoke(this, new MvxValueEventArgs<T>(request));
    }

    public class MvxBundle
    {
        public MvxBundle() : this(null)
        {
        }

        public MvxBundle(IDictionary<string, string> data)
        {
            Data = data ?? new Dictionary<string, string>();
        }

        public IDictionary<string, string> Data { get; }
    }

    public class MvxViewModelRequest
    {
        public MvxViewModelRequest(Type viewModelType, MvxBundle parameterBundle, MvxBundle presentationBundle)
        {
            ViewModelType = viewModelType;
            ParameterValues = parameterBundle?.Data ?? new Dictionary<string, string>();
            PresentationValues = presentationBundle?.Data ?? new Dictionary<string, string>();
        }

        public Type ViewModelType { get; }
        public IDictionary<string, string> ParameterValues { get; }
        public IDictionary<string, string> PresentationValues { get; }
    }

    public interface IMvxTypeToTypeLookupBuilder
    {
        IDictionary<Type, Type> Build(IEnumerable<Assembly> sourceAssemblies);
    }

    /// <summary>Maps each view model to the page whose base class (MvxContentPage&lt;T&gt; / MvxMasterDetailPage&lt;T&gt;) names it.</summary>
    public class MvxViewModelViewLookupBuilder : IMvxTypeToTypeLookupBuilder
    {
        public IDictionary<Type, Type> Build(IEnumerable<Assembly> sourceAssemblies)
        {
            var map = new Dictionary<Type, Type>();
            foreach (var page in sourceAssemblies.Distinct().SelectMany(a => a.GetTypes()).Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters))
            {
                for (var type = page.BaseType; type != null; type = type.BaseType)
                {
                    // Pages are mapped only through these two generic base classes. MvvmCross also
                    // pairs views with view models by name and through its other generic view
                    // types, so pages found only that way stay unmapped here.
                    if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(Forms.Views.MvxContentPage<>) || type.GetGenericTypeDefinition() == typeof(Forms.Views.MvxMasterDetailPage<>)))
                    {
                        map[type.GetGenericArguments()[0]] = page;
                        break;
                    }
                }
            }
            return map;
        }
    }
}
