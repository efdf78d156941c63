/*
 * Async contract for Azure cloud-service work keyed by subscription ID and cloud-service name. The
 * VM start and shutdown methods take role instance names as a params array, so one call can act on
 * several instances of one deployment. The three delete methods report success as a bool, and the
 * VM and deployment deletes let the caller keep the hard disks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elnono.MobileAzureManager.Core.AzureApi.Dtos;
using Elnono.MobileAzureManager.Core.Models;

namespace Elnono.MobileAzureManager.Core.Providers
{
    public interface ICloudDataProvider
    {
        Task<Subscription> GetSubscriptionAsync(string subscriptionId);
        Task<IList<Deployment>> GetDeploymentsAsync(string subscriptionId, string cloudServiceName);
        Task StartVirtualMachinesAsync(string subscriptionId, string cloudServiceName, string deploymentName, params string[] roleInstanceNames);
        Task ShutdownVirtualMachinesAsync(string subscriptionId, string cloudServiceName, string deploymentName, params string[] roleInstanceNames);
        Task<IList<CloudService>> GetCloudServicesListAsync(string subscriptionId);
        Task UpdateDeploymentStatus(string subscriptionId, string cloudServiceName, DeploymentSlot slot, DeploymentStatus status);
        Task<bool> DeleteVirtualMachineAsync(string subscriptionId, string cloudServiceName, string deploymentName, string roleName, bool keepHarddisks);
        Task<bool> DeleteDeploymentAsync(string subscriptionId, string cloudServiceName, string deploymentName, bool keepHarddisks);
        Task<bool> DeleteCloudServiceAsync(string subscriptionId, string cloudServiceName);
        Task<string> GetPublishSettings(Uri uri);
    }
}
