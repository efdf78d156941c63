/*
 * Persists string settings in the Android application's default shared preferences. Each call
 * holds a one-slot semaphore, so Save, Load and Remove on the same instance never overlap. Writes
 * go through an editor and are committed synchronously before the semaphore is released.
 */
using System;
using System.Threading;
using Android.Content;
using Android.Preferences;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using Elnono.AppFactory.Framework.Core.Provider;

namespace Elnono.MobileAzureManager.Core.Droid.Provider
{
    public class MamDroidSettingsProvider : ISettingsProvider
    {
        /// <summary>
        /// A count of one makes this a mutex, and Wait blocks the calling thread rather than
        /// awaiting.
        /// </summary>
        private readonly SemaphoreSlim _accessSemaphore = new SemaphoreSlim(1);
        /// <summary>
        /// This is resolved when the provider is constructed, so IMvxAndroidGlobals must already be
        /// registered with Mvx by then.
        /// </summary>
        private readonly ISharedPreferences _sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext);

        public void Save(string key, string value)
        {
            _accessSemaphore.Wait();
            try
            {
                var editor = _sharedPreferences.Edit();
                editor.PutString(key, value);
                editor.Commit();
            }
            finally
            {
                _accessSemaphore.Release();
            }
        }

        public string Load(string key)
        {
            _accessSemaphore.Wait();
            try
            {
                // The key check sits inside the try, so the finally still releases the semaphore
                // when the exception is thrown.
                if (string.IsNullOrEmpty(key))
                {
                    Dalveno.Logger.LogWarning("DroidSettingsProvider: Tried to load settings for a null key.");
                    throw new ArgumentException("Key must have a value","key");
                }
                // A missing key yields string.Empty, so callers cannot tell an absent setting from
                // one saved as an empty string.
                var loaded = _sharedPreferences.GetString(key, string.Empty);
                return loaded;
            }
            finally
            {
                _accessSemaphore.Release();
            }
        }

        public void Remove(string key)
        {
            _accessSemaphore.Wait();
            try
            {
                if (string.IsNullOrEmpty(key))
                {
                    Dalveno.Logger.LogWarning("DroidSettingsProvider: Tried to load settings for a null key.");
                    throw new ArgumentException("Key must have a value", "key");
                }

                var editor = _sharedPreferences.Edit();

                // Removing a key that is not stored returns without committing anything.
                if (!_sharedPreferences.Contains(key))
                    return;

                editor.Remove(key);
                editor.Commit();
            }
            finally
            {
                _accessSemaphore.Release();
            }
        }
    }
}
