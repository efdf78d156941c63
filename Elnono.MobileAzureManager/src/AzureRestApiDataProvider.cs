/*
 * Performs Azure management operations for a subscription: reading it, listing cloud services and
 * deployments, starting and shutting down virtual machines, updating deployment status, and
 * deleting virtual machines, deployments and cloud services. Each public operation logs, gets an
 * HTTP client for the subscription from GetClientForSubscriptionAsync, and passes it to a static
 * command class that does the request. Clients carry the subscription's client certificate and are
 * cached by subscription id. A semaphore guards client creation and cache clearing, and a
 * certificate-removed message empties the cache. Publish settings are fetched with a new, uncached
 * client.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Org.Apache.Http;
using Org.Apache.Http.Client;
using Org.Apache.Http.Client.Methods;
using Org.Apache.Http.Conn.Ssl;
using Org.Apache.Http.Cookie;
using Org.Apache.Http.Impl.Client;
using Org.Apache.Http.Message;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Elnono.AppFactory.Framework.Core.Security;
using Elnono.AppFactory.Framework.Core.Http;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Elnono.MobileAzureManager.AzureCommands;
using Elnono.MobileAzureManager.Core.Messages;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.Providers;
using System.Security.Cryptography;
using Elnono.AppFactory.Framework.Core.Diagnostics;

namespace Elnono.MobileAzureManager
{
	public class AzureRestApiDataProvider : ICloudDataProvider
    {
		/// <summary>
		/// Initial count 1, so only one caller at a time can build a client or clear the cache. The
		/// first cache lookup in GetClientForSubscriptionAsync does not wait on it.
		/// </summary>
		private readonly SemaphoreSlim _clientsSemaphore = new SemaphoreSlim(1);
		readonly ICertificateManager _certificateManager;
		readonly ILocalStorageProvider _localStorageProvider;

		/// <summary>
		/// Keyed by subscription id. Entries stay until InvalidateClientCache clears the whole
		/// dictionary.
		/// </summary>
		readonly IDictionary<string, IHttpClient> _clients = new ConcurrentDictionary<string, IHttpClient> ();
		/// <summary>
		/// Kept in a field because MvvmCross messenger subscriptions are held weakly by default, so
		/// the subscription lasts only while its token is referenced.
		/// </summary>
		MvxSubscriptionToken _certRemovedToken;

		public AzureRestApiDataProvider(ICertificateManager certificateManager,
			IMvxMessenger messenger, ILocalStorageProvider localStorageProvider)
		{
			_certificateManager = certificateManager;
			_localStorageProvider = localStorageProvider;

			_certRemovedToken = messenger.Subscribe<CertificateGotRemovedMessage>(
				InvalidateClientCache);
		}

		/// <summary>
		/// async void because it is a messenger callback. It waits on the semaphore so the clear
		/// cannot interleave with a client being built and added. All clients are dropped, whatever
		/// certificate was removed, so the next call for any subscription reloads its certificate.
		/// </summary>
		async void InvalidateClientCache(CertificateGotRemovedMessage obj)
		{
			await _clientsSemaphore.WaitAsync();
			try
			{
				_clients.Clear();
			}
			finally
			{
				_clientsSemaphore.Release();
			}
		}

		public async Task<Subscription> GetSubscriptionAsync(string subscriptionId)
		{
			Dalveno.Logger.LogVerbose("AzureRestApiDataProvider: Get subscription '{0}'.",
				subscriptionId.ToPrivateData());

			var client = await GetClientForSubscriptionAsync(subscriptionId);
			var subscription = await GetSubscriptionCommand.ExecuteAsync (client, subscriptionId);
			return subscription;
		}

		public async Task StartVirtualMachinesAsync(string subscriptionId, string cloudServiceName, 
			string deploymentName, params string[] roleInstanceNames)
		{
			// A null roleInstanceNames is logged as 0 but is still passed to the command
			// unchanged.
			Dalveno.Logger.LogInformation("AzureRestApiDataProvider.StartVirtualMachinesAsync => Starting {0} virtual machines",
				roleInstanceNames == null ? 0 : roleInstanceNames.Length);

			var client = await GetClientForSubscriptionAsync (subscriptionId);
			await StartVirtualMachineCommand.ExecuteAsync (client, subscriptionId, 
				cloudServiceName, deploymentName, roleInstanceNames);
		}

		public async Task ShutdownVirtualMachinesAsync(string subscriptionId, string cloudServiceName, 
			string deploymentName, params string[] roleInstanceNames)
		{
			Dalveno.Logger.LogInformation("AzureRestApiDataProvider.ShutdownVirtualMachinesAsync => Shutting down {0} virtual machines",
				roleInstanceNames == null ? 0 : roleInstanceNames.Length);

			var azureClient = await GetClientForSubscriptionAsync(subscriptionId);
			await ShutdownVirtualMachineCommand.ExecuteAsync(azureClient, subscriptionId, 
				cloudServiceName, deploymentName, roleInstanceNames);
		}

		public async Task<IList<Deployment>> GetDeploymentsAsync(string subscriptionId, string cloudServiceName)
		{
			Dalveno.Logger.LogVerbose("AzureRestApiDataProvider: GetCloudServiceAsync => subscription '{0}', cloud service name '{1}'.",
				subscriptionId.ToPrivateData(), cloudServiceName.ToPrivateData());

			var client = await GetClientForSubscriptionAsync(subscriptionId);
			var deployments = await GetDeploymentsCommand.ExecuteAsync (client, subscriptionId, cloudServiceName);
			return deployments;
		}

        public async Task<IList<CloudService>> GetCloudServicesListAsync(string subscriptionId)
        { 
			Dalveno.Logger.LogVerbose("AzureRestApiDataProvider: List cloud services for subscription '{0}'.",
				subscriptionId.ToPrivateData());

			var client = await GetClientForSubscriptionAsync(subscriptionId);
			var cloudServices = await GetCloudServicesCommand.ExecuteAsync (client, subscriptionId);
			return cloudServices;
        }

        public async Task UpdateDeploymentStatus(string subscriptionId, string cloudServiceName,
			DeploymentSlot slot, DeploymentStatus status)
        { 
			Dalveno.Logger.LogVerbose("AzureRestApiDataProvider: List cloud services for subscription '{0}'.",
				subscriptionId.ToPrivateData());

			var client = await GetClientForSubscriptionAsync(subscriptionId);
			await UpdateDeploymentStatusCommand.ExecuteAsync (client, subscriptionId, cloudServiceName, slot, status);
        }

		/// <summary>
		/// Returns the command's bool as is. keepHarddisks defaults to false and is forwarded to
		/// the command.
		/// </summary>
		public async Task<bool> DeleteVirtualMachineAsync(string subscriptionId, 
			string cloudServiceName, string deploymentName, string roleName, bool keepHarddisks = false)
		{
			Dalveno.Logger.LogVerbose("AzureRestApiDataProvider: DeleteVirtualMachineAsync - Removing virtual machine '{0}' from cloudservice '{1}'.", 
				deploymentName, cloudServiceName);

			var client = await GetClientForSubscriptionAsync (subscriptionId);
			return await DeleteVirtualMachineCommand.ExecuteAsync(client, 
				subscriptionId, cloudServiceName, deploymentName,
				roleName, keepHarddisks);
		}

		public async Task<bool> DeleteDeploymentAsync(string subscriptionId,
			string cloudServiceName, string deploymentName, bool keepHarddisks = false)
		{
			Dalveno.Logger.LogVerbose("AzureRestApiDataProvider: DeleteVirtualMachineAsync - Removing virtual machine '{0}' from cloudservice '{1}'.",
				deploymentName, cloudServiceName);
			
			var client = await GetClientForSubscriptionAsync (subscriptionId);
			return await DeleteDeploymentCommand.ExecuteAsync(client, 
				subscriptionId, cloudServiceName, deploymentName,
				keepHarddisks);
		}

		public async Task<bool> DeleteCloudServiceAsync(string subscriptionId,
			string cloudServiceName)
		{
			Dalveno.Logger.LogVerbose("AzureRestApiDataProvider: DeleteCloudServiceAsync - Removing Cloud Service '{0}' from subscription '{1}'.",
				cloudServiceName, subscriptionId);

			var client = await GetClientForSubscriptionAsync (subscriptionId);
			return await DeleteCloudServiceCommand.ExecuteAsync(client, 
				subscriptionId, cloudServiceName);
		}

		/// <summary>
		/// Uses a new client with no client certificate and no version header. The client is not
		/// added to the cache, so each call builds its own.
		/// </summary>
		public async Task<string> GetPublishSettings(Uri uri)
		{
			var httpClient = GetNewClient ();
			return await GetPublishSettingsCommand.ExecuteAsync (httpClient, uri);
		}

		IHttpClient GetNewClient()
		{
			// The 30-second timeout matches the one set on certificate-bound clients.
			return new MobileAzureManager.Core.Droid.Http.XmlDroidHttpClient { Timeout = TimeSpan.FromSeconds(30) };
		}

		/// <summary>
		/// Double-checked lookup: a cached client is returned without waiting; otherwise the
		/// semaphore is taken and the cache checked again before a client is built.
		/// </summary>
		async Task<IHttpClient> GetClientForSubscriptionAsync(string subscriptionId)
		{
			IHttpClient httpClient;
			if (_clients.TryGetValue (subscriptionId, out httpClient)) {
				// It's there already, first chance escape
				Dalveno.Logger.LogVerbose("AzureRestApiDataProvider: GetClientForSubscriptionAsync('{0}') - Found client in list, first chance",
					subscriptionId.ToPrivateData());

				return httpClient;
			}

			// While this caller waited, another may have built and cached the same subscription's
			// client, hence the second lookup inside the lock.
			await _clientsSemaphore.WaitAsync ();
			try {
				if (_clients.TryGetValue (subscriptionId, out httpClient)) {
					// It's there already, second chance escape
					Dalveno.Logger.LogVerbose("AzureRestApiDataProvider: GetClientForSubscriptionAsync - Found client in list, second chance");
					return httpClient;
				}

				// The client comes from the Mvx container and is configured below before being
				// cached.
				httpClient = Mvx.Resolve<IHttpClient> ();

				// Get the Cert Key name
				var certificateKey = _localStorageProvider.LoadCertificateKeyForSubscription (subscriptionId);
                // Mostly for backward compatibility: subscription id as alias
				if (string.IsNullOrEmpty (certificateKey)) {
                    // With no stored key, the subscription id itself becomes the certificate key
                    // and is saved. For example, subscription "abc" with nothing stored loads the
                    // certificate under "abc", and later calls read "abc" back from storage.
                    certificateKey = subscriptionId;
                    _localStorageProvider.SaveCertificateKeyForSubscription (subscriptionId, certificateKey);
                    Dalveno.Logger.LogVerbose("AzureRestApiDataProvider: GetClientForSubscriptionAsync - Updated certificate key of subscription '{0}' to key '{1}'!",
						subscriptionId.ToPrivateData(), certificateKey.ToPrivateData());
				}

				// A missing certificate throws CertificateException with NotFound. Nothing is
				// cached in that case, so the next call for this subscription tries the lookup
				// again.
				var cert = await _certificateManager.LoadCertFromStoreAsync (certificateKey);
				if (cert == null) {
					Dalveno.Logger.LogWarning("AzureRestApiDataProvider: GetClientForSubscriptionAsync - Cert was null!");
					throw new CertificateException (CertificateFailure.NotFound, null);
				}

				httpClient.ClientCertificate = cert;
				// Every request from this client carries x-ms-version 2014-05-01.
				httpClient.DefaultRequestHeaders.AddCustomHeader("x-ms-version", "2014-05-01");
				httpClient.Timeout = TimeSpan.FromSeconds(30);
				// Add throws on a duplicate key. The second lookup under the semaphore, with
				// clearing also under the semaphore, means the key is absent when this runs.
				_clients.Add (subscriptionId, httpClient);

				return httpClient;
			} finally {
				// Released in finally so a thrown CertificateException or a failed load does not
				// leave the semaphore held and block all later callers.
				_clientsSemaphore.Release ();
			}
		}
    }
}
