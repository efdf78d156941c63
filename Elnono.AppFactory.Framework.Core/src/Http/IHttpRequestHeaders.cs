namespace Elnono.AppFactory.Framework.Core.Http
{
    /// <summary>
    /// Encapsulation for the http request headers so we can have a mockup for testing or
    /// a different implementation in the future.
    /// </summary>
    public interface IHttpRequestHeaders
    {
        /// <summary>
        /// Accept and ContentType are typed; any other header goes through AddCustomHeader and
        /// GetCustomHeader.
        /// </summary>
        string Accept { get; set; }

        string ContentType { get; set; }

        void AddCustomHeader(string key, string value);

        string GetCustomHeader(string key);
    }
}
