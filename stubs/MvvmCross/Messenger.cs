// Stand-in for the MvvmCross 3 Messenger plugin (Cirrious.MvvmCross.Plugins.Messenger).
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;

namespace Cirrious.MvvmCross.Plugins.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender ?? throw new ArgumentNullException(nameof(sender));
        }

        public object Sender { get; }
    }

    // The token holds the delivery action; the hub only holds it weakly, so a dropped token ends the subscription.
    public sealed class MvxSubscriptionToken : IDisposable
    {
        private Action _dispose;

        internal MvxSubscriptionToken(object delivery, Action dispose)
        {
            Delivery = delivery;
            _dispose = dispose;
        }

        internal object Delivery { get; }

        public void Dispose()
        {
            _dispose?.Invoke();
            _dispose = null;
        }
    }

    public interface IMvxMessenger
    {
        /// <summary>
        /// MvvmCross's Subscribe also takes a reference kind (weak by default) and a tag. This stub
        /// has neither, so every subscription is weak and untagged.
        /// </summary>
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly Dictionary<Type, List<WeakReference<object>>> _subscriptions = new Dictionary<Type, List<WeakReference<object>>>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
        {
            var reference = new WeakReference<object>(deliveryAction);
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var list)) _subscriptions[typeof(TMessage)] = list = new List<WeakReference<object>>();
                list.Add(reference);
            }
            return new MvxSubscriptionToken(deliveryAction, () => { lock (_subscriptions) _subscriptions[typeof(TMessage)].Remove(reference); });
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            List<Action<TMessage>> actions;
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var list)) return;
                list.RemoveAll(r => !r.TryGetTarget(out _));
                actions = list.Select(r => r.TryGetTarget(out var a) ? (Action<TMessage>)a : null).Where(a => a != null).ToList();
            }
            foreach (var action in actions) action(message);
        }
    }

    public class PluginLoader : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        // The plugin manager loads it once per setup (each app start gets its own hub).
        public void EnsureLoaded()
        {
            Mvx.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
        }
    }
}
