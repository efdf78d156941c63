/*
 * Sends and receives XML over HttpWebRequest on Android, building on DroidBaseHttpClient. The
 * constructor sets XML accept and content types and a fixed user agent. Every request the base
 * class creates gets redirect and keep-alive settings, plus any cookies returned by
 * CustomCookieManager. Request bodies are written by the request's own IHttpRequestSerializer when
 * it has one, and by XmlSerializer otherwise. Responses come back either as a raw XmlDocument or
 * as an object deserialized with XmlSerializer.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Elnono.AppFactory.Framework.Core.Http;
using Elnono.AppFactory.Framework.Droid.Http;
using Elnono.MobileAzureManager.Core.Droid.Common;

namespace Elnono.MobileAzureManager.Core.Droid.Http
{
	/// <summary>
	/// XML-specific http client
	/// </summary>
	public class XmlDroidHttpClient : DroidBaseHttpClient
	{
        /// <summary>
        /// Creates an instance.
        /// </summary>
        public XmlDroidHttpClient()
            : base()
        {
            // Both headers are set so the server is told the body is XML and is asked to answer in
            // XML.
            DefaultRequestHeaders.Accept = "text/xml";
            DefaultRequestHeaders.ContentType = "text/xml";
	        _defaultRequestHeaders.UserAgent =
	            "Mozilla/5.0 (Linux; Android 4.0.4; Galaxy Nexus Build/IMM76B) AppleWebKit/535.19 (KHTML, like Gecko) Chrome/18.0.1025.133 Mobile Safari/535.19";
        }

		protected override HttpWebRequest CreateHttpWebRequest(Uri uri)
		{
			// Only the settings below are changed on the request the base class builds. KeepAlive
			// false closes the connection after each request, and up to 100 redirects are
			// followed.
			var webRequest = base.CreateHttpWebRequest(uri);
			webRequest.MaximumAutomaticRedirections = 100;
			webRequest.KeepAlive = false;

			//Sets the webview cookies into the cookie container
			this.AppendWebviewCookies(webRequest);
			return webRequest;
		}
		private void AppendWebviewCookies(HttpWebRequest webRequest)
		{
			Android.Util.Log.Info("debug", "DroidBaseHttpClient: AppendWebviewCookies - Getting cookies");
			// With no cookies, the request keeps whatever CookieContainer the base class gave it.
			// Otherwise a new container holding only these cookies replaces it.
			var cookies = CustomCookieManager.GetCookies();

			if (!cookies.Any())
			{
				return;
			}

			var cookieContainer = new CookieContainer();
			Android.Util.Log.Info("debug", "DroidBaseHttpClient: AppendWebviewCookies - Cookies found, adding them to container");

			foreach (var c in cookies)
			{
				cookieContainer.Add(c);
			}

			Android.Util.Log.Info("debug", "DroidBaseHttpClient: AppendWebviewCookies - Add cookie container to webRequest");
			webRequest.CookieContainer = cookieContainer;
			Android.Util.Log.Info("debug", "DroidBaseHttpClient: AppendWebviewCookies - done");
		}

		/// <inheritdoc/>
		protected override async Task FillRequestAsync<TRequest>(HttpWebRequest webRequest, TRequest request)
		{
			try
			{
				// Any failure in this block, including a failure to open the request stream, is
				// logged and rethrown as a CommunicationException with MessageCorruptOrMalformed.
				using (var requestStream = await webRequest.GetRequestStreamAsync())
				{
					// A request that implements IHttpRequestSerializer writes its own body. Any
					// other request is serialized as XML of the type TRequest.
					var serializer = request as IHttpRequestSerializer;
					if (serializer != null)
					{
						await serializer.SerializeAsync(requestStream);
					}
					else
					{
						// Disposing the writer flushes the serialized XML into the request stream
						// before the outer using closes it.
						using (var writer = new StreamWriter(requestStream))
						{
							var xmlSerializer = new XmlSerializer(typeof(TRequest));
							xmlSerializer.Serialize(writer, request);
						}
					}
				}
			}
			catch (Exception exc)
			{
				Dalveno.Logger.LogError(exc, "Cannot serialize request of type '{0}'.", typeof(TRequest));
				throw new CommunicationException(
					CommunicationFailure.MessageCorruptOrMalformed);
			}
		}

		/// <inheritdoc/>
		protected override async Task<TResponse> ParseResponseAsync<TResponse>(WebResponse httpResponse)
		{
			// A request for XmlDocument skips XmlSerializer and returns the parsed body. Errors
			// thrown by Load are not converted to CommunicationException.
			if (typeof(TResponse) == typeof(XmlDocument))
			{
				using (var responseStream = httpResponse.GetResponseStream())
				{
					var document = new XmlDocument();
					// With no resolver, the document does not fetch external DTDs or entities that
					// the response refers to.
					document.XmlResolver = null;
					document.Load(responseStream);
					return document as TResponse;
				}
			}

			// An accepted asynchronous operation (202) answers with an empty body: there is nothing to read.
			if (httpResponse.ContentLength == 0)
				return null;

			// A ContentLength of -1, meaning the length was not reported, still goes through
			// deserialization. Returning null above relies on TResponse being a reference type.
			using (var responseStream = httpResponse.GetResponseStream())
			using (var reader = new StreamReader(responseStream))
			{
				// Only errors from Deserialize are logged and rethrown as CommunicationException.
				// Errors from opening the stream or building the serializer pass through
				// unchanged.
				var serializer = new XmlSerializer(typeof(TResponse));
				try
				{
					var response = (TResponse)serializer.Deserialize(reader);
					return response;
				}
				catch (Exception error)
				{
					Dalveno.Logger.LogError(error, "Cannot deserialize response of type '{0}'.", typeof(TResponse));
					throw new CommunicationException(
						CommunicationFailure.MessageCorruptOrMalformed);
				}
			}
		}
	}
}
