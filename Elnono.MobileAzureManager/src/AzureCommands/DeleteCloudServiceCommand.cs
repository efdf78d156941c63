using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core.Http;
using Elnono.MobileAzureManager.Core.AzureApi;
using Elnono.MobileAzureManager.Http;

namespace Elnono.MobileAzureManager.AzureCommands
{
    /// <summary>
    /// Deletes a cloud service together with its deployments and their disks ("?comp=media"); true when the
    /// service accepted the delete.
    /// </summary>
    public static class DeleteCloudServiceCommand
    {
        private static string Url => Azure.ServiceUrl + "{0}/services/hostedservices/{1}?comp=media";

        public static async Task<bool> ExecuteAsync(IHttpClient client, string subscriptionId, string cloudServiceName)
        {
            var uri = UriBuilder.Create(Url, subscriptionId, cloudServiceName);
            var handler = new HttpDeleteRequestInvoker((int)System.Net.HttpStatusCode.OK, (int)System.Net.HttpStatusCode.Accepted);

            await client.DeleteAsync(uri, handler);

            return handler.Success;
        }
    }
}
