// Stand-in for MvvmCross fluent binding (one-way, view-model property to view property), EventInfo.WeakSubscribe and the
// WebBrowser plugin (opens through the Xamarin.Essentials stand-in's Browser).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace MvvmCross.Binding.BindingContext
{
    public static class MvxBindingContextOwnerExtensions
    {
        /// <summary>The source is the target's BindingContext (its view model) at the time of Apply.</summary>
        public static MvxFluentBindingDescriptionSet<TOwningTarget, TSource> CreateBindingSet<TOwningTarget, TSource>(this TOwningTarget target)
            where TOwningTarget : class
            => new MvxFluentBindingDescriptionSet<TOwningTarget, TSource>(target);
    }

    public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource> where TOwningTarget : class
    {
        private readonly TOwningTarget _owner;
        private readonly List<IApplicable> _descriptions = new List<IApplicable>();

        internal MvxFluentBindingDescriptionSet(TOwningTarget owner)
        {
            _owner = owner;
        }

        public MvxFluentBindingDescription<TChildTarget, TSource> Bind<TChildTarget>(TChildTarget childTarget) where TChildTarget : class
        {
            var description = new MvxFluentBindingDescription<TChildTarget, TSource>(childTarget);
            _descriptions.Add(description);
            return description;
        }

        public void Apply()
        {
            // Read once: setting BindingContext after Apply rebinds nothing, unlike MvvmCross,
            // where bindings follow a changed DataContext.
            var source = (_owner as Xamarin.Forms.BindableObject)?.BindingContext;
            foreach (var description in _descriptions)
                description.Apply(source);
        }
    }

    internal interface IApplicable
    {
        void Apply(object source);
    }

    public class MvxFluentBindingDescription<TTarget, TSource> : IApplicable where TTarget : class
    {
        private readonly TTarget _target;
        private string _targetProperty;
        private string _sourcePath;

        internal MvxFluentBindingDescription(TTarget target)
        {
            _target = target;
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetProperty)
        {
            _targetProperty = MemberPath(targetProperty.Body);
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourcePath)
        {
            _sourcePath = MemberPath(sourcePath.Body);
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> OneWay() => this;

        private static string MemberPath(Expression body)
        {
            var names = new List<string>();
            for (var e = body is UnaryExpression u ? u.Operand : body; e is MemberExpression member; e = member.Expression)
                names.Insert(0, member.Member.Name);
            return string.Join(".", names);
        }

        /// <summary>Copies the source value now and whenever the source raises PropertyChanged for the path's first member; null is not pushed.</summary>
        void IApplicable.Apply(object source)
        {
            if (source == null || string.IsNullOrEmpty(_sourcePath))
                return;
            var first = _sourcePath.Split('.')[0];
            void Update()
            {
                object value = source;
                foreach (var name in _sourcePath.Split('.'))
                    value = value?.GetType().GetProperty(name)?.GetValue(value);
                if (value != null)
                    _target.GetType().GetProperty(_targetProperty ?? string.Empty)?.SetValue(_target, value);
            }
            Update();
            if (source is INotifyPropertyChanged notifying)
                notifying.PropertyChanged += (s, e) =>
                {
                    // Only the path's first member is watched, so a change to Name under User.Name
                    // is not seen; MvvmCross listens at each step of the path.
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == first)
                        Update();
                };
        }
    }
}

namespace MvvmCross.WeakSubscription
{
    public static class MvxWeakSubscriptionExtensions
    {
        /// <summary>
        /// Subscribes through a forwarder the source's event holds; the forwarder keeps only a weak reference to the
        /// handler's owner and unsubscribes itself once that owner is gone.
        /// </summary>
        public static IDisposable WeakSubscribe(this EventInfo eventInfo, object source, EventHandler<EventArgs> eventHandler)
            => new Forwarder(eventInfo, source, eventHandler);

        private sealed class Forwarder : IDisposable
        {
            private static readonly MethodInfo OnEventMethod = typeof(Forwarder).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);
            private readonly EventInfo _eventInfo;
            private readonly WeakReference<object> _source;
            private readonly WeakReference<object> _owner;
            private readonly MethodInfo _method;
            private readonly Delegate _forward;

            public Forwarder(EventInfo eventInfo, object source, EventHandler<EventArgs> handler)
            {
                _eventInfo = eventInfo;
                _source = new WeakReference<object>(source);
                _owner = handler.Target == null ? null : new WeakReference<object>(handler.Target);
                _method = handler.Method;
                _forward = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, OnEventMethod);
                eventInfo.AddEventHandler(source, _forward);
            }

            private void OnEvent(object sender, EventArgs e)
            {
                object owner = null;
                if (_owner != null && !_owner.TryGetTarget(out owner))
                {
                    Dispose();
                    return;
                }
                _method.Invoke(owner, new[] { sender, e });
            }

            public void Dispose()
            {
                if (_source.TryGetTarget(out var source))
                    _eventInfo.RemoveEventHandler(source, _forward);
            }
        }
    }
}

namespace MvvmCross.Plugin.WebBrowser
{
    public interface IMvxWebBrowserTask
    {
        void ShowWebPage(string url);
    }

    /// <summary>Hands the address to the device's browser.</summary>
    public class MvxWebBrowserTask : IMvxWebBrowserTask
    {
        public void ShowWebPage(string url) => Xamarin.Essentials.Browser.OpenAsync(url);
    }
}
