/*
 * Carries an HTTP call's outcome: numeric status, body text, a continuation token for paged
 * results, and a redirect target taken from the Location header.
 */
#region Using Directives

using Cirrious.CrossCore.IoC;
using System;
using System.Net;

#endregion

namespace Elnono.MobileAzureManager.Core.RestApi {
	public class RestResponse {
		public RestResponse() {
		}

		public RestResponse(HttpWebResponse response, string content) {
			StatusCode = (int)response.StatusCode;
			Content = content;
			ContinuationToken = response.Headers["x-ms-continuation-token"];
			var location = response.Headers[HttpResponseHeader.Location];
			// Location may be relative, so it is resolved against the URI that answered; with no
			// Location header, RedirectUri stays null.
			if (location != null)
				RedirectUri = new Uri(response.ResponseUri, location);
		}

		// A request that got no HTTP answer keeps StatusCode 0; the content holds the failure text.
		public RestResponse(WebExceptionStatus status, string content) {
			Content = content;
		}

		public int StatusCode { get; set; }
		public string Content { get; set; }
		public string ContinuationToken { get; set; }
		public Uri RedirectUri { get; set; }
	}

}
