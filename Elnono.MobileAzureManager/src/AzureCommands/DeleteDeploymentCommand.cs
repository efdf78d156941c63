/*
 * Builds the deployment's management URL and sends a DELETE to it; the invoker judges success by
 * the returned status code.
 */
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core.Http;
using Elnono.MobileAzureManager.Core.AzureApi;
using Elnono.MobileAzureManager.Http;

namespace Elnono.MobileAzureManager.AzureCommands
{
    /// <summary>
    /// Deletes a deployment with all its virtual machines; true when the service accepted the delete.
    /// </summary>
    public static class DeleteDeploymentCommand
    {
        private static string Url => Azure.ServiceUrl + "{0}/services/hostedservices/{1}/deployments/{2}{3}";
        private const string DeleteDiskSuffix = "?comp=media";

        public static async Task<bool> ExecuteAsync(IHttpClient client, string subscriptionId, string cloudServiceName, string deploymentName, bool keepHarddisks)
        {
            // With keepHarddisks false, the last slot gets "?comp=media", e.g.
            // .../deployments/web1?comp=media, which also removes the disks.
            var uri = UriBuilder.Create(Url, subscriptionId, cloudServiceName, deploymentName, keepHarddisks ? string.Empty : DeleteDiskSuffix);
            // Only 202 Accepted counts as success here.
            var handler = new HttpDeleteRequestInvoker((int)System.Net.HttpStatusCode.Accepted);

            await client.DeleteAsync(uri, handler);

            return handler.Success;
        }
    }
}
