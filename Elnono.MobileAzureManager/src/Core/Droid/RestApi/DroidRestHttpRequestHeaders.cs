/*
 * Holds Accept, ContentType and custom headers on the client and copies them onto each
 * HttpWebRequest when SetRequestHeaders is called.
 */
using System.Collections.Generic;
using System.Net;
using Elnono.MobileAzureManager.Core.RestApi;

namespace Elnono.MobileAzureManager.Core.Droid.RestApi
{
    public class DroidRestHttpRequestHeaders : IRestHttpRequestHeaders
    {
        private readonly Dictionary<string, string> _customHeaders = new Dictionary<string, string>();

        public string Accept { get; set; }
        
        public string ContentType { get; set; }

        public void RemoveCustomHeader(string key)
        {
            _customHeaders.Remove(key);
        }

        public void AddCustomHeader(string key, string value)
        {
            // Adding an existing key overwrites its value instead of throwing.
            _customHeaders[key] = value;
        }

        public string GetCustomHeader(string key)
        {
            // Throws KeyNotFoundException for a key that was never added.
            return _customHeaders[key];
        }

        public void SetRequestHeaders(HttpWebRequest request)
        {
            // Null or empty values are skipped, leaving the request's own value unchanged.
            if (!string.IsNullOrEmpty(Accept))
            {
                request.Accept = Accept;
            }
            if (!string.IsNullOrEmpty(ContentType))
            {
                request.ContentType = ContentType;
            }
            foreach (var customHeader in _customHeaders)
            {
                request.Headers[customHeader.Key] = customHeader.Value;
            }
        }
    }
}
