/*
 * Stores string settings in the app's default SharedPreferences. Each Save or Remove opens an
 * editor and commits it. Load returns an empty string for an absent key, so a missing setting
 * looks the same as a stored empty value. Load and Remove reject a null or empty key with
 * ArgumentException, but Save does not check its key.
 */
using System;
using Android.Content;
using Android.Preferences;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using Elnono.AppFactory.Framework.Core.Provider;

namespace Elnono.AppFactory.Framework.Droid.Providers
{
    public class DroidSettingsProvider : ISettingsProvider
    {
        /// <summary>
        /// The field is set when the provider is constructed, so IMvxAndroidGlobals must already be
        /// registered with Mvx at that point.
        /// </summary>
        private readonly ISharedPreferences _sharedPreferences =
            PreferenceManager.GetDefaultSharedPreferences(Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext);

        public void Save(string key, string value)
        {
            var editor = _sharedPreferences.Edit();
            editor.PutString(key, value);
            // Commit writes synchronously, so the value is persisted before Save returns.
            editor.Commit();
        }

        public string Load(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                Dalveno.Logger.LogWarning("DroidSettingsProvider: Tried to load settings for a null key.");
                throw new ArgumentException("Key must have a value", "key");
            }
            var stringValue = _sharedPreferences.GetString(key, string.Empty);
            return stringValue;
        }

        public void Remove(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                Dalveno.Logger.LogWarning("DroidSettingsProvider: Tried to load settings for a null key.");
                throw new ArgumentException("Key must have a value", "key");
            }
            var editor = _sharedPreferences.Edit();
            // For an absent key the editor is dropped without a commit, so nothing is written.
            if (!_sharedPreferences.Contains(key))
                return;
            editor.Remove(key);
            editor.Commit();
        }
    }

}
