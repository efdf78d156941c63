/*
 * Lists the cloud services in a subscription. Pages of hosted-service XML are fetched while the
 * handler's Continue flag is true, then all pages are parsed together into CloudService models.
 * The same handler instance goes to every request, so its state decides whether the loop runs
 * again.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using Elnono.AppFactory.Framework.Core.Http;
using Elnono.MobileAzureManager.Core.Models;

namespace Elnono.MobileAzureManager
{
    public static class GetCloudServicesCommand
    {
        private static string Url => Core.AzureApi.Azure.ServiceUrl + "{0}/services/hostedservices";

        public static async Task<IList<CloudService>> ExecuteAsync(IHttpClient client, string subscriptionId)
        {
            Dalveno.Logger.LogVerbose("GetCloudServicesCommand.ExecuteAsync => Get cloud services for subscription '{0}'.", subscriptionId.ToPrivateData());
            var documents = new List<XmlDocument>();
            var uri = UriBuilder.Create(Url, subscriptionId);
            var handler = new AzureContinuationRequestHandler();

            // A do-while always sends at least one request before Continue is checked.
            do
            {
                var document = await client.GetAsync<XmlDocument>(uri, handler);
                documents.Add(document);
            } while (handler.Continue);

            // cloudServices stays null unless the parse delegate completes its assignment, so
            // callers can receive null.
            IList<CloudService> cloudServices = null;
            await Invoker.InvokeSafeAction(() => cloudServices = Parse(subscriptionId, documents));

            return cloudServices;
        }

        /// <summary>
        /// Each page gets its own selector with the "a" and "i" prefixes bound, so the XPath
        /// queries match namespaced elements. Every HostedService element on every page becomes one
        /// CloudService, and a page without any adds nothing.
        /// </summary>
        private static IList<CloudService> Parse(string subscriptionId, IEnumerable<XmlDocument> documents)
        {
            var result = new List<CloudService>();

            foreach (var document in documents)
            {
                var selector = new XmlSelector(document);
                selector.AddNamespace("a", "http://schemas.microsoft.com/windowsazure");
                selector.AddNamespace("i", "http://www.w3.org/2001/XMLSchema-instance");

                var nodes = selector.GetNodes(document, "//a:HostedService");

                foreach (var node in nodes)
                {
                    var cloudService = new CloudService(subscriptionId);
                    cloudService.Name = selector.GetNodeInnerText(node, "a:ServiceName");
                    cloudService.Status = selector.GetNodeInnerTextAsEnum<CloudServiceStatus>(node, "a:HostedServiceProperties/a:Status");
                    cloudService.Location = selector.GetNodeInnerText(node, "a:HostedServiceProperties/a:Location");
                    
                    // When Location is empty or whitespace, it falls back to the first Value
                    // sibling after the ExtendedProperty Name whose text is "ResourceLocation".
                    // For example, Name=ResourceLocation followed by Value=X sets Location to X.
                    if (string.IsNullOrWhiteSpace(cloudService.Location))
                    {
                        cloudService.Location = selector.GetNodeInnerText(node, "a:HostedServiceProperties/a:ExtendedProperties/a:ExtendedProperty/a:Name[text() = 'ResourceLocation']/following-sibling::a:Value[1]");
                    }

                    // DnsName is taken directly from the service name.
                    cloudService.DnsName = cloudService.Name;
                    cloudService.SubscriptionId = subscriptionId;
                    result.Add(cloudService);
                }
            }

            return result;
        }
    }
}
