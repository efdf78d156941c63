/*
 * Exposes Xamarin.InAppBilling products and purchases through an async contract: a connection is
 * opened and closed against an ICanPurchase screen, and products can be fetched, bought or checked
 * for a license by product ID.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Elnono.MobileAzureManager.Core.Droid.Activities;
using Xamarin.InAppBilling;

namespace Elnono.MobileAzureManager.Core.Droid.Provider
{
    public interface IInAppBillingProvider
    {
        IList<Product> AvailableProducts { get; }
        IList<Purchase> BoughtProducts { get; }

        Task CloseConnectionAsync(ICanPurchase canPurchase);
        Task OpenConnectionAsync(ICanPurchase iCanPurchase);

        Task<bool> TryReconnect();
        Task BuyProductAsync(string productId);
        Task<bool> IsLicensedAsync(string productId);
        Task<Product> GetProductAsync(string productId);
        Task<bool> WaitForConnectionAsync();
    }
}
