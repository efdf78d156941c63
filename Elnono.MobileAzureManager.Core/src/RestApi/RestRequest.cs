/*
 * Plain holder for one REST call: its content type, target URI, operation kind and body text.
 */
#region Using Directives

using Cirrious.CrossCore.IoC;
using System;

#endregion

namespace Elnono.MobileAzureManager.Core.RestApi {
	public class RestRequest {
		public string ContentType { get; set; }
		public Uri RequestUri { get; set; }
		public RestOperation Operation { get; set; }
		public string Body { get; set; }
	}
}
