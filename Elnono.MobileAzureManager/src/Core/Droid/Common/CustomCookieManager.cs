/*
 * Parses raw Cookie header strings into one process-wide cookie list, where a cookie is identified
 * by name and host, and hands out copies of that list. Every access takes a lock on the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Elnono.MobileAzureManager.Core.Droid.Common
{
    /// <summary>
    /// Keeps the cookies of the sign-in web view so that the HTTP client downloading the publish settings
    /// carries the same session.
    /// </summary>
    public static class CustomCookieManager
    {
        private static readonly List<Cookie> Cookies = new List<Cookie>();

        public static void AddToCookieSettings(string url, string cookieHeader)
        {
            if (string.IsNullOrEmpty(cookieHeader))
                return;

            // Every cookie gets the URL's host as its domain and "/" as its path.
            var host = new Uri(url).Host;
            lock (Cookies)
            {
                // Parts without '=' are dropped, and only the first '=' splits. For example, "a=1;
                // b=x=y; flag" gives a=1 and b=x=y.
                foreach (var pair in cookieHeader.Split(';').Select(p => p.Trim()).Where(p => p.Contains("=")))
                {
                    var separator = pair.IndexOf('=');
                    var cookie = new Cookie(pair.Substring(0, separator), pair.Substring(separator + 1), "/", host);
                    // A later value replaces an earlier cookie with the same name and host.
                    Cookies.RemoveAll(c => c.Name == cookie.Name && c.Domain == cookie.Domain);
                    Cookies.Add(cookie);
                }
            }
        }

        public static IEnumerable<Cookie> GetCookies()
        {
            lock (Cookies)
            {
                // A copy, so callers can enumerate it while other threads add cookies.
                return Cookies.ToList();
            }
        }
    }
}
