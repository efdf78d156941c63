/*
 * Turns a ResourceKey into display text on Android by reading the key's Droid name. Names starting
 * with "Domain_" or "CoreErrorMessages/" are read from a compiled resx class through
 * ResourceManager, which first tries a class suffixed with the device language and then the base
 * class. Other names are looked up as Android string resources. When nothing is found or an
 * exception is raised inside the try, the error is logged and the raw key name is returned. The
 * args overload runs the same lookup and then formats the text.
 */
using System;
using System.Resources;
using Android.Content;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using Elnono.AppFactory.Framework.Core.Provider;

namespace Elnono.AppFactory.Framework.Droid.Providers
{
    public class DroidResourcesProvider : IResourcesProvider
    {
        private const string StringResNamespace = "Elnono.AppFactory.Framework.Droid.Strings.CoreErrorMessages";

        public string GetString(ResourceKey key)
        {
            try
            {
                var context = Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext;
                // Only these two prefixes go to the resx path; a key such as "Domain_Title" is
                // passed to the resx lookup unchanged.
                if (key.Droid.StartsWith("Domain_") || key.Droid.StartsWith("CoreErrorMessages/"))
                {
                    // A missing resx entry or class gives null here, so the key name itself is
                    // shown instead of the text.
                    return GetResxString(StringResNamespace, key.Droid) ?? key.Droid;
                }
                // Android returns 0 when no string resource of that name exists in the app
                // package.
                var id = context.Resources.GetIdentifier(key.Droid, "string", context.PackageName);
                if (id != 0)
                {
                    return context.Resources.GetString(id);
                }
                Dalveno.Logger.LogError("DroidResourcesProvider No Id found for Resource-Key: {0}", key);
                return key.Droid;
            }
            catch (Exception e)
            {
                Dalveno.Logger.LogError("DroidResourcesProvider Can not GetString with key {0}: {1}", key, e);
            }
            return key.Droid;
        }

        /// <summary>
        /// The class name is built from the namespace and the language, so "de" gives
        /// "Elnono.AppFactory.Framework.Droid.Strings.CoreErrorMessages_de".
        /// </summary>
        static string GetResxString(string resFileNamespace, string key)
        {
            // load res namepaced with culture
            var resourceType = Type.GetType(String.Format("{0}_{1}", resFileNamespace, GetCulturePrefix()));

            // if resource manager still not found
            if (resourceType == null)
            {
                // use default resource manager
                resourceType = Type.GetType(StringResNamespace);
                if (resourceType == null)
                {
                    Dalveno.Logger.LogError("DroidResourcesProvider: GetResxString - res-file '{0}' couldn not be loaded. For key '{1}' null was returned!", resFileNamespace, key);
                    return null;
                }

            }

            var resourceManager = new ResourceManager(resourceType);
            // Replace removes every occurrence, so "CoreErrorMessages/NetworkError" becomes the
            // entry name "NetworkError".
            var subKey = key.Replace("CoreErrorMessages/", "");
            return resourceManager.GetString(subKey);
        }

        private static string GetCulturePrefix()
        {
            var context = Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext;
            // This is the language part of the current locale only, such as "de", not a
            // region-qualified name.
            return context.Resources.Configuration.Locale.Language;
        }

        public string GetString(ResourceKey key, params object[] args)
        {
            string resString = GetString(key);
            // FormatException from placeholders beyond args is not caught here and reaches the
            // caller.
            return string.Format(resString, args);
        }
    }

}
