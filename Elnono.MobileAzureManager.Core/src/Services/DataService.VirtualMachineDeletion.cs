/*
 * Deletes a batch of virtual machines. For each machine it picks one of two paths: remove just its
 * role when the deployment holds several instances, or delete the whole deployment when the
 * machine is its only instance. Deployments are looked up through a list built during the call and
 * filled on demand by GetDeploymentsAsync. Both delete helpers retry the provider call through
 * Invoker.InvokeRepeatOnException. Successes leave the in-memory deployment and the cache, and the
 * "Subscriptions" entry is invalidated. After a short pause, all failures are reported together in
 * one exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cirrious.MvvmCross.Plugins.Messenger;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Elnono.MobileAzureManager.Core.ErrorHandling;
using Elnono.MobileAzureManager.Core.Messages;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.Providers;
using Newtonsoft.Json;

namespace Elnono.MobileAzureManager.Core.Services
{
    public partial class DataService : IDataService
    {
        /// <summary>
        /// An empty array skips the loop but still invalidates the cache and waits, then returns
        /// without throwing.
        /// </summary>
        public async Task DeleteVirtualMachineAsync(bool keepHarddisks, params VirtualMachine[] virtualMachines)
        {
            Dalveno.Logger.LogVerbose("DataService: DeleteVirtualMachineAsync");

            var deletedVMs = new List<VirtualMachine>();
            var failedToDeleteVMs = new List<VirtualMachine>();
            // This list is shared by every machine in this call, so machines in the same cloud
            // service trigger at most one deployment load between them.
            var tempDeploymentCache = new List<Deployment>();

            foreach (var virtualMachine in virtualMachines)
            {
                var deployment = await this.GetDeploymentsForDeleteVirtualMachineAsync(tempDeploymentCache, virtualMachine);
                if (deployment == null)
                {
                    failedToDeleteVMs.Add(virtualMachine);
                    continue;
                }

                var success = false;

                // With a count of zero, or a single instance whose key differs from this machine,
                // neither branch runs and the machine is counted as failed.
                if (deployment.Instances.Count > 1)
                {
                    success = await this.DeleteVirtualMachineFromDeployment(keepHarddisks, virtualMachine);
                }
                else if (deployment.Instances.Count == 1 && deployment.Instances[0].UniqueKey == virtualMachine.UniqueKey)
                {
                    try
                    {
                        success = await this.DeleteDeploymentAsync(keepHarddisks, virtualMachine);
                    }
                    catch (ConfigurationException e)
                    {
                        // Only a 404 (which the HTTP client throws as ConfigurationFailure.NotFound) is
                        // swallowed and counted as a failure; any other error escapes and skips the
                        // cache updates below for machines already deleted.
                        if (e.Failure == ConfigurationFailure.NotFound)
                        {
                            //  Deployment not found. It could have been taken down manually or other means. Continue.
                            success = false;
                        }
                        else
                        {
                            throw;
                        }
                    }

                }

                if (success)
                {
                    // Shrinking the cached instance list changes the choice for later machines.
                    // For a deployment with two machines that are both being deleted, the first
                    // sees a count of 2 and only its role is removed. The second then sees a count
                    // of 1 matching itself, so the whole deployment is deleted.
                    deployment.Instances.Remove(deployment.Instances.FirstOrDefault(d => d.UniqueKey == virtualMachine.UniqueKey));
                    deletedVMs.Add(virtualMachine);
                }
                else
                {
                    failedToDeleteVMs.Add(virtualMachine);
                }
            }

            // Only machines that were actually deleted are removed from the cache, so failed ones
            // stay visible.
            await RemoveVirtualMachinesFromCache(deletedVMs);

            await _cachingService.InvalidateAsync("Subscriptions");

            Dalveno.Logger.LogVerbose("DataService: DeleteVirtualMachineAsync - Waiting 1,5 seconds to give azure a chance to catch up...");
            // The pause happens before any failure is thrown, so callers still wait even when some
            // deletions failed.
            await Task.Delay(1500);

            if (failedToDeleteVMs.Any())
            {
                // The exception carries only the failed machines; the successful ones have already
                // been cleared from the cache above.
                throw new VirtualMachinesDeleteFailedException(failedToDeleteVMs.ToArray());
            }
        }

        private async Task<Deployment> GetDeploymentsForDeleteVirtualMachineAsync(List<Deployment> tempDeploymentCache, VirtualMachine virtualMachine)
        {
            // Deployments are matched by PrivatId. A miss loads every deployment of the machine's
            // cloud service and searches again, and null is returned if it is still absent.
            var deployment = tempDeploymentCache.FirstOrDefault(d => d.PrivatId == virtualMachine.DeploymentPrivateId);
            if (deployment == null)
            {
                var loadedDeployments = await GetDeploymentsAsync(virtualMachine.SubsriptionId, virtualMachine.CloudServiceName, false);

                tempDeploymentCache.AddRange(loadedDeployments);

                deployment = tempDeploymentCache.FirstOrDefault(d => d.PrivatId == virtualMachine.DeploymentPrivateId);
            }

            return deployment;
        }

        private async Task<bool> DeleteVirtualMachineFromDeployment(bool keepHarddisks, VirtualMachine virtualMachine)
        {
            var success = false;

            // success is assigned inside the retried lambda, so the value returned is the one set
            // by the last attempt that ran.
            await Invoker.InvokeRepeatOnException(async () =>
            {
                //  This will delete just the cloud service instance, not the whole deployment.
                success = await _dataProvider.DeleteVirtualMachineAsync(
                    virtualMachine.SubsriptionId,
                    virtualMachine.CloudServiceName,
                    virtualMachine.DeploymentName,
                    virtualMachine.RoleName,
                    keepHarddisks);

                if (success)
                {
                    //  Add deletedVm to the permanent collection of all vm's in this session that have been deleted
                    //  to ensure that delete is only attempted once and also during other resfresh operations
                    //  the vm is not displayed.
                    this._deletedVMs.Add(virtualMachine.UniqueKey);
                }
            }, retries: RepeatOnExceptionMaxTries, pauseTime: RepeatOnExceptionPauseTime,
            evaluationCallback: RepeatOnExceptionEvaluationCallback);


            return success;
        }

        ///   <summary>
        ///   Deletes the deployment the virtual machine belongs to.
        ///   </summary>
        ///   <param name="virtualMachine">Virtual Machine. Needs at least SubscriptionId, CloudServiceName, DeploymentName and DeploymentPrivateId set to work.</param>
        private async Task<bool> DeleteDeploymentAsync(bool keepHarddisks, VirtualMachine virtualMachine)
        {
            var success = false;

            await Invoker.InvokeRepeatOnException(async () =>
            {
                success = await _dataProvider.DeleteDeploymentAsync(
                    virtualMachine.SubsriptionId,
                    virtualMachine.CloudServiceName,
                    virtualMachine.DeploymentName,
                    keepHarddisks);

            }, retries: RepeatOnExceptionMaxTries, pauseTime: RepeatOnExceptionPauseTime,
            evaluationCallback: RepeatOnExceptionEvaluationCallback);

            // The cache entry is removed and the message is published only after a successful
            // delete. The message's deployment carries just the PrivatId, taken from the machine.
            if (success)
            {
                await RemoveDeploymentFromCache(virtualMachine.SubsriptionId, virtualMachine.CloudServiceName);

                _mvxMessenger.Publish(new DeploymentRemovedMessage(this, new Deployment { PrivatId = virtualMachine.DeploymentPrivateId }));
            }

            return success;
        }
    }
}
