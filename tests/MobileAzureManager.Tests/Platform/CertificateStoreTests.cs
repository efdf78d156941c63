/*
 * Checks that a management certificate imported from a base-64 PFX is stored encrypted in the
 * device data folder under its alias, can be loaded with its private key by a fresh certificate
 * manager, and is gone after removal.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Elnono.MobileAzureManager.Core.Droid.Security;
using Elnono.MobileAzureManager.Core.Droid.Services;
using Xunit;

namespace MobileAzureManager.Tests.Platform
{
    [Collection("Mvx")]
    public class CertificateStoreTests
    {
        [Fact]
        public async Task ManagementCertificate_RoundTripsEncryptedThroughTheKeyStore()
        {
            using var scope = new PlatformScope();
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=Mam Test", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var original = request.CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddDays(1));
            var pfx = Convert.ToBase64String(original.Export(X509ContentType.Pkcs12));

            await new DroidCertificateManager(new DroidCipherStorageService()).ImportCertFromPfxToStoreAsync(pfx, "MAMCERT_1");

            // All pin.dat files, in any subfolder, are read together so the check does not depend
            // on how the storage splits them.
            var stored = string.Concat(Directory.GetFiles(scope.DataFolder, "pin.dat*", SearchOption.AllDirectories).Select(File.ReadAllText));
            Assert.Contains("MAMCERT_1", stored);
            // The first 40 characters of the base-64 PFX must not appear, showing the certificate
            // is not kept in readable form.
            Assert.DoesNotContain(pfx.Substring(0, 40), stored);

            // A new service, as after a restart of the app, finds the same key pair.
            var manager = new DroidCertificateManager(new DroidCipherStorageService());
            var loaded = (X509Certificate2)(await manager.LoadCertFromStoreAsync("MAMCERT_1")).Original;
            Assert.Equal(original.Thumbprint, loaded.Thumbprint);
            Assert.True(loaded.HasPrivateKey);

            await manager.RemoveCertFromStoreAsync("MAMCERT_1");
            Assert.Null(await manager.LoadCertFromStoreAsync("MAMCERT_1"));
        }
    }
}
