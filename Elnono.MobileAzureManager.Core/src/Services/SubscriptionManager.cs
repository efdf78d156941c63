/*
 * Keeps an in-memory cache of Azure subscriptions that is filled from local storage on first use
 * and kept in step with ActiveSubscriptionFoundMessage broadcasts. Loading, the active-list query
 * and the message handler take the cache's semaphore; certificates are cached separately, keyed by
 * each subscription's storage key. Both public lookups first fill the cache from storage if it is
 * empty, then filter or search it. Dropping a subscription also announces the deletion of each of
 * its web spaces.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core.Security;
using Elnono.MobileAzureManager.Core.Providers;
using Elnono.MobileAzureManager.Core.Messages;
using Elnono.MobileAzureManager.Core.Models;
using Cirrious.MvvmCross.Plugins.Messenger;
using Elnono.MobileAzureManager.Core.Utils;

namespace Elnono.MobileAzureManager.Core.Services
{
    public class SubscriptionManager : ISubscriptionManager
    {
        private readonly ILocalStorageProvider _localStorageProvider;
        private readonly ICertificateManager _certificateManager;
        private readonly IMvxMessenger _messenger;
        private readonly Dictionary<string, ICertificate> _certificates;
        private readonly CacheList<AzureSubscription> _subscriptions;
        /// <summary>
        /// Kept in a field for the object's lifetime, because an MvvmCross subscription lasts only
        /// while its token is referenced.
        /// </summary>
        private MvxSubscriptionToken _activeSubscriptionsToken;

        public SubscriptionManager(ILocalStorageProvider localStorageProvider, ICertificateManager certificateManager, IMvxMessenger messenger)
        {
            _localStorageProvider = localStorageProvider;
            _certificateManager = certificateManager;
            _messenger = messenger;
            _certificates = new Dictionary<string, ICertificate>();
            _subscriptions = new CacheList<AzureSubscription>();

            // From here on, broadcast results can add, update or remove cached subscriptions at
            // any time.
            _activeSubscriptionsToken = _messenger.Subscribe<ActiveSubscriptionFoundMessage>(OnActiveSubscriptionsFound);
        }

        /// <summary>
        /// Returns a new list of the active cached subscriptions; callers can change that list
        /// without touching the cache.
        /// </summary>
        public async Task<IList<AzureSubscription>> GetActiveSubscriptionsAsync()
        {
            await this.LoadSubscriptionsAsync();

            IList<AzureSubscription> subscriptions;
            // The filtered copy is taken under the semaphore, so a concurrent message handler
            // cannot change the cache during enumeration.
            using (await SemaphoreSlimReleaser.CreateAsync(_subscriptions.Semaphore))
            {
                subscriptions = _subscriptions.Where(s => s.IsActive).ToList();
            }
            // Certificates are looked up again after the lock is released, so a subscription picks
            // up any certificate now cached for its current storage key.
            foreach (var subscription in subscriptions)
            {
                subscription.Certificate = await this.GetCertificateAsync(subscription.Id);
            }
            return subscriptions;
        }

        public async Task<AzureSubscription> GetSubscriptionAsync(string subscriptionId)
        {
            // The in-memory cache is checked first, filled from storage as for the active list if it
            // is empty. Storage is the fallback, and null is returned when neither knows the id.
            await this.LoadSubscriptionsAsync();
            var subscription = _subscriptions.FirstOrDefault(s => s.Id == subscriptionId);
            if (subscription != null)
                return subscription;

            var subscriptionIds = _localStorageProvider.GetSubscriptionIds();
            // A subscription built here is also added to the cache, so the next lookup of the same
            // id is answered from memory.
            return subscriptionIds.Contains(subscriptionId) ?  await this.CreateAzureSubscription(subscriptionId) : null;
        }

        /// <summary>
        /// Storage is read only while the cache is empty. If storage holds no ids, every call reads
        /// it again, and a broadcast that empties the cache makes the next call reload from
        /// storage.
        /// </summary>
        private async Task LoadSubscriptionsAsync()
        {
            using (await SemaphoreSlimReleaser.CreateAsync(_subscriptions.Semaphore))
            {
                if (_subscriptions.Count == 0)
                {
                    var subscriptionIds = _localStorageProvider.GetSubscriptionIds();
                    foreach (var subscriptionId in subscriptionIds)
                    {
                        await this.CreateAzureSubscription(subscriptionId);
                    }
                }
            }
        }

        private async Task<AzureSubscription> CreateAzureSubscription(string subscriptionId)
        {
            // The second argument is an empty string. IsActive and Certificate are set below from
            // storage.
            var subscription = new AzureSubscription(subscriptionId, "");

            ICertificate certificate = await this.GetCertificateAsync(subscriptionId);
            subscription.Certificate = certificate;

            // Active means not locked: a locked id is cached but left out of
            // GetActiveSubscriptionsAsync.
            subscription.IsActive = !_localStorageProvider.IsSubscriptionLocked(subscriptionId);

            _subscriptions.Add(subscription);
            return subscription;
        }

        private async Task<ICertificate> GetCertificateAsync(string subscriptionId)
        {
            // Certificates are cached by storage key, not subscription id. Subscriptions sharing a
            // key get the same instance, and the store is read once per key; lookups of a new key
            // that overlap each read it, and the last one read is kept.
            var key = this._localStorageProvider.LoadCertificateKeyForSubscription(subscriptionId);
            if (this._certificates.ContainsKey(key))
            {
                return this._certificates[key];
            }
            else
            {
                var certificate = await this._certificateManager.LoadCertFromStoreAsync(key);
                this._certificates[key] = certificate;
                return certificate;
            }
        }

        /// <summary>
        /// Handles broadcast results under the same semaphore as the loaders. It updates known
        /// subscriptions in place and adds unknown ones with their certificate.
        /// </summary>
        private async void OnActiveSubscriptionsFound(ActiveSubscriptionFoundMessage message)
        {
            using (await SemaphoreSlimReleaser.CreateAsync(_subscriptions.Semaphore))
            {
                foreach (var subscription in message.Subscriptions)
                {
                    var subscriptionLast = _subscriptions.FirstOrDefault(s => s.Id == subscription.Id);
                    if (subscriptionLast != null)
                    {
                        subscriptionLast.Update(subscription);
                    }
                    else
                    {
                        var sub = AzureSubscription.FromSubscription(subscription);
                        sub.Certificate = await this.GetCertificateAsync(subscription.Id);
                        _subscriptions.Add(sub);
                    }
                }

                // Any cached subscription that is absent from the message is removed. An empty message
                // removes all of them. Still under the semaphore: two loads may report at once.
                var subscriptionsToRemove = GetItemsFromList1ThatAreNotInList2(_subscriptions, message.Subscriptions);
                subscriptionsToRemove.ForEach(this.RemoveAzureSubscription);
                foreach (var subscription in message.Subscriptions)
                {
                    var put = _subscriptions.FirstOrDefault(s => s.Id == subscription.Id);
                    if (put == null)
                    {
                        put = AzureSubscription.FromSubscription(subscription);
                        _subscriptions.Add(put);
                    }
                    else
                    {
                        put.Update(subscription);
                    }
                }
            }
        }

        /// <summary>
        /// For example, cache {A, B} and message {B, C} give [A]. Matching is by Id only, and each
        /// cached item is checked against the whole second list.
        /// </summary>
        private static List<AzureSubscription> GetItemsFromList1ThatAreNotInList2(IList<AzureSubscription> list1, IList<Subscription> list2)
        {
            return list1.Where(l1 => list2.All(l2 => l1.Id != l2.Id)).ToList();
        }

        /// <summary>
        /// Each web space is published as a deleted item, so listeners can drop it. A null
        /// WebSpaces publishes nothing.
        /// </summary>
        private void RemoveAzureSubscription(AzureSubscription s)
        {
            _subscriptions.Remove(s);
            if (s.WebSpaces != null)
                s.WebSpaces.ForEach(webSpace => _messenger.Publish(new ItemAddedOrDeletedMessage<AzureWebSpace>(this){DeletedItem = webSpace}));
        }
    }
}
