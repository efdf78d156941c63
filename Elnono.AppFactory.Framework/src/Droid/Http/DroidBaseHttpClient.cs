/*
 * Sends GET, DELETE and POST requests over HttpWebRequest and turns failures into the
 * application's exception types. Serializing the request body and parsing the response are left to
 * subclasses through FillRequestAsync and ParseResponseAsync. Each call builds a fresh request
 * from the shared client certificate, credentials, default headers and Timeout. An optional
 * IHttpRequestInvoker can change the request before it is sent and see the response after it
 * arrives, and a token source tied to Timeout aborts a request that runs too long. GET and DELETE
 * get one retry unless the first attempt throws an AppException, and other failures are mapped by
 * TryConvertExceptionAndThrow.
 */
using System;
using System.Net;
using System.Net.Cache;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Elnono.AppFactory.Framework.Core.Http;
using Elnono.AppFactory.Framework.Core.Security;

namespace Elnono.AppFactory.Framework.Droid.Http
{
  /// <summary>
  /// Subclasses supply the wire format. The properties below are read while each request is built,
  /// so a change applies to the next call, not to one already in flight.
  /// </summary>
  public abstract class DroidBaseHttpClient : IHttpClient
  {
    #region Members

    /// <summary>
    /// SetRequestHeaders applies these to every request after the fixed JSON content type is set,
    /// so a ContentType set here replaces that one.
    /// </summary>
    protected readonly DroidHttpRequestHeaders _defaultRequestHeaders = new DroidHttpRequestHeaders();

    #endregion

    #region Constructors

    protected DroidBaseHttpClient()
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// When set, Original is cast to X509Certificate and attached to each request. Any other type
    /// makes the cast throw, and the call then fails through TryConvertExceptionAndThrow as an
    /// Unknown communication failure.
    /// </summary>
    public ICertificate ClientCertificate
    {
      get;
      set;
    }

    /// <summary>
    /// Username and Password are copied into a new NetworkCredential on each request. When this is
    /// null, no credentials are sent.
    /// </summary>
    public virtual WebCredentials Credentials
    {
      get;
      set;
    }
      
    public IHttpRequestHeaders DefaultRequestHeaders
    {
      get { return _defaultRequestHeaders; }
    }

    /// <summary>
    /// Each attempt starts its own timer, so a retried GET or DELETE can take this long twice. If
    /// it is never set, it stays TimeSpan.Zero.
    /// </summary>
    public TimeSpan Timeout
    {
      get;
      set;
    }

    #endregion

    #region Interface IHttpClient

    /// <summary>
    /// Retries exactly once. An AppException from the first attempt propagates at once; any other
    /// exception is logged and a second attempt runs, and every exception from that attempt
    /// propagates.
    /// </summary>
    public async Task<TResponse> GetAsync<TResponse>(Uri uri, IHttpRequestInvoker requestInvoker = null) where TResponse:class
    {
      try
      {
        return await TryGetAsync<TResponse>(uri, requestInvoker).ConfigureAwait(false);
      }
      catch (AppException)
      {
        // This must come before the general catch, which would otherwise turn an AppException into
        // a retry.
        throw;
      }
      catch (Exception)
      {
        Dalveno.Logger.LogWarning("GetAsync: first attempt failed. Try again.");
      }

      return await TryGetAsync<TResponse>(uri, requestInvoker).ConfigureAwait(false);
    }

    /// <summary>
    /// Builds and sends one GET and parses the body with ParseResponseAsync. The order of setup
    /// matters: the fixed content type is set before the default headers so they can replace it,
    /// and the before-send hook runs last so it sees, and can change, the final request.
    /// </summary>
    protected virtual async Task<TResponse> TryGetAsync<TResponse>(Uri uri, IHttpRequestInvoker requestInvoker = null) where TResponse:class
    {
      HttpWebRequest webRequest = null;
      try
      {
        // The source cancels itself once Timeout has elapsed, and the registration below turns
        // that cancellation into Abort on the request.
        using (var cancellationTokenSource = new CancellationTokenSource(Timeout))
        {
          webRequest = CreateHttpWebRequest(uri);
          if (ClientCertificate != null)
          {
            webRequest.ClientCertificates.Add((X509Certificate)ClientCertificate.Original);
          }
          if (Credentials != null)
          {
            webRequest.Credentials = new NetworkCredential(Credentials.Username, Credentials.Password);
          }
          // Nothing is cached or stored, so every call reaches the server.
          webRequest.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
          webRequest.ContentType = "application/json";
          webRequest.Method = "GET";
          _defaultRequestHeaders.SetRequestHeaders(webRequest);
          if (requestInvoker != null) await requestInvoker.InvokeBeforeSendAsync(webRequest).ConfigureAwait(false);

          // Abort makes a pending GetResponseAsync throw a WebException with status
          // RequestCanceled, which TryConvertExceptionAndThrow maps to a Timeout failure.
          using (cancellationTokenSource.Token.Register(() => webRequest.Abort()))
          {
            WebResponse webResponse = await webRequest.GetResponseAsync().ConfigureAwait(false);
            // Rejects a response that arrived after the timer had already fired.
            cancellationTokenSource.Token.ThrowIfCancellationRequested();

            try
            {
              // The after-received hook sees the response before the body is parsed. The finally
              // block below closes the response even when the hook or the parsing throws.
              if (requestInvoker != null) await requestInvoker.InvokeAfterReceivedAsync(webResponse).ConfigureAwait(false);
              var response = await ParseResponseAsync<TResponse>(webResponse).ConfigureAwait(false);
              cancellationTokenSource.Token.ThrowIfCancellationRequested();

              return response;
            }
            finally
            {
              // Closing the response releases the connection, so ParseResponseAsync must have
              // finished reading by now.
              webResponse.Close();
            }
          }
        }
      }
      catch (SecurityException exception)
      {
        Dalveno.Logger.LogWarning("GetAsync: Security exception - forgot your SSL certificate on the device?");
        Dalveno.Logger.LogVerbose(exception.ToString());
        // This is thrown from a catch clause, so the general catch below does not convert it
        // again.
        throw new ConfigurationException(ConfigurationFailure.MissingSslCertificate, "Certificate is missing on device");
      }
      catch (Exception exception)
      {
        // TryConvertExceptionAndThrow throws on every path, so the call ends here with a mapped
        // exception.
        TryConvertExceptionAndThrow(exception);
        return null;
      }
    }

    /// <summary>
    /// Uses the same single-retry rule as GetAsync.
    /// </summary>
    public async Task DeleteAsync(Uri uri, IHttpRequestInvoker requestInvoker = null)
    {
      try
      {
        await TryDeleteAsync(uri, requestInvoker).ConfigureAwait(false);
        return;
      }
      catch (AppException)
      {
        throw;
      }
      catch (Exception)
      {
        Dalveno.Logger.LogWarning("DeleteAsync: first attempt failed. Try again.");
      }

      await TryDeleteAsync(uri, requestInvoker).ConfigureAwait(false);
    }

    /// <summary>
    /// Works like TryGetAsync but has no body to parse. Success only means that GetResponseAsync
    /// returned without a WebException and the timer had not fired.
    /// </summary>
    protected virtual async Task TryDeleteAsync(Uri uri, IHttpRequestInvoker requestInvoker = null)
    {
      HttpWebRequest webRequest = null;
      try
      {
        using (var cancellationTokenSource = new CancellationTokenSource(Timeout))
        {
          webRequest = CreateHttpWebRequest(uri);
          if (ClientCertificate != null)
          {
            webRequest.ClientCertificates.Add((X509Certificate)ClientCertificate.Original);
          }
          if (Credentials != null)
          {
            webRequest.Credentials = new NetworkCredential(Credentials.Username, Credentials.Password);
          }
          webRequest.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
          webRequest.ContentType = "application/json";
          webRequest.Method = "DELETE";
          _defaultRequestHeaders.SetRequestHeaders(webRequest);
          if (requestInvoker != null) await requestInvoker.InvokeBeforeSendAsync(webRequest).ConfigureAwait(false);

          using (cancellationTokenSource.Token.Register(() => webRequest.Abort()))
          {
            // Disposed when the checks are done, so the connection is released.
            using (var webResponse = await webRequest.GetResponseAsync().ConfigureAwait(false))
            {
              cancellationTokenSource.Token.ThrowIfCancellationRequested();
              if (requestInvoker != null) await requestInvoker.InvokeAfterReceivedAsync(webResponse).ConfigureAwait(false);
            }
          }
        }
      }
      catch (SecurityException exception)
      {
        Dalveno.Logger.LogWarning("DeleteAsync: Security exception - forgot your SSL certificate on the device?");
        Dalveno.Logger.LogVerbose(exception.ToString());
        throw new ConfigurationException(ConfigurationFailure.MissingSslCertificate, "Certificate is missing on device");
      }
      catch (Exception exception)
      {
        TryConvertExceptionAndThrow(exception);
      }
    }

    /// <summary>
    /// Throws on every path and never returns its value. The mapping runs in this order: a
    /// TaskCanceledException becomes Timeout, any non-WebException becomes Unknown, connection
    /// statuses become Timeout or NetworkNotAvailable, and after that the HTTP status code of an
    /// error response decides. For example, a 401 reply arrives as a WebException whose Response
    /// has StatusCode 401, and this becomes AuthenticationException WrongCredentials.
    /// </summary>
    protected virtual Exception TryConvertExceptionAndThrow(Exception exception)
    {
      Dalveno.Logger.LogError(exception,  "DroidBaseHttpClient: TryConvertExceptionAndThrow");
        
      if (exception is TaskCanceledException)
      {
        throw new CommunicationException(CommunicationFailure.Timeout);
      }

      var webException = exception as WebException;
      if (webException == null)
      {
        throw new CommunicationException(CommunicationFailure.Unknown);
      }

      // Connection-level statuses are mapped before looking at any HTTP status code.
      // .NET reports a refused or unreachable connection as UnknownError around an HttpRequestException (Mono: ConnectFailure).
      var status = webException.Status == WebExceptionStatus.UnknownError && webException.InnerException is System.Net.Http.HttpRequestException { HttpRequestError: System.Net.Http.HttpRequestError.ConnectionError } ? WebExceptionStatus.ConnectFailure : webException.Status;
      switch (status)
      {
        // This status comes from the Abort that the timeout registration calls, so it is reported
        // as Timeout.
        case WebExceptionStatus.RequestCanceled:
          throw new CommunicationException(CommunicationFailure.Timeout);

        case WebExceptionStatus.NameResolutionFailure:
        case WebExceptionStatus.ConnectFailure:
        case WebExceptionStatus.SendFailure:
        case WebExceptionStatus.ConnectionClosed:
        // The request's own Timeout status is grouped with the connection failures and is not
        // reported as a Timeout failure.
        case WebExceptionStatus.Timeout:
        case WebExceptionStatus.ProxyNameResolutionFailure:
          throw new CommunicationException(CommunicationFailure.NetworkNotAvailable);
      }

      var response = webException.Response as HttpWebResponse;
      if (response != null) 
      {
        // Check Status code; the error response is closed first, since the code is all that is read.
        var statusCode = response.StatusCode;
        response.Close();
        switch (statusCode) 
        {
          // These codes leave the switch and end in the unhandled warning with an Unknown failure,
          // the same as any code not listed.
          case HttpStatusCode.PaymentRequired:	    // 402
          case HttpStatusCode.MethodNotAllowed:	    // 405
          case HttpStatusCode.NotAcceptable:        // 406
          case HttpStatusCode.RequestTimeout:       // 408
            // own failures
            break;

          case HttpStatusCode.ProxyAuthenticationRequired:    // 407
            throw new AuthenticationException(AuthenticationFailure.ProxyAuthenticationRequired);

          case HttpStatusCode.Unauthorized:		              // 401
            throw new AuthenticationException(AuthenticationFailure.WrongCredentials);

          case HttpStatusCode.NotFound:	                      // 404
            throw new ConfigurationException(ConfigurationFailure.NotFound);

          case HttpStatusCode.InternalServerError:		        // 500
          case HttpStatusCode.GatewayTimeout:			            // 504
            throw new CommunicationException(CommunicationFailure.ServerSideError);

          case HttpStatusCode.Forbidden:						          // 403
            throw new AuthenticationException(AuthenticationFailure.Forbidden);

          case HttpStatusCode.Conflict:						            // 409
            throw new CommunicationException(CommunicationFailure.Duplicate);
        }
      }

      // Logs the status as reported, not the remapped one. This line is reached for any other
      // status, for a WebException without an HTTP response, and for any unlisted status code.
      Dalveno.Logger.LogWarning("DroidBaseHttpClient: TryConvertExceptionAndThrow - Webexception with status {0} was not handled!", webException.Status);
      throw new CommunicationException(CommunicationFailure.Unknown);
    }

    /// <summary>
    /// Writes the body with FillRequestAsync and parses the reply like TryGetAsync. POST has no
    /// retry wrapper, so every failure goes straight to the mapping.
    /// </summary>
    public async Task<TResponse> PostAsync<TResponse, TRequest>(Uri uri, TRequest request, IHttpRequestInvoker requestInvoker = null) where TResponse:class where TRequest:class
    {
      HttpWebRequest webRequest = null;
      try
      {
        using (var cancellationTokenSource = new CancellationTokenSource(Timeout))
        {
          webRequest = CreateHttpWebRequest(uri);
          if (ClientCertificate != null)
          {
            webRequest.ClientCertificates.Add((X509Certificate)ClientCertificate.Original);
          }
          if (Credentials != null)
          {
            webRequest.Credentials = new NetworkCredential(Credentials.Username, Credentials.Password);
          }
          webRequest.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
          webRequest.ContentType = "application/json";
          webRequest.Method = "POST";
          _defaultRequestHeaders.SetRequestHeaders(webRequest);
          if (requestInvoker != null) await requestInvoker.InvokeBeforeSendAsync(webRequest).ConfigureAwait(false);
          // The body is written after the before-send hook because HttpWebRequest headers can no
          // longer be changed once the request stream is open.
          await FillRequestAsync(webRequest, request).ConfigureAwait(false);

          using (cancellationTokenSource.Token.Register(() => webRequest.Abort()))
          {
            WebResponse webResponse = await webRequest.GetResponseAsync().ConfigureAwait(false);
            cancellationTokenSource.Token.ThrowIfCancellationRequested();

            try
            {
              if (requestInvoker != null) await requestInvoker.InvokeAfterReceivedAsync(webResponse).ConfigureAwait(false);
              var response = await ParseResponseAsync<TResponse>(webResponse).ConfigureAwait(false);
              cancellationTokenSource.Token.ThrowIfCancellationRequested();

              return response;
            }
            finally
            {
              webResponse.Close();
            }
          }
        }
      }
      catch (SecurityException exception)
      {
        Dalveno.Logger.LogWarning("PostAsync: Security exception - forgot your SSL certificate on the device?");
        Dalveno.Logger.LogVerbose(exception.ToString());
        throw new ConfigurationException(ConfigurationFailure.MissingSslCertificate, "Certificate is missing on device");
      }
      catch (Exception exception)
      {
        TryConvertExceptionAndThrow(exception);
        return null;
      }
    }

    /// <summary>
    /// Every verb gets its request here, so a subclass can substitute or preconfigure the
    /// HttpWebRequest.
    /// </summary>
    protected virtual HttpWebRequest CreateHttpWebRequest(Uri uri)
    {
      return WebRequest.CreateHttp(uri);
    }

    /// <summary>
    /// Must write the serialized request into the request stream. It is called after the headers
    /// and the before-send hook have been applied.
    /// </summary>
    protected abstract Task FillRequestAsync<TRequest>(HttpWebRequest webRequest, TRequest request) where TRequest:class;

    /// <summary>
    /// Must read the response stream to the end before returning, because the caller closes the
    /// response afterwards.
    /// </summary>
    protected abstract Task<TResponse> ParseResponseAsync<TResponse>(WebResponse httpResponse) where TResponse:class;

    #endregion
  }
}
