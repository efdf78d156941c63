/*
 * Holds at most one store connection, owned by the screen that opened it most recently, plus the
 * lists loaded through it. Callers wait on _connected. TryReconnect completes it with the
 * Connected flag once LoadAsync has run. Disconnect completes it with false and swaps in a fresh
 * one. The purchase, licence and product calls wait on it before reading the lists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cirrious.MvvmCross.Plugins.Messenger;
using Elnono.AppFactory.Framework.Core;
using Elnono.MobileAzureManager.Core.Droid.Activities;
using Elnono.MobileAzureManager.Core.Resources;
using Xamarin.InAppBilling;

namespace Elnono.MobileAzureManager.Core.Droid.Provider
{
    /// <summary>
    /// Google Play billing for the screen in front: connects to the store when a purchasing screen resumes,
    /// loads the app's products and the user's purchases, and publishes InAppBillingBoughtItemsChangedMessage
    /// whenever a later load finds owned products other than the ones loaded before.
    /// </summary>
    public class InAppBillingProvider : IInAppBillingProvider
    {
        private readonly IMvxMessenger _messenger;
        private ICanPurchase _canPurchase;
        private InAppBillingServiceConnection _connection;
        /// <summary>
        /// Each connection's callback keeps the instance current when it was made. An OnConnected
        /// arriving after Disconnect therefore finds that instance already completed and leaves the
        /// fresh one alone.
        /// </summary>
        private TaskCompletionSource<bool> _connected = new TaskCompletionSource<bool>();
        /// <summary>
        /// _opened turns true at the first OpenConnectionAsync and stays true. _loaded turns true
        /// after the first finished load, after which a difference in owned ids counts as a change.
        /// </summary>
        private bool _opened, _loaded;

        public InAppBillingProvider(IMvxMessenger messenger)
        {
            _messenger = messenger;
            AvailableProducts = new List<Product>();
            BoughtProducts = new List<Purchase>();
        }

        public IList<Product> AvailableProducts { get; private set; }
        public IList<Purchase> BoughtProducts { get; private set; }

        public async Task OpenConnectionAsync(ICanPurchase iCanPurchase)
        {
            if (_canPurchase == iCanPurchase)
                return;

            // A connection owned by another screen is dropped, which completes its waiters with
            // false.
            Disconnect();
            _canPurchase = iCanPurchase;
            _opened = true;
            await TryReconnect();
        }

        public Task CloseConnectionAsync(ICanPurchase canPurchase)
        {
            // The next screen opens its connection before the previous one stops; that connection stays.
            if (_canPurchase == canPurchase)
            {
                Disconnect();
                _canPurchase = null;
            }
            return Task.FromResult(true);
        }

        public Task<bool> TryReconnect()
        {
            if (_canPurchase == null)
                return Task.FromResult(false);

            if (_connection == null)
            {
                // _connection is set before Connect, so calling TryReconnect again while
                // connecting returns the pending task instead of opening a second connection.
                var connection = _connection = new InAppBillingServiceConnection(_canPurchase.MyActivity);
                var connected = _connected;
                connection.OnConnected += async () =>
                {
                    await LoadAsync(connection);
                    // Completed only after LoadAsync, so callers read filled lists.
                    connected.TrySetResult(connection.Connected);
                };
                connection.Connect();
            }
            return _connected.Task;
        }

        // Until the first screen has opened the store connection (at app start), callers wait for it.
        public Task<bool> WaitForConnectionAsync()
        {
            // Before any screen has opened, callers wait for the first connection. After one has
            // opened and none now owns a connection, they get false at once.
            return _canPurchase == null && _opened ? Task.FromResult(false) : _connected.Task;
        }

        public async Task BuyProductAsync(string productId)
        {
            if (!await WaitForConnectionAsync())
            {
                Dalveno.Logger.LogWarning("InAppBillingProvider: BuyProductAsync - no connection to the store.");
                await Dalveno.MessageDialog.ShowAsync(CoreStrings.UserMessage_InAppBilling_Error_Title, CoreStrings.UserMessage_InAppBilling_Error_Message);
                return;
            }

            // Kept in a local because a screen change during the purchase can replace _connection.
            var connection = _connection;
            var purchase = await connection.BillingHandler.BuyProductAsync(productId);
            if (purchase == null)
            {
                Dalveno.Logger.LogInformation("InAppBillingProvider: purchase of '{0}' was not completed.", productId);
                return;
            }

            await LoadAsync(connection);
        }

        public async Task<bool> IsLicensedAsync(string productId)
        {
            // The wait's result is ignored: without a connection the answer comes from the last
            // loaded purchases, which is none on a new provider.
            await WaitForConnectionAsync();
            return BoughtProducts.Any(p => p.ProductId == productId);
        }

        public async Task<Product> GetProductAsync(string productId)
        {
            await WaitForConnectionAsync();
            return AvailableProducts.FirstOrDefault(p => p.ProductId == productId);
        }

        private async Task LoadAsync(InAppBillingServiceConnection connection)
        {
            if (!connection.Connected)
                return;

            AvailableProducts = await connection.BillingHandler.QueryInventoryAsync(new[] { MamProductKeys.ProVersion, MamProductKeys.ProVersionVoucher });
            var bought = connection.BillingHandler.GetPurchases();
            // Owned ids are compared as sorted sequences. [B, A] before and [A, B] now is no
            // change; [A] before and [A, B] now is a change.
            var changed = !bought.Select(p => p.ProductId).OrderBy(p => p).SequenceEqual(BoughtProducts.Select(p => p.ProductId).OrderBy(p => p));
            BoughtProducts = bought;

            // The first load learns what is owned; later loads report changes (purchases).
            if (changed && _loaded)
                _messenger.Publish(new InAppBillingBoughtItemsChangedMessage(this));
            _loaded = true;
        }

        private void Disconnect()
        {
            if (_connection == null)
                return;

            _connection.Disconnect();
            _connection = null;
            // Waiters on the dropped connection get false instead of waiting forever. If the
            // source already completed, TrySetResult keeps the earlier result.
            _connected.TrySetResult(false);
            _connected = new TaskCompletionSource<bool>();
        }
    }
}
