/*
 * Tests the subscription manager against fakes: local storage lists the ids s1 and s2 and hands
 * out the current certificate key, and the certificate store returns a new fake certificate for
 * each load. The second test changes the key after a first listing, then makes two listings load
 * certificates at the same moment through a barrier.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cirrious.MvvmCross.Plugins.Messenger;
using Elnono.AppFactory.Framework.Core.Security;
using Elnono.MobileAzureManager.Core.Providers;
using Elnono.MobileAzureManager.Core.Services;
using Xunit;

namespace MobileAzureManager.Tests.Core
{
    // The web apps' subscriptions: the stored ids with their certificates, cached by the subscription manager.
    public class SubscriptionManagerTests
    {
        private string _certificateKey = "key1";
        private Barrier _storeReads;
        private readonly SubscriptionManager _manager;

        public SubscriptionManagerTests()
        {
            var storage = Fake.Create<ILocalStorageProvider>(out var storageFake);
            storageFake.On("GetSubscriptionIds", a => new[] { "s1", "s2" })
                .On("LoadCertificateKeyForSubscription", a => _certificateKey);
            var certificates = Fake.Create<ICertificateManager>(out var certificatesFake);
            certificatesFake.On("LoadCertFromStoreAsync", a =>
            {
                // Null in the first test, so loads never wait; with a two-party barrier each load
                // blocks until a second load arrives or 5000 ms pass, and a timeout only returns
                // false rather than throwing.
                _storeReads?.SignalAndWait(5000);
                return Fake.Create<ICertificate>(out _);
            });
            _manager = new SubscriptionManager(storage, certificates, Fake.Create<IMvxMessenger>(out _));
        }

        [Fact]
        public async Task OneSubscriptionFetchedFirst_TheActiveListStillHoldsEveryStoredOne()
        {
            Assert.Equal("s2", (await _manager.GetSubscriptionAsync("s2")).Id);

            var active = await _manager.GetActiveSubscriptionsAsync();

            Assert.Equal(new[] { "s1", "s2" }, active.Select(s => s.Id).OrderBy(id => id));
        }

        [Fact]
        public async Task TwoListsAtOnce_AfterTheCertificateKeyChanged_BothGetTheCertificate()
        {
            await _manager.GetActiveSubscriptionsAsync();
            _certificateKey = "key2";
            _storeReads = new Barrier(2);

            // Task.Run puts both listings on the thread pool so their certificate loads overlap at
            // the barrier.
            var lists = await Task.WhenAll(Task.Run(_manager.GetActiveSubscriptionsAsync), Task.Run(_manager.GetActiveSubscriptionsAsync));

            Assert.All(lists.SelectMany(l => l), s => Assert.NotNull(s.Certificate));
        }
    }
}
