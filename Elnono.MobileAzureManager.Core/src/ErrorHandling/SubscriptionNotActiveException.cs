/*
 * Exception for a subscription that is not active, carrying the localized
 * Error_SubscriptionNotActive text as its message; its GetFailure override returns null.
 */
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.Resources;

namespace Elnono.MobileAzureManager.Core.ErrorHandling
{
    public class SubscriptionNotActiveException : AppException
    {
        public SubscriptionNotActiveException(AzureSubscription subscription)
            : base(CoreStrings.Error_SubscriptionNotActive)
        {
        }

        public override string GetFailure()
        {
            return null;
        }
    }
}
