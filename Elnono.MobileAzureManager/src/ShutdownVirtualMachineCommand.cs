/*
 * Asks Azure to shut down named role instances in one deployment by POSTing a
 * ShutdownRolesOperation XML body to that deployment's roles/Operations endpoint. ExecuteAsync
 * builds the URI and wraps SerializeRequestAsync in a callback, so the body is written into
 * whatever stream the HTTP client passes to that callback.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Http;

namespace Elnono.MobileAzureManager
{
    public static class ShutdownVirtualMachineCommand
    {
        private static string PostShutdownRoles => Core.AzureApi.Azure.ServiceUrl + "{0}/services/hostedservices/{1}/deployments/{2}/roles/Operations";

        public static async Task ExecuteAsync(IHttpClient client, string subscriptionId, string cloudServiceName,string deploymentName,  params string[] roleInstanceNames)
        {
            var uri = UriBuilder.Create(PostShutdownRoles, subscriptionId, cloudServiceName, deploymentName);

            var request = new SerializeHttpRequestCallback(async (stream) => { await SerializeRequestAsync(stream, roleInstanceNames); });

            await client.PostAsync<object, SerializeHttpRequestCallback>(uri, request);
        }

        private static async Task SerializeRequestAsync(Stream stream, params string[] roleInstanceNames)
        {
            var writer = new StreamWriter(stream);
            writer.Write("<ShutdownRolesOperation xmlns='http://schemas.microsoft.com/windowsazure' xmlns:i='http://www.w3.org/2001/XMLSchema-instance'>");
            writer.Write("<OperationType>ShutdownRolesOperation</OperationType>");
            writer.Write("<Roles>");
            foreach (var roleInstanceName in roleInstanceNames)
            {
                // Each name becomes one Name element, written as given; an empty array still sends
                // an empty Roles element.
                writer.Write("<Name>{0}</Name>", roleInstanceName);
            }
            writer.Write("</Roles>");
            writer.Write("<PostShutdownAction>StoppedDeallocated</PostShutdownAction>");
            writer.Write("</ShutdownRolesOperation>");
            // The writer is flushed rather than disposed, so its buffered text reaches the stream
            // while the stream itself is left open for the HTTP client.
            await writer.FlushAsync();
        }
    }
}
