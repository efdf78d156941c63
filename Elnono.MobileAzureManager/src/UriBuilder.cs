using System;

namespace Elnono.MobileAzureManager
{
    /// <summary>
    /// Builds the request URI of an Azure command from its format and arguments.
    /// </summary>
    public static class UriBuilder
    {
        public static Uri Create(string format, params string[] args)
        {
            return new Uri(string.Format(format, args));
        }
    }
}
