/*
 * Stores certificates as raw PFX bytes in an ICipherStorageService under a caller-chosen key and
 * rebuilds them as DroidCertificate wrappers on load. One async semaphore serializes import, load
 * and remove on the same instance. As a result, a load never runs while a save or removal is in
 * progress.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Security;
using Elnono.MobileAzureManager.Core.Droid.Services;

namespace Elnono.MobileAzureManager.Core.Droid.Security
{
    public class DroidCertificateManager : ICertificateManager
    {
        private readonly SemaphoreSlim _accessSemaphoreSlim = new SemaphoreSlim(1);
        private readonly ICipherStorageService _cipherStorageService;

        public DroidCertificateManager(ICipherStorageService cipherStorageService)
        {
            _cipherStorageService = cipherStorageService;
        }



        public async Task ImportCertFromPfxToStoreAsync(string pfx, string key)
        {
            Dalveno.Logger.LogVerbose("DroidCertificateManager: Importing certificate - key:'{0}'", key);
            // WaitAsync lets callers await the lock without blocking a thread.
            await _accessSemaphoreSlim.WaitAsync();
            try
            {
                // Invalid Base64 throws FormatException before anything is saved, and the finally
                // still releases the semaphore.
                var rawData = Convert.FromBase64String(pfx);
                await _cipherStorageService.SaveValueAsync(key, rawData);
            }
            finally
            {
                _accessSemaphoreSlim.Release();
            }
        }

        public async Task<ICertificate> LoadCertFromStoreAsync(string key)
        {
            Dalveno.Logger.LogVerbose("DroidCertificateManager: Loading certificate - key:'{0}'", key);
            await _accessSemaphoreSlim.WaitAsync();
            try
            {
                var rawKeyData = await _cipherStorageService.LoadValueAsync(key);

                Dalveno.Logger.LogInformation("DroidCertificateManager: Certificate for key {0} was {1}", key,
                    rawKeyData != null ? "found" : "not found");

                // A missing key yields null rather than an exception, so callers must check the
                // result for null.
                if (rawKeyData == null)
                    return null;

                // The bytes are loaded with no password, so only data that opens without one can
                // be rebuilt here.
                var certificate = new X509Certificate2(rawKeyData);

                return new DroidCertificate(certificate);
            }
            finally
            {
                _accessSemaphoreSlim.Release();
            }

        }

        public async Task RemoveCertFromStoreAsync(string key)
        {
            Dalveno.Logger.LogVerbose("DroidCertificateManager: Removing certificate - key:'{0}'", key);
            await _accessSemaphoreSlim.WaitAsync();
            try
            {
                await _cipherStorageService.RemoveValueAsync(key);
            }
            finally
            {
                _accessSemaphoreSlim.Release();
            }
        }
    }
}
