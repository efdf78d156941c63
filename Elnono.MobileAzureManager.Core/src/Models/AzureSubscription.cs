/*
 * App-side model of an Azure subscription built from a service Subscription. FromSubscription
 * creates the object and then calls Update, which copies the name and derives IsActive. A later
 * refresh can call Update on the same instance, keeping its Id, Certificate and WebSpaces.
 */
using Elnono.AppFactory.Framework.Core.Security;
using Elnono.MobileAzureManager.Core.Services;

namespace Elnono.MobileAzureManager.Core.Models
{
    public class AzureSubscription
    {
        public AzureSubscription(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        public ICertificate Certificate { get; set; }

        public bool IsActive { get; set; }

        public CacheList<AzureWebSpace> WebSpaces { get; set; }

        public static AzureSubscription FromSubscription(Subscription subscription)
        {
            var azureSubscription = new AzureSubscription(subscription.Id, subscription.Name);
            azureSubscription.Update(subscription);
            return azureSubscription;
        }

        public void Update(Subscription subscription)
        {
            Name = subscription.Name;
            // Example: a subscription with status Active but LockedFromUsage true gives IsActive
            // false.
            IsActive = subscription.Status == SubscriptionStatus.Active && !subscription.LockedFromUsage;
        }
    }
}
