/*
 * Sends REST requests through HttpWebRequest. CreateHttpWebRequestAsync attaches the client
 * certificate and default headers, maps the operation to an HTTP verb and writes any body.
 * SendAsync then awaits the response and reads its body into a RestResponse. Error responses are
 * returned the same way rather than thrown, except for the statuses CheckStatusCode turns into
 * exceptions. Failures with no response come back carrying the WebException status and message.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Elnono.AppFactory.Framework.Core.Http;
using Elnono.AppFactory.Framework.Core.Security;
using Elnono.MobileAzureManager.Core.RestApi;

namespace Elnono.MobileAzureManager.Core.Droid.RestApi
{
    public class DroidRestClient : IRestClient
    {
        public DroidRestClient()
        {
            DefaultRequestHeaders = new DroidRestHttpRequestHeaders();
        }

        /// <summary>
        /// Only 407 and 504 throw; every other status returns silently and is left to the caller to
        /// inspect.
        /// </summary>
        protected virtual void CheckStatusCode(HttpWebResponse response)
        {
            switch (response.StatusCode)
            {
                case HttpStatusCode.ProxyAuthenticationRequired:
                    throw new AuthenticationException(AuthenticationFailure.NoCertificateFound);
                case HttpStatusCode.GatewayTimeout:
                    throw new CommunicationException(CommunicationFailure.Timeout);
            }
        }

        protected virtual async Task<HttpWebRequest> CreateHttpWebRequestAsync(RestRequest request)
        {            
            var httpRequest = WebRequest.CreateHttp(request.RequestUri);
            if (ClientCertificate != null)
            {
                // The cast only succeeds when Original is an X509Certificate2, as DroidCertificate
                // stores it.
                httpRequest.ClientCertificates.Add((X509Certificate2) ClientCertificate.Original);
            }
            ((DroidRestHttpRequestHeaders)DefaultRequestHeaders).SetRequestHeaders(httpRequest);

            switch (request.Operation)
            {
                case RestOperation.Read:
                    httpRequest.Method = "GET";
                    break;
                case RestOperation.Delete:
                    httpRequest.Method = "DELETE";
                    break;
                case RestOperation.Update:
                    httpRequest.Method = "PUT";
                    // ContentLength counts UTF-8 bytes, not characters, so a body of "é" gives 2.
                    // Both it and ContentType must be set before GetRequestStreamAsync, which is
                    // why they come first. This ContentType also overrides any default one applied
                    // by SetRequestHeaders.
                    var body = Encoding.UTF8.GetBytes(request.Body);
                    httpRequest.ContentLength = body.Length;
                    httpRequest.ContentType = request.ContentType;
                    using (var requestStream = await httpRequest.GetRequestStreamAsync())
                    {
                        await requestStream.WriteAsync(body, 0, body.Length);
                    }

                    break;
                // Any other operation throws before a request stream is opened, so nothing is
                // sent.
                default:
                    throw new NotImplementedException(string.Format("Operation {0} is not implemented", request.Operation));
            }

            // Sends Connection: close, so each request uses a fresh connection.
            httpRequest.KeepAlive = false;

            return httpRequest;
        }

        public async Task<RestResponse> SendAsync(RestRequest request, CancellationToken cancelToken)
        {
            var getRequestTask = CreateHttpWebRequestAsync(request);

            var httpRequest = await getRequestTask;
            using (cancelToken.Register(httpRequest.Abort)) // automatically abort the request if cancel is requested, so we get the WebException below due to the aborted request 
            {
                HttpWebResponse httpResponse;

                try
                {
                    httpResponse = (HttpWebResponse) await httpRequest.GetResponseAsync();

                    CheckStatusCode(httpResponse);

                    using (var streamReader = new System.IO.StreamReader(httpResponse.GetResponseStream()))
                    {
                        string responseString = await streamReader.ReadToEndAsync();

                        return new RestResponse(httpResponse, responseString);
                    }
                }
                catch(WebException ex)
                {
                    // GetResponseAsync throws WebException for 4xx and 5xx statuses, so those
                    // responses surface here. ex.Response is null when no response arrived at all,
                    // for example on a DNS failure or an aborted request.
                    var errorResponse = (HttpWebResponse)ex.Response;

                    if(errorResponse != null)
                    {
                        // A 407 or 504 throws here before the body is read. Because these are not
                        // WebExceptions, they escape this method.
                        CheckStatusCode(errorResponse);

                        // The error body carries the Azure error code the caller maps.
                        using (var streamReader = new System.IO.StreamReader(errorResponse.GetResponseStream()))
                        {
                            return new RestResponse(errorResponse, await streamReader.ReadToEndAsync());
                        }
                    }

                    return new RestResponse(ex.Status, ex.Message); // e.g., WebException.Status = WebExceptionStatus.RequestCanceled if the request was canceled
                }
            }
        }

        public ICertificate ClientCertificate { get; set; }

        /// <summary>
        /// SetRequestHeaders is reached by casting this property to DroidRestHttpRequestHeaders, so
        /// a subclass replacing it through the protected setter must keep that type.
        /// </summary>
        public IRestHttpRequestHeaders DefaultRequestHeaders { get; protected set; }
    }
}
