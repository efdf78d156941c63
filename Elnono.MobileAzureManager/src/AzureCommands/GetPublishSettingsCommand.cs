/*
 * Downloads an XML document from the given URI and writes it back out as a string. responseMsg
 * starts empty and changes only when the wrapped delegate reaches its assignment, so any path that
 * stops earlier returns the empty string.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Http;

namespace Elnono.MobileAzureManager.AzureCommands
{
    public static class GetPublishSettingsCommand
    {
        public static async Task<string> ExecuteAsync(IHttpClient client, Uri uri)
        {
            var responseMsg = string.Empty;

            await Invoker.InvokeSafe(async () =>
            {
                var xml = await client.GetAsync<XmlDocument>(uri);

                using (var stringWriter = new StringWriter())
                {
                    using (var xmlTextWriter = new XmlTextWriter(stringWriter))
                    {
                        xml.WriteTo(xmlTextWriter);
                        // Flush moves the writer's buffered output into the StringWriter; reading
                        // the text before this could give incomplete XML.
                        xmlTextWriter.Flush();
                        responseMsg = stringWriter.ToString();
                    }
                }
            });

            return responseMsg;
        }
    }
}
