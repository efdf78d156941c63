/*
 * Builds the Azure service-management URL for one role in a deployment and sends a DELETE request
 * to it. The disk flag decides whether the media suffix is added. The returned value is read from
 * the request handler once the call finishes.
 */
using System;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Http;
using Elnono.MobileAzureManager.Http;

namespace Elnono.MobileAzureManager.AzureCommands
{
    public static class DeleteVirtualMachineCommand
    {
        private static string Url => Core.AzureApi.Azure.ServiceUrl + "{0}/services/hostedservices/{1}/deployments/{2}/roles/{3}{4}";
        private const string DeleteDiskSuffix = "?comp=media";

        public static async Task<bool> ExecuteAsync(IHttpClient client, string subscriptionId, string cloudServiceName, string deploymentName, string roleName, bool keepHarddisks)
        {
            // When keepHarddisks is false, "?comp=media" fills the last placeholder; otherwise the
            // URL ends at the role name.
            var uri = UriBuilder.Create(Url, subscriptionId, cloudServiceName, deploymentName, roleName, keepHarddisks ? string.Empty : DeleteDiskSuffix);
            var handler = new HttpDeleteRequestInvoker((int)System.Net.HttpStatusCode.Accepted);

            await client.DeleteAsync(uri, handler);

            // Success is read after the await, so it reflects the finished request checked against
            // the Accepted (202) status passed to the handler.
            return handler.Success;
        }
    }
}
