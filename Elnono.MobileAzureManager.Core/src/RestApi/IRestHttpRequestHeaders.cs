/*
 * Extends the framework's header set with removal of a custom header by key.
 */
using Elnono.AppFactory.Framework.Core.Http;

namespace Elnono.MobileAzureManager.Core.RestApi
{
    public interface IRestHttpRequestHeaders : IHttpRequestHeaders
    {
        void RemoveCustomHeader(string key);
    }
}
