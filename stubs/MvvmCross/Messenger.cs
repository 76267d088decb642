// Stand-in for the MvvmCross Messenger plugin: IMvxMessenger / MvxMessengerHub with publishing-thread, main-thread and
// thread-pool delivery; subscriptions stay until unsubscribed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MvvmCross.Plugin.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            // The sender is stored even when it is null, unlike MvvmCross, whose MvxMessage
            // constructor throws ArgumentNullException for a null sender.
            Sender = sender;
        }

        public object Sender { get; }
    }

    public sealed class MvxSubscriptionToken : IDisposable
    {
        private readonly Action _dispose;

        internal MvxSubscriptionToken(Action dispose)
        {
            _dispose = dispose;
        }

        public Guid Id { get; } = Guid.NewGuid();

        public void Dispose() => _dispose();
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;
        MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;
        MvxSubscriptionToken SubscribeOnThreadPoolThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;
        void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage;
        bool HasSubscriptionsFor<TMessage>() where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    public class MvxMessengerHub : IMvxMessenger
    {
        /// <summary>
        /// Each delivery action is held by a strong reference, unlike MvvmCross, where Subscribe
        /// keeps a weak reference by default and a subscriber whose token has been
        /// garbage-collected stops receiving messages.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<Guid, Action<MvxMessage>>> _subscriptions = new Dictionary<Type, Dictionary<Guid, Action<MvxMessage>>>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
            => Add<TMessage>(m => deliveryAction((TMessage)m));

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
            => Add<TMessage>(m => Xamarin.Forms.Device.BeginInvokeOnMainThread(() => deliveryAction((TMessage)m)));

        public MvxSubscriptionToken SubscribeOnThreadPoolThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
            => Add<TMessage>(m => Task.Run(() => deliveryAction((TMessage)m)));

        private MvxSubscriptionToken Add<TMessage>(Action<MvxMessage> delivery)
        {
            MvxSubscriptionToken token = null;
            token = new MvxSubscriptionToken(() => Remove(typeof(TMessage), token));
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var list))
                    _subscriptions[typeof(TMessage)] = list = new Dictionary<Guid, Action<MvxMessage>>();
                list[token.Id] = delivery;
            }
            return token;
        }

        private void Remove(Type messageType, MvxSubscriptionToken token)
        {
            lock (_subscriptions)
            {
                if (token != null && _subscriptions.TryGetValue(messageType, out var list))
                    list.Remove(token.Id);
            }
        }

        public void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage => Remove(typeof(TMessage), subscriptionToken);

        public bool HasSubscriptionsFor<TMessage>() where TMessage : MvxMessage
        {
            lock (_subscriptions)
            {
                return _subscriptions.TryGetValue(typeof(TMessage), out var list) && list.Count > 0;
            }
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            List<Action<MvxMessage>> deliveries;
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(message.GetType(), out var list))
                    return;
                deliveries = list.Values.ToList();
            }
            foreach (var delivery in deliveries)
                delivery(message);
        }
    }
}
