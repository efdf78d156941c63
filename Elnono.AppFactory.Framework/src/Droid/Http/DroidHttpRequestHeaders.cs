using System.Collections.Generic;
using System.Net;
using Elnono.AppFactory.Framework.Core.Http;

namespace Elnono.AppFactory.Framework.Droid.Http
{
  public class DroidHttpRequestHeaders : IHttpRequestHeaders
  {
    #region Members

    /// <summary>
    ///   This list contains additional headers in the form of a string key and a value. The idea is to make it
    ///   possible for applications to add their own specific headers in addition the those standard headers
    ///   supported by .NET.
    /// </summary>
    private readonly Dictionary<string, string> _customHeaders = new Dictionary<string, string>();

    #endregion

    #region Properties

    public string Accept { get; set; }

    public string ContentType { get; set; }

    public string UserAgent { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// Throws if the key was already added, since Dictionary.Add rejects duplicates.
    /// </summary>
    public void AddCustomHeader(string key, string value)
    {
      _customHeaders.Add(key, value);
    }

    public string GetCustomHeader(string key)
    {
      // Throws KeyNotFoundException for an unknown key rather than returning null.
      return _customHeaders[key];
    }

    /// <summary>
    /// Null or empty Accept and ContentType leave the request values untouched.
    /// </summary>
    public void SetRequestHeaders(HttpWebRequest request)
    {
      if (!string.IsNullOrEmpty(Accept))
      {
        request.Accept = Accept;
      }
      if (!string.IsNullOrEmpty(ContentType))
      {
        request.ContentType = ContentType;
      }
      if (!string.IsNullOrEmpty(UserAgent))
      {
        request.UserAgent = UserAgent;
      }
      foreach (var customHeader in _customHeaders)
      {
        // Headers are added again on each call, so each fresh request gets every custom header.
        request.Headers.Add(customHeader.Key, customHeader.Value);
      }
    }

    #endregion
  }
}
