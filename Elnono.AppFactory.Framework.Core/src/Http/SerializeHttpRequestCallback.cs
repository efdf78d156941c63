/*
 * Adapts a delegate to IHttpRequestSerializer. SerializeAsync hands the target stream to the
 * stored callback and completes when the callback's task completes.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Elnono.AppFactory.Framework.Core.Http
{
    public class SerializeHttpRequestCallback : IHttpRequestSerializer
    {
        private readonly Func<Stream, Task> _callback;

        public SerializeHttpRequestCallback(Func<Stream, Task> callback)
        {
            _callback = callback;
        }

        public async Task SerializeAsync(Stream stream)
        {
            await _callback.Invoke(stream);
        }

    }
}
