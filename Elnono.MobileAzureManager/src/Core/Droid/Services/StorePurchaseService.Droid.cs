/*
 * Connects the app's purchase contract to an in-app billing provider and turns bought-items change
 * messages into license change messages. The constructor subscribes to the messenger. On each
 * change, the pro product is checked first, and only if it is not licensed is the voucher product
 * checked, so at most one LicenseChangedMessage is published. Purchase requests check the license
 * first so an owned product is not bought again. Product lookups map the provider's title and
 * price into ProductInformation.
 */
using System;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Services;
using Elnono.MobileAzureManager.Core.Messages;
using Elnono.MobileAzureManager.Core.Droid.Common;
using Elnono.MobileAzureManager.Core.Droid.Provider;
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Elnono.MobileAzureManager.Core.Droid.Services
{
    public class DroidStorePurchaseService : IPurchaseService
    {
        private readonly IInAppBillingProvider _inAppBillingProvider;
        private readonly IMvxMessenger _mvxMessenger;
        /// <summary>
        /// The token is held in a field because MvvmCross messenger subscriptions are weak by
        /// default and end once the token is collected.
        /// </summary>
        private MvxSubscriptionToken _token;


		//------ Constructor -------

		protected DroidStorePurchaseService(IInAppBillingProvider inAppBillingProvider, IMvxMessenger mvxMessenger)
		{
            _inAppBillingProvider = inAppBillingProvider;
            _mvxMessenger = mvxMessenger;

            _token = mvxMessenger.Subscribe<InAppBillingBoughtItemsChangedMessage>(OnBoughtItemsChanged);
        }


        //-------- Events -----------

        private async void OnBoughtItemsChanged(InAppBillingBoughtItemsChangedMessage msg)
        {
            // Pro takes priority: when both keys are licensed, only the ProVersion message is
            // sent, because of the early return.
            var licensed = await IsLicensedAsync(MamProductKeys.ProVersion);
            if (licensed)
            {
                _mvxMessenger.Publish(new LicenseChangedMessage(this, LicenseChangedMessageType.ProVersion));
                return;
            }

            // When neither key is licensed, nothing is published.
            licensed = await IsLicensedAsync(MamProductKeys.ProVersionVoucher);
            if (licensed)
                _mvxMessenger.Publish(new LicenseChangedMessage(this, LicenseChangedMessageType.ProVersionVoucher));
        }

        public async Task RequestProductPurchaseAsync(string productId)
        {
            // do not repurchase an product
            bool isLicensed = await IsLicensedAsync(productId);
            if (isLicensed)
            {
                Dalveno.Logger.LogVerbose("DroidStorePurchaseService: Product {0} already purchased -> cancel request", productId);
                return;
            }

            // This is reached only for unlicensed products, and the provider carries out the buy.
            await _inAppBillingProvider.BuyProductAsync(productId);
        }


        /// <summary>
        /// Determines whether product with the specified productId is licensed.
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        /// <returns></returns>
        public async Task<bool> IsLicensedAsync(string productId)
        {
            return await _inAppBillingProvider.IsLicensedAsync(productId);
        }

        public async Task<ProductInformation> GetProductInformation(string productId)
        {
            var product = await _inAppBillingProvider.GetProductAsync(productId);

            // A missing product gives null rather than an exception, so callers must check the
            // result.
            if (product == null)
            {
                Dalveno.Logger.LogWarning("DroidStorePurchaseService: GetProductInformation - product was null!");
                return null;
            }

            // Id echoes the requested productId, while Name and FormattedPrice come from the
            // provider's Title and Price.
            return new ProductInformation()
            {
                Id = productId,
                Name = product.Title,
                FormattedPrice = product.Price
            };
        }
    }
}
