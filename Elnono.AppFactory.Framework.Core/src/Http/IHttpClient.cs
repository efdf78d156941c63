using System;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core.Security;

namespace Elnono.AppFactory.Framework.Core.Http
{
    /// <summary>
    /// Encapsulation for the simple Httpclient wrapper
    /// implementation so we can have a mockup for testing or
    /// a different implementation in the future.
    /// </summary>
    public interface IHttpClient
    {
        /// <summary>
        /// Both properties are settable, so one client instance keeps the certificate and
        /// credentials for every later call.
        /// </summary>
        ICertificate ClientCertificate { get; set; }

        WebCredentials Credentials { get; set; }

        IHttpRequestHeaders DefaultRequestHeaders { get; }

        TimeSpan Timeout { get; set; }

        /// <summary>
        /// requestInvoker may be null; default of an interface type is null, like the other
        /// overloads.
        /// </summary>
        Task<TResponse> GetAsync<TResponse>(Uri url, IHttpRequestInvoker requestInvoker = default(IHttpRequestInvoker))
            where TResponse : class;

        /// <summary>
        /// TResponse and TRequest are class-constrained, so value types cannot be sent or returned
        /// directly.
        /// </summary>
        Task<TResponse> PostAsync<TResponse, TRequest>(Uri url, TRequest request, IHttpRequestInvoker requestInvoker = null)
            where TResponse : class
            where TRequest : class;

        Task DeleteAsync(Uri url, IHttpRequestInvoker requestInvoker = null);
    }
}
