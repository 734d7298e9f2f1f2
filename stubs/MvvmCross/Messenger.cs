// Replacement of MvvmCross (messenger plugin): publish/subscribe hub with weak and strong subscriptions; written from the callers in this repo.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace MvvmCross.Plugin.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender ?? throw new ArgumentNullException(nameof(sender));
        }

        public object Sender { get; }
    }

    public enum MvxReference
    {
        Weak,
        Strong
    }

    /// <summary>
    /// Identifies a subscription. It also keeps the handler alive: a weak subscription lasts as
    /// long as its token (or anything else) holds the handler delegate.
    /// </summary>
    public sealed class MvxSubscriptionToken
    {
        /// <summary>
        /// Unlike MvvmCross, whose token is IDisposable and removes its subscription when disposed,
        /// this stub's token has no Dispose. Only a call to Unsubscribe with the same message type
        /// removes a subscription. A weak subscription also goes once nothing holds its handler.
        /// </summary>
        private readonly object _handler;

        internal MvxSubscriptionToken(Guid id, object handler)
        {
            Id = id;
            _handler = handler;
        }

        public Guid Id { get; }
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak) where TMessage : MvxMessage;
        void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    /// <summary>Delivers each message synchronously, on the publishing thread, to the subscribers of its type.</summary>
    public class MvxMessengerHub : IMvxMessenger
    {
        private sealed class Subscription
        {
            public Guid Id;
            public Delegate Strong;
            public WeakReference<Delegate> Weak;

            public Delegate Handler => Strong ?? (Weak.TryGetTarget(out var handler) ? handler : null);
        }

        private readonly Dictionary<Type, List<Subscription>> _subscriptions = new Dictionary<Type, List<Subscription>>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak) where TMessage : MvxMessage
        {
            var subscription = new Subscription { Id = Guid.NewGuid() };
            if (reference == MvxReference.Strong)
                subscription.Strong = deliveryAction;
            else
                subscription.Weak = new WeakReference<Delegate>(deliveryAction);
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var list))
                    _subscriptions[typeof(TMessage)] = list = new List<Subscription>();
                list.Add(subscription);
            }
            return new MvxSubscriptionToken(subscription.Id, deliveryAction);
        }

        public void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage
        {
            if (subscriptionToken == null)
                return;
            lock (_subscriptions)
            {
                if (_subscriptions.TryGetValue(typeof(TMessage), out var list))
                    list.RemoveAll(s => s.Id == subscriptionToken.Id);
            }
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            List<Delegate> handlers;
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(message.GetType(), out var list))
                    return;
                list.RemoveAll(s => s.Handler == null);
                handlers = list.Select(s => s.Handler).Where(h => h != null).ToList();
            }
            foreach (var handler in handlers)
            {
                try
                {
                    handler.DynamicInvoke(message);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
            }
        }
    }
}
