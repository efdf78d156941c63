/*
 * Reads one subscription's details from the management API and maps the XML into a Subscription
 * with name, status, admin and usage figures for cores, hosted services and storage accounts.
 * GetEmptySubscription builds a placeholder from the locally stored name without any request. The
 * storage provider is resolved from the Mvx container during static initialization.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;
using Cirrious.CrossCore;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using Elnono.AppFactory.Framework.Core.Http;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.Providers;

namespace Elnono.MobileAzureManager
{
    public static class GetSubscriptionCommand
    {
        /// <summary>
        /// ILocalStorageProvider must be registered with Mvx before this class is first used,
        /// because resolution happens in the static field initializer.
        /// </summary>
        private static readonly ILocalStorageProvider LocalStorageProvider = Mvx.Resolve<ILocalStorageProvider>();
        /// <summary>
        /// The subscription URL is the service root followed only by the subscription id.
        /// </summary>
        private static string Url => Core.AzureApi.Azure.ServiceUrl + "{0}";

        public static async Task<Subscription> ExecuteAsync(IHttpClient client, string subscriptionId)
        {
            Dalveno.Logger.LogVerbose("GetSubscriptionsCommand.ExecuteAsync");

            var uri = UriBuilder.Create(Url, subscriptionId);
            var response = await client.GetAsync<XmlDocument>(uri);

            Subscription subscription = null;

            await Invoker.InvokeSafeAction(() => subscription = Parse(response));

            // Id is set after parsing because Parse does not read it from the XML. This line
            // requires that the parse delegate assigned subscription.
            subscription.Id = subscriptionId;

            return subscription;
        }

        /// <summary>
        /// Makes no network call. Status is Unknown and CloudServices is an empty list, so code
        /// that iterates it sees no items rather than null.
        /// </summary>
        public static Subscription GetEmptySubscription(string subscriptionId)
        {
            return new Subscription
            {
                Id = subscriptionId,
                Name = GetSubscriptionCommand.LocalStorageProvider.GetSubscriptionName(subscriptionId),
                Status = SubscriptionStatus.Unknown,
                CloudServices = new List<CloudService>()
            };
        }

        /// <summary>
        /// Every query is an absolute path under /a:Subscription. Each ResourceUsage pairs the
        /// matching Max and Current integers. For example, MaxCoreCount 20 and CurrentCoreCount 4
        /// give CoreUsage Max 20 and Current 4.
        /// </summary>
        private static Subscription Parse(XmlDocument response)
        {
            Dalveno.Logger.LogVerbose("AzureRestApiDataProvider: ParseSubscription => Mapping Xml to Subscription...");

            var selector = new XmlSelector(response);
            selector.AddNamespace("a", "http://schemas.microsoft.com/windowsazure");
            selector.AddNamespace("i", "http://www.w3.org/2001/XMLSchema-instance");

            var subscription = new Subscription
            {
                Name = selector.GetNodeInnerText(response, "/a:Subscription/a:SubscriptionName"),
                Status = selector.GetNodeInnerTextAsEnum<SubscriptionStatus>(response, "/a:Subscription/a:SubscriptionStatus"),
                Admin = selector.GetNodeInnerText(response, "/a:Subscription/a:AccountAdminLiveEmailId"),
                CoreUsage = new ResourceUsage
                {
                    Max = selector.GetNodeInnerTextAsInt(response, "/a:Subscription/a:MaxCoreCount"),
                    Current = selector.GetNodeInnerTextAsInt(response, "/a:Subscription/a:CurrentCoreCount")
                },
                HostedServiceUsage = new ResourceUsage
                {
                    Max = selector.GetNodeInnerTextAsInt(response, "/a:Subscription/a:MaxHostedServices"),
                    Current = selector.GetNodeInnerTextAsInt(response, "/a:Subscription/a:CurrentHostedServices")
                },
                StorageAccountUsage = new ResourceUsage
                {
                    Max = selector.GetNodeInnerTextAsInt(response, "/a:Subscription/a:MaxStorageAccounts"),
                    Current = selector.GetNodeInnerTextAsInt(response, "/a:Subscription/a:CurrentStorageAccounts")
                }
            };

            return subscription;
        }
    }
}
