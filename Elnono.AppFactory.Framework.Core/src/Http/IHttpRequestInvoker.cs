/*
 * Declares hooks given the raw request before sending and the raw response after receipt.
 */
using System.Threading.Tasks;

namespace Elnono.AppFactory.Framework.Core.Http
{
    public interface IHttpRequestInvoker
    {
        Task InvokeBeforeSendAsync(object webRequest);

        Task InvokeAfterReceivedAsync(object webResponse);
    }
}
