/*
 * Runs the Azure data provider against a locally started management server whose in-memory state
 * the tests inspect, covering listing, starting, stopping, suspending and deleting cloud services
 * and virtual machines, downloading publish settings, and keeping Azure's error code on a failed
 * web site read. Each test starts its own server, registers core services and the XML HTTP client,
 * and uses a fresh self-signed certificate; Dispose stops the server and clears the variable.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using AzureManagement;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Elnono.AppFactory.Framework.Core.Http;
using Elnono.AppFactory.Framework.Core.Security;
using Elnono.MobileAzureManager;
using Elnono.MobileAzureManager.Core.AzureApi;
using Elnono.MobileAzureManager.Core.AzureApi.Dtos;
using Elnono.MobileAzureManager.Core.AzureApi.Messages;
using Elnono.MobileAzureManager.Core.Droid.Http;
using Elnono.MobileAzureManager.Core.Droid.RestApi;
using Elnono.MobileAzureManager.Core.Droid.Security;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.RestApi;
using MobileAzureManager.Tests.Core;
using Xunit;

namespace MobileAzureManager.Tests.Platform
{
    // The Service Management calls of the platform layer against the Azure stand-in (env MAM_SERVICE_URL).
    [Collection("Mvx")]
    public class AzureCommandsTests : IDisposable
    {
        /// <summary>
        /// Subscription id expected in the server's first subscription, which Deployment and the
        /// publish settings check rely on.
        /// </summary>
        private const string Sub = "11111111-1111-1111-1111-111111111111";
        private readonly AzureManagementServer _server = AzureManagementServer.Start();
        private readonly AzureRestApiDataProvider _provider;

        public AzureCommandsTests()
        {
            // Set before the provider is built, so its requests go to this test's server.
            Environment.SetEnvironmentVariable("MAM_SERVICE_URL", _server.BaseUrl);
            CoreServices.Register();
            Mvx.RegisterType<IHttpClient, XmlDroidHttpClient>();
            using var rsa = RSA.Create(2048);
            // A one-day self-signed 2048-bit RSA certificate, created fresh per test so nothing
            // depends on a stored certificate.
            var cert = new CertificateRequest("CN=Mam Test", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddDays(1));
            var certificates = Fake.Create<ICertificateManager>(out var fake);
            // Whatever name is asked for, the certificate manager hands back this same
            // certificate.
            fake.On("LoadCertFromStoreAsync", a => new DroidCertificate(cert));
            _provider = new AzureRestApiDataProvider(certificates, new MvxMessengerHub(), new MamLocalStorageProvider(new MemorySettings()));
        }

        public void Dispose()
        {
            _server.Dispose();
            Environment.SetEnvironmentVariable("MAM_SERVICE_URL", null);
        }

        /// <summary>
        /// Returns null when the cloud service has no deployment, which the delete check relies on;
        /// Single throws if the service name is unknown.
        /// </summary>
        private DeploymentState Deployment(string cloudService) =>
            _server.State.Subscriptions[0].CloudServices.Single(c => c.Name == cloudService).Deployments.SingleOrDefault();

        [Fact]
        public async Task CloudServicesAndMachines_AreListedStartedStoppedAndDeleted()
        {
            // A page size of one makes the listing span several pages, so both names only appear
            // if the provider reads them all.
            _server.State.PageSize = 1;
            var services = await _provider.GetCloudServicesListAsync(Sub);
            Assert.Equal(new[] { "webfarm", "buildagent" }, services.Select(s => s.Name));

            var vms = (await _provider.GetDeploymentsAsync(Sub, "webfarm")).Single().Instances;
            Assert.Equal(new[] { "web1", "web2" }, vms.Select(v => v.RoleInstanceName));
            Assert.Equal(PowerStatus.Started, vms[0].PowerStatus);

            // Each command is checked on the server state itself, not on a later read through the
            // provider.
            await _provider.ShutdownVirtualMachinesAsync(Sub, "webfarm", "webfarm", "web1");
            Assert.Equal("StoppedDeallocated", Deployment("webfarm").Roles[0].InstanceStatus);
            await _provider.StartVirtualMachinesAsync(Sub, "buildagent", "buildagent", "build1");
            Assert.Equal("Started", Deployment("buildagent").Roles[0].PowerState);
            await _provider.UpdateDeploymentStatus(Sub, "webfarm", DeploymentSlot.Production, DeploymentStatus.Suspended);
            Assert.Equal("Suspended", Deployment("webfarm").Status);

            Assert.True(await _provider.DeleteDeploymentAsync(Sub, "buildagent", "buildagent", false));
            Assert.Null(Deployment("buildagent"));
            Assert.True(await _provider.DeleteCloudServiceAsync(Sub, "webfarm"));
            Assert.DoesNotContain(_server.State.Subscriptions[0].CloudServices, c => c.Name == "webfarm");
        }

        [Fact]
        public async Task PublishSettings_AreDownloadedForTheSignedInUser()
        {
            var xml = await _provider.GetPublishSettings(new Uri(_server.BaseUrl + "PublishSettings/GetPublishSettings"));

            Assert.Contains("Id=\"" + Sub + "\"", xml);
        }

        [Fact]
        public async Task WebSiteError_KeepsTheAzureErrorCode()
        {
            var client = new DroidRestClient();
            client.DefaultRequestHeaders.AddCustomHeader("x-ms-version", Azure.ApiVersion);
            // Sends a raw read through the REST client, bypassing the provider, so the error body
            // reaches AzureResponseHelper as the server sent it.
            var response = await client.SendAsync(new RestRequest { Operation = RestOperation.Read, RequestUri = new Uri(_server.BaseUrl + Sub + "/services/webspaces/westeuropewebspace/sites/missing") }, CancellationToken.None);

            Assert.Equal(AzureErrorCode.NotFound, AzureResponseHelper.CreateAzureResponse<GetWebSiteResponse>(response).Error.ErrorCode);
        }
    }
}
