#region Using Directives

using Cirrious.CrossCore.IoC;
using System;

#endregion

namespace Elnono.MobileAzureManager.Core.RestApi {
	/// <summary>
	/// StatusCode defaults to zero; ContinuationToken and RedirectUri stay null unless set.
	/// </summary>
	public class RestResponse {
		public int StatusCode { get; set; }
		public string Content { get; set; }
		public string ContinuationToken { get; set; }
		public Uri RedirectUri { get; set; }
	}

}
