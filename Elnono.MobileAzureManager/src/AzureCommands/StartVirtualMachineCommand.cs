/*
 * Posts a StartRolesOperation to the deployment's roles/Operations endpoint. A callback writes the
 * XML body to the stream it is given, with one Name element per role instance name.
 */
using System.IO;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core.Http;
using Elnono.MobileAzureManager.Core.AzureApi;

namespace Elnono.MobileAzureManager.AzureCommands
{
    /// <summary>
    /// Starts the named role instances of one deployment.
    /// </summary>
    public static class StartVirtualMachineCommand
    {
        private static string PostStartRoles => Azure.ServiceUrl + "{0}/services/hostedservices/{1}/deployments/{2}/roles/Operations";

        public static async Task ExecuteAsync(IHttpClient client, string subscriptionId, string cloudServiceName, string deploymentName, params string[] roleInstanceNames)
        {
            var uri = UriBuilder.Create(PostStartRoles, subscriptionId, cloudServiceName, deploymentName);
            // The body is not built here; the callback writes it when it is handed the request
            // stream.
            var request = new SerializeHttpRequestCallback(async (stream) => { await SerializeRequestAsync(stream, roleInstanceNames); });

            await client.PostAsync<object, SerializeHttpRequestCallback>(uri, request);
        }

        private static async Task SerializeRequestAsync(Stream stream, params string[] roleInstanceNames)
        {
            var writer = new StreamWriter(stream);
            writer.Write("<StartRolesOperation xmlns='http://schemas.microsoft.com/windowsazure' xmlns:i='http://www.w3.org/2001/XMLSchema-instance'>");
            writer.Write("<OperationType>StartRolesOperation</OperationType>");
            writer.Write("<Roles>");
            foreach (var roleInstanceName in roleInstanceNames)
            {
                // Formats the name into its element, e.g. "vm1" becomes <Name>vm1</Name>; an empty
                // array leaves an empty Roles list.
                writer.Write("<Name>{0}</Name>", roleInstanceName);
            }
            writer.Write("</Roles>");
            writer.Write("</StartRolesOperation>");
            // The writer buffers, so without this flush the body could stay unwritten. The writer
            // is not disposed, which leaves the stream open for the caller.
            await writer.FlushAsync();
        }
    }
}
