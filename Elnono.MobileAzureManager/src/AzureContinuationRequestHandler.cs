using System.Net;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core.Http;

namespace Elnono.MobileAzureManager
{
    /// <summary>
    /// Follows a paged Azure list: each answer's continuation token is sent with the next request, and
    /// Continue tells whether another page waits.
    /// </summary>
    public class AzureContinuationRequestHandler : IHttpRequestInvoker
    {
        private const string ContinuationTokenHeader = "x-ms-continuation-token";
        private string _continuationToken;

        public bool Continue { get; private set; }

        public Task InvokeBeforeSendAsync(object webRequest)
        {
            var request = webRequest as HttpWebRequest;
            if (request != null && !string.IsNullOrEmpty(_continuationToken))
            {
                request.Headers[ContinuationTokenHeader] = _continuationToken;
            }
            return Task.FromResult(true);
        }

        public Task InvokeAfterReceivedAsync(object webResponse)
        {
            var response = webResponse as WebResponse;
            _continuationToken = response == null ? null : response.Headers[ContinuationTokenHeader];
            Continue = !string.IsNullOrEmpty(_continuationToken);
            return Task.FromResult(true);
        }
    }
}
