/*
 * Declares writing a request asynchronously into a caller-supplied stream.
 */
using System.IO;
using System.Threading.Tasks;

namespace Elnono.AppFactory.Framework.Core.Http
{
    public interface IHttpRequestSerializer
    {
        Task SerializeAsync(Stream stream);
    }
}
