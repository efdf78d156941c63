/*
 * Supplies JSON for DroidBaseHttpClient: request objects are serialized with Json.NET into the
 * request stream, and response bodies are deserialized into the requested type. Both directions
 * build a fresh JsonSerializer for each call and pass it through an overridable setup hook. On
 * failure they log the serializer's trace and throw a ParseResponse CommunicationException.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Elnono.AppFactory.Framework.Droid.Http
{
  /// <summary>
  /// Implementation of HTTP client based on JSON used for serialization.
  /// </summary>
  public class DroidJsonHttpClient : DroidBaseHttpClient
  {
    #region Constructors

    /// <summary>
    /// Sets the default Accept and ContentType, which SetRequestHeaders copies onto every request.
    /// </summary>
    public DroidJsonHttpClient()
    {
      DefaultRequestHeaders.Accept = "application/json";
      DefaultRequestHeaders.ContentType = "application/json";
    }

    #endregion

    #region Methods

    protected override async Task FillRequestAsync<TRequest>(HttpWebRequest webRequest, TRequest request)
    {
      var traceWriter = new MemoryTraceWriter();
      var serializer = new JsonSerializer { TraceWriter = traceWriter };
      // Uses the serialize-specific setup, which defaults to the shared setup.
      SetupJsonSerializerForSerialize(serializer);
      // Any failure here becomes a ParseResponse failure, including a failure while opening the
      // request stream.
      try
      {
        // Disposal runs from inner to outer, so the JSON writer flushes into the stream writer
        // before the request stream is closed and the body is complete.
        using (var requestStream = await webRequest.GetRequestStreamAsync())
        using (var streamWriter = new StreamWriter(requestStream))
        using (var jsonWriter = new JsonTextWriter(streamWriter))
        {
          serializer.Serialize(jsonWriter, request);
        }
      }
      catch (Exception)
      {
        Dalveno.Logger.LogVerbose(traceWriter.ToString());
        throw new CommunicationException(CommunicationFailure.ParseResponse);
      }
    }

    protected override Task<TResponse> ParseResponseAsync<TResponse>(WebResponse webResponse)
    {
      using (var responseStream = webResponse.GetResponseStream())
      using (var streamReader = new StreamReader(responseStream))
      using (var jsonReader = new JsonTextReader(streamReader))
      {
        var traceWriter = new MemoryTraceWriter();
        var jsonSerializer = new JsonSerializer { TraceWriter = traceWriter };
        SetupJsonSerializerForDeserialize(jsonSerializer);

        try
        {
          // Deserialization runs synchronously on the calling thread; the result is only wrapped
          // in a completed task.
          return Task.FromResult(jsonSerializer.Deserialize<TResponse>(jsonReader));
        }
        catch (Exception)
        {
          Dalveno.Logger.LogVerbose(traceWriter.ToString());
          throw new CommunicationException(CommunicationFailure.ParseResponse);
        }
      }
    }

    protected virtual void SetupJsonSerializerForSerialize(JsonSerializer jsonSerializer)
    {
      SetupJsonSerializer(jsonSerializer);
    }

    protected virtual void SetupJsonSerializerForDeserialize(JsonSerializer jsonSerializer)
    {
      SetupJsonSerializer(jsonSerializer);
    }

    /// <summary>
    /// Empty, so both directions use the Json.NET defaults. Overriding this method affects both
    /// directions, while overriding a direction-specific method affects only that one.
    /// </summary>
    protected virtual void SetupJsonSerializer(JsonSerializer jsonSerializer)
    {
    }

    #endregion
  }
}
