/*
 * Async contract for subscriptions, virtual machines and deployments, plus VM grouping,
 * descriptions, subscription locks and publish settings. Getters take refreshData defaulting to
 * false, so a caller must pass true explicitly to ask for a refresh. Batch actions take params
 * arrays, so one item, several or none can be passed, and StartAsync and StopAsync each have one
 * overload for VirtualMachine arrays and one for Deployment arrays.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Elnono.MobileAzureManager.Core.Models;

namespace Elnono.MobileAzureManager.Core.Services
{
    public interface IDataService
    {
        Task<IList<Subscription>> GetSubscriptionsAsync(bool refreshData = false);
        Task<IList<Subscription>> GetUnlockedSubscriptionsAsync(bool refreshData = false);
        Task RemoveSubscriptionsAsync(params Subscription[] subscriptions);

        Task<IList<VirtualMachine>> GetVirtualMachinesAsync(string subscriptionId, string cloudServiceName, bool refreshData = false);
        Task<VirtualMachine> GetVirtualMachineAsync(string subscriptionId, string cloudServiceName, string virtualMachineName, bool refreshData = false);

        Task<Deployment> GetDeploymentAsync(string subscriptionId, string cloudServiceName, string privateId, bool refreshData = false);
        Task<IList<Deployment>> GetDeploymentsAsync(string subscriptionId, string cloudServiceName, bool refreshData = false);
        Task StartAsync(params VirtualMachine[] virtualMachines);
        Task StartAsync(params Deployment[] deployments);
        Task StopAsync(params VirtualMachine[] virtualMachines);
        Task StopAsync(params Deployment[] deployments);

        Task SaveNewDescription(VirtualMachine virtualMachine);

        Task<VirtualMachineGrouping> LoadVirtualMachineGroupAttribute();
        Task SaveVirtualMachineGroupAttribute(VirtualMachineGrouping grouping);
        /// <summary>
        /// groupTag here and keepHarddisks below come before the params array because C# requires a
        /// params parameter to be last.
        /// </summary>
        Task SaveVirtualMachineCustomGroupTag(string groupTag, params VirtualMachine[] instances);
        Task<IList<string>> GetAllGroupsAsync();
        Task CreateGroup(string groupTag);
        Task RemoveGroup(string groupTag, params VirtualMachine[] instances);
        Task RemoveFromGroup(params VirtualMachine[] instances);

        Task DeleteVirtualMachineAsync(bool keepHarddisks, params VirtualMachine[] virtualMachines);

        Task DeleteCloudServicesAsync(params Deployment[] deployments);

        Task LockSubscriptionsAsync(params string[] subscriptionIds);
        Task UnlockSubscriptionsAsync(params string[] subscriptionIds);

        Task<string> GetPublishSettings(System.Uri uri);
    }
}
