// Stand-in for Xamarin.InAppBilling (Google Play in-app billing): the connection to the store service, the app's
// product listing and the user's purchases. This device pays for nothing: no product is owned and every purchase
// ends cancelled by the user. Only a test may mark a product owned (SetOwnedForTest).
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Util;

namespace Xamarin.InAppBilling
{
    public class Product
    {
        public string ProductId { get; set; }
        public string Title { get; set; }
        public string Price { get; set; }
    }

    public class Purchase
    {
        public string ProductId { get; set; }
        public string OrderId { get; set; }
    }

    public class InAppBillingServiceConnection
    {
        static readonly HashSet<string> Owned = new HashSet<string>();
        readonly Activity _activity;
        bool _bound;

        public InAppBillingServiceConnection(Activity activity)
        {
            _activity = activity;
        }

        public bool Connected { get; private set; }
        public InAppBillingHandler BillingHandler { get; private set; }
        public event System.Action OnConnected;

        // TEST ONLY: marks a product as owned by this device's account (or no longer owned). App code never calls it.
        public static void SetOwnedForTest(string productId, bool owned)
        {
            lock (Owned) { if (owned) Owned.Add(productId); else Owned.Remove(productId); }
        }

        // Binding the store service answers later on the UI thread, as Android's service connection does.
        public void Connect()
        {
            _bound = true;
            new Handler(Looper.MainLooper).Post(() =>
            {
                if (!_bound) return;
                Connected = true;
                BillingHandler = new InAppBillingHandler(_activity);
                OnConnected?.Invoke();
            });
        }

        public void Disconnect() => _bound = Connected = false;

        public sealed class InAppBillingHandler
        {
            readonly Activity _activity;

            internal InAppBillingHandler(Activity activity) => _activity = activity;

            // The store's listing is online only; an offline device gets no product details.
            public Task<IList<Product>> QueryInventoryAsync(IList<string> productIds) => Task.FromResult<IList<Product>>(new List<Product>());

            public IList<Purchase> GetPurchases()
            {
                lock (Owned) return Owned.Select(id => new Purchase { ProductId = id, OrderId = "test." + id }).ToList();
            }

            // The store's payment screen: nobody pays here, so it closes as cancelled by the user (null purchase).
            public Task<Purchase> BuyProductAsync(string productId)
            {
                var result = new TaskCompletionSource<Purchase>();
                _activity.RunOnUiThread(() =>
                {
                    Log.Info("InAppBilling", "purchase of " + productId + " cancelled by the user");
                    result.SetResult(null);
                });
                return result.Task;
            }
        }
    }
}
