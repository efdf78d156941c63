namespace Elnono.MobileAzureManager.Http
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;

    using Elnono.AppFactory.Framework.Core.Http;

    /// <summary>
    /// Http Delete Request Invoker.
    /// </summary>
    public class HttpDeleteRequestInvoker : IHttpRequestInvoker
    {
        #region fields

        /// <summary>
        /// The _good status codes.
        /// </summary>
        private readonly IList<int> _goodStatusCodes;

        #endregion

        #region constructors and destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpDeleteRequestInvoker"/> class.
        /// </summary>
        /// <param name="goodStatusCodes"> Integer list of status codes to return true to the Success property </param>
        public HttpDeleteRequestInvoker(params int[] goodStatusCodes)
        {
            // The params array is kept as is. A call with no arguments stores an empty array,
            // while an explicit null stores null, which the check below treats as no accepted
            // codes.
            this._goodStatusCodes = goodStatusCodes;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether success.
        /// </summary>
        public bool Success { get; private set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The invoke async.
        /// </summary>
        /// <param name="webRequest">
        /// The web request.
        /// </param>
        public Task InvokeBeforeSendAsync(object webRequest)
        {
            // Nothing is done before sending. This returns an already completed task.
            return Task.FromResult((Task)null);
        }

        /// <summary>
        /// The invoke async.
        /// </summary>
        /// <param name="webResponse">
        /// The web response.
        /// </param>
        public Task InvokeAfterReceivedAsync(object webResponse)
        {
            int responseCode = -1;
            // An HttpWebResponse has its status code checked below. Any other WebResponse counts
            // as success. Other objects, including null, fall through to the status-code check below.
            WebResponse webRes = webResponse as WebResponse;
            HttpWebResponse httpRes = webRes as HttpWebResponse;
            if (httpRes != null)
            {
                responseCode = (int)httpRes.StatusCode;
            }
            else if (webRes != null)
            {
                this.Success = true;
                return Task.FromResult((Task)null);
            }

            // For objects other than an HttpWebResponse responseCode stays -1, so Success is true
            // only when the caller listed -1. A null list gives false, as does a call with no codes.
            this.Success = this._goodStatusCodes != null && this._goodStatusCodes.Any(s => s == responseCode);
            return Task.FromResult((Task)null);
        }

        #endregion
    }
}
