/*
 * Runs the Android JSON HTTP client against a real HttpListener on a free loopback port, whose
 * Serve loop replies with the status code named in the path and records each request method. One
 * theory checks which failure each error status becomes on the thrown AppException; the other
 * checks that a DELETE hands its request and response to an invoker and that the client closes the
 * response once the invoker returns.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Elnono.AppFactory.Framework.Core.Http;
using Elnono.AppFactory.Framework.Droid.Http;
using Xunit;

namespace MobileAzureManager.Tests.Framework.Droid
{
    [Collection("Mvx")]
    public sealed class DroidBaseHttpClientTests : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _baseUrl;
        private readonly List<string> _methods = new List<string>();

        public DroidBaseHttpClientTests()
        {
            FrameworkServices.Register();
            // Binding to port 0 lets the OS choose a free port; the probe is stopped so the
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _baseUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            _listener.Prefixes.Add(_baseUrl);
            _listener.Start();
            Task.Run(Serve);
        }

        // Answers /status/<code> with that status and a small JSON body.
        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // Dispose closes the listener, which makes the pending GetContextAsync throw and
                // ends the loop.
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                lock (_methods) _methods.Add(context.Request.HttpMethod);
                // For /status/401 the segments are "/", "status/" and "401", so index 2 is the
                // code.
                context.Response.StatusCode = int.Parse(context.Request.Url.Segments[2]);
                var body = Encoding.UTF8.GetBytes("{\"Name\":\"x\"}");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private DroidJsonHttpClient Client() => new DroidJsonHttpClient { Timeout = TimeSpan.FromSeconds(10) };

        [Theory]
        [InlineData(401, AuthenticationFailure.WrongCredentials)]
        [InlineData(403, AuthenticationFailure.Forbidden)]
        [InlineData(404, ConfigurationFailure.NotFound)]
        [InlineData(409, CommunicationFailure.Duplicate)]
        [InlineData(500, CommunicationFailure.ServerSideError)]
        [InlineData(402, CommunicationFailure.Unknown)]
        public async Task ErrorStatus_BecomesAppExceptionWithItsFailure(int status, object failure)
        {
            var error = await Assert.ThrowsAnyAsync<AppException>(() => Client().GetAsync<Dictionary<string, string>>(new Uri(_baseUrl + "status/" + status)));
            // The failures come from three enum types, so Failure is read by reflection and
            // compared as a boxed value, which matches only when both type and value agree.
            Assert.Equal(failure, error.GetType().GetProperty("Failure").GetValue(error));
        }

        private sealed class RecordingInvoker : IHttpRequestInvoker
        {
            public object Request, Response;
            public HttpStatusCode ResponseStatus;

            public Task InvokeBeforeSendAsync(object webRequest)
            {
                Request = webRequest;
                return Task.CompletedTask;
            }

            public Task InvokeAfterReceivedAsync(object webResponse)
            {
                Response = webResponse;
                // Read while the client holds the response open; it closes the response afterwards.
                ResponseStatus = ((HttpWebResponse)webResponse).StatusCode;
                return Task.CompletedTask;
            }
        }

        [Fact]
        public async Task Delete_HandsRequestAndResponseToItsInvoker()
        {
            var invoker = new RecordingInvoker();
            await Client().DeleteAsync(new Uri(_baseUrl + "status/202"), invoker);

            Assert.Equal("DELETE", ((HttpWebRequest)invoker.Request).Method);
            Assert.Equal(HttpStatusCode.Accepted, invoker.ResponseStatus);
            // Reading the status after the call throws, showing the client has closed the
            // response.
            Assert.Throws<ObjectDisposedException>(() => ((HttpWebResponse)invoker.Response).StatusCode);
            // Only one request reached the server, and it was a DELETE.
            Assert.Equal(new[] { "DELETE" }, _methods);
        }

        public void Dispose() => _listener.Close();
    }
}
