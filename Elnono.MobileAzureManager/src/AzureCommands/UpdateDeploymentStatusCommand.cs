/*
 * Changes the status of the deployment in one slot of a cloud service by POSTing a small
 * UpdateDeploymentStatus XML body to the Azure service management URI. ExecuteAsync fills the URI
 * template, then gives the client a callback that writes the body into the request stream.
 */
using System.IO;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core.Http;
using Elnono.MobileAzureManager.Core.AzureApi;
using Elnono.MobileAzureManager.Core.Models;

namespace Elnono.MobileAzureManager.AzureCommands
{
    /// <summary>
    /// Sets the deployment in a slot to Running or Suspended, which starts or stops all of its instances.
    /// </summary>
    public static class UpdateDeploymentStatusCommand
    {
        private static string PostStatus => Azure.ServiceUrl + "{0}/services/hostedservices/{1}/deploymentslots/{2}/?comp=status";

        public static async Task ExecuteAsync(IHttpClient client, string subscriptionId, string cloudServiceName, DeploymentSlot slot, DeploymentStatus status)
        {
            // The slot goes into the path as its enum member name, e.g. a member Production gives
            // .../deploymentslots/Production/?comp=status.
            var uri = UriBuilder.Create(PostStatus, subscriptionId, cloudServiceName, slot.ToString());
            var request = new SerializeHttpRequestCallback(async (stream) =>
            {
                var writer = new StreamWriter(stream);
                // status is also written as its enum name, e.g. Suspended gives
                // <Status>Suspended</Status>.
                writer.Write("<UpdateDeploymentStatus xmlns='http://schemas.microsoft.com/windowsazure'><Status>{0}</Status></UpdateDeploymentStatus>", status);
                // Without the flush, buffered text could stay in the writer when the callback
                // returns.
                await writer.FlushAsync();
            });

            await client.PostAsync<object, SerializeHttpRequestCallback>(uri, request);
        }
    }
}
