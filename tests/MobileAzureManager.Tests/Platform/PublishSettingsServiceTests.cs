/*
 * Runs the publish-settings import through a small test subclass and checks what it leaves behind:
 * the subscriptions kept in in-memory storage, the certificate installs recorded by a fake
 * certificate manager, and how many NewCertificateImportedMessage broadcasts were sent. The
 * constructor wires up these three observers, and xUnit builds a new instance for each test, so
 * every test starts with empty storage, an empty install list and a count of zero.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Elnono.AppFactory.Framework.Core.Security;
using Elnono.AppFactory.Framework.Core.Services;
using Elnono.MobileAzureManager;
using Elnono.MobileAzureManager.Core.Messages;
using MobileAzureManager.Tests.Core;
using Xunit;

namespace MobileAzureManager.Tests.Platform
{
    /// <summary>
    /// Tests in the "Mvx" collection do not run in parallel with each other, so the
    /// CoreServices.Register calls made by each constructor cannot overlap.
    /// </summary>
    [Collection("Mvx")]
    public class PublishSettingsServiceTests
    {
        /// <summary>
        /// Makes the protected ImportNewPublishSettingsAsync callable and passes in a fake message
        /// dialog service, so storage, certificates and messenger are left for the test to observe.
        /// </summary>
        private sealed class Importer : PublishSettingsService
        {
            public Importer(MamLocalStorageProvider storage, ICertificateManager certificates, IMvxMessenger messenger)
                : base(Fake.Create<IMessageDialogService>(out _), storage, certificates, messenger)
            {
            }

            public Task ImportAsync(string xml) => ImportNewPublishSettingsAsync(xml);
        }

        private readonly MamLocalStorageProvider _storage = new MamLocalStorageProvider(new MemorySettings());
        private readonly List<string> _installed = new List<string>();
        private readonly Importer _importer;
        private readonly object _token;
        /// <summary>
        /// Counts import broadcasts; each successful import in these tests sends exactly one.
        /// </summary>
        private int _imported;

        public PublishSettingsServiceTests()
        {
            CoreServices.Register();
            var messenger = new MvxMessengerHub();
            var certificates = Fake.Create<ICertificateManager>(out var fake);
            // Records each install as the second argument, then "=", then the first, which is the
            // form the expectations build from Key(pfx) and the pfx.
            fake.On("ImportCertFromPfxToStoreAsync", a => { _installed.Add(a[1] + "=" + a[0]); return null; });
            _importer = new Importer(_storage, certificates, messenger);
            // The token is kept in a field because the MvvmCross messenger holds subscriptions
            // weakly, and the counter could stop receiving messages if the token were collected.
            _token = messenger.Subscribe<NewCertificateImportedMessage>(m => _imported++);
        }

        // The store key of a certificate: the same number in every run (not string.GetHashCode, which differs per process).
        internal static string Key(string pfx) => "MAMCERT_" + BitConverter.ToInt32(SHA256.HashData(Encoding.UTF8.GetBytes(pfx)), 0);

        [Fact]
        public async Task SchemaOne_InstallsTheProfileCertificateOnce_ForEverySubscription()
        {
            // The middle Subscription has no Id and is skipped, so only s1 and s2 are stored, and
            // the profile-level certificate is installed once for each of them, giving two
            // identical entries.
            await _importer.ImportAsync("<?xml version=\"1.0\" encoding=\"utf-8\"?><PublishData><PublishProfile PublishMethod=\"AzureServiceManagementAPI\" ManagementCertificate=\"QUJD\">" +
                "<Subscription Id=\"s1\" Name=\"Dev\" /><Subscription Name=\"No id\" /><Subscription Id=\"s2\" Name=\"Test\" /></PublishProfile></PublishData>");

            var storage = _storage;
            Assert.Equal(new[] { "s1", "s2" }, storage.GetSubscriptionIds());
            Assert.Equal("Test", storage.GetSubscriptionName("s2"));
            Assert.Equal(new[] { Key("QUJD") + "=QUJD", Key("QUJD") + "=QUJD" }, _installed);
            Assert.Equal(Key("QUJD"), storage.LoadCertificateKeyForSubscription("s2"));
            // Two installs still produce a single broadcast for the whole import.
            Assert.Equal(1, _imported);
        }

        [Fact]
        public async Task SchemaTwo_InstallsEachSubscriptionsOwnCertificate()
        {
            // With SchemaVersion 2.0 the certificate is on each Subscription rather than on the
            // profile, so s1 and s2 install different certificates.
            await _importer.ImportAsync("<PublishData><PublishProfile SchemaVersion=\"2.0\" PublishMethod=\"AzureServiceManagementAPI\">" +
                "<Subscription ServiceManagementUrl=\"https://management.core.windows.net\" Id=\"s1\" Name=\"Dev\" ManagementCertificate=\"QUJD\" />" +
                "<Subscription ServiceManagementUrl=\"https://management.core.windows.net\" Id=\"s2\" Name=\"Test\" ManagementCertificate=\"REVG\" /></PublishProfile></PublishData>");

            var storage = _storage;
            Assert.Equal(new[] { "s1", "s2" }, storage.GetSubscriptionIds());
            Assert.Equal(new[] { Key("QUJD") + "=QUJD", Key("REVG") + "=REVG" }, _installed);
            Assert.Equal(Key("REVG"), storage.LoadCertificateKeyForSubscription("s2"));
            Assert.Equal(1, _imported);
        }

        [Fact]
        public async Task MissingPublishProfile_FailsTheImport()
        {
            // Without a PublishProfile element the import throws, and the test also checks that
            // nothing was stored and no message was sent.
            await Assert.ThrowsAsync<UnhandledException>(() => _importer.ImportAsync("<PublishData><Subscription Id=\"s1\" Name=\"Dev\" /></PublishData>"));
            Assert.Empty(_storage.GetSubscriptionIds());
            Assert.Equal(0, _imported);
        }
    }
}
