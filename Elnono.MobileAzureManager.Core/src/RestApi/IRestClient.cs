/*
 * Contract for sending RestRequest messages asynchronously, with a client certificate and a
 * default header set held on the client.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core.Http;
using Elnono.AppFactory.Framework.Core.Security;

namespace Elnono.MobileAzureManager.Core.RestApi
{
    public interface IRestClient
    {
        ICertificate ClientCertificate { get; set; }
        IRestHttpRequestHeaders DefaultRequestHeaders { get; }
        Task<RestResponse> SendAsync(RestRequest request, CancellationToken cancelToken);
    }
}
