/*
 * Starts and stops virtual machines and starts whole deployments by calling the data provider with
 * retries, then writing the new in-progress state into the cached deployment data. Virtual machine
 * requests are grouped by subscription, cloud service and deployment, so each group makes one
 * provider call and one cache update under the key "Deployments_{subscription}_{cloudService}".
 * When a group's deployment is not running, the deployment-level StartAsync is used instead of
 * starting the machines one by one. Local models get transitional statuses only after the provider
 * call has returned.
 */
namespace Elnono.MobileAzureManager.Core.Services
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;

	using Elnono.AppFactory.Framework.Core;
	using Elnono.AppFactory.Framework.Core.Diagnostics;
	using Elnono.MobileAzureManager.Core.Models;

	public partial class DataService : IDataService
	{
		public async Task StartAsync(VirtualMachine[] virtualMachines)
		{
			Dalveno.Logger.LogInformation("DataService.StartAsync => Starting {0} virtual machines", virtualMachines == null ? 0 : virtualMachines.Length);

			if (virtualMachines != null)
			{
				// Machines sharing a key such as "sub1;svcA;dep1" form one group, so three
				// machines in one deployment produce a single provider call.
				foreach (var group in virtualMachines.GroupBy(vm => vm.SubsriptionId + ";" + vm.CloudServiceName + ";" + vm.DeploymentName))
				{
					// Every member of a group shares subscription, service and deployment, so the
					// first one supplies those identifiers.
					var vm = group.First();

					Deployment deployment = await this.GetDeploymentAsync(vm.SubsriptionId, vm.CloudServiceName, vm.DeploymentPrivateId, refreshData: false);

					if (deployment.Status != DeploymentStatus.Running)
					{
						// If any instance is StoppedVM, the whole deployment restart needs
						// confirmation; declining skips this group and leaves its statuses
						// unchanged.
						if (deployment.Instances.Any(di => di.InstanceStatus == InstanceStatus.StoppedVM))
						{
							var add = await this.ConfirmDeploymentRestart(deployment.Name);
							if (!add)
							{
								continue;
							}
						}

						// The deployment-level start already writes its own instances to the
						// cache, so this group sets its statuses and moves on without its own
						// cache update.
						await this.StartAsync(deployment);

						foreach (var di in group)
						{
							di.PowerStatus = PowerStatus.Starting;
							di.InstanceStatus = InstanceStatus.StartingVM;
						}

						continue;
					}

					// Only a running deployment reaches this point, so the selected role instances
					// are started directly.
					string[] instances = group.Select(i => i.RoleInstanceName).ToArray();
					if (instances.Length > 0)
					{
						await Invoker.InvokeRepeatOnException(
							this._dataProvider.StartVirtualMachinesAsync,
							vm.SubsriptionId,
							vm.CloudServiceName,
							vm.DeploymentName,
							instances,
							RepeatOnExceptionMaxTries,
							RepeatOnExceptionPauseTime,
							RepeatOnExceptionEvaluationCallback);
					}

					var list = group.ToList();
					string cacheKey = string.Format("Deployments_{0}_{1}", vm.SubsriptionId, vm.CloudServiceName);
					foreach (var di in group)
					{
						di.PowerStatus = PowerStatus.Starting;
						di.InstanceStatus = InstanceStatus.StartingVM;
					}

					// SyncVirtualMachinesInCache receives the group's machines, already marked as
					// starting, to merge into the cached entry.
					await this._cachingService.UpdateValueBlockedAsync(cacheKey, this.SyncVirtualMachinesInCache, list);
				}
			}
		}

		public async Task StopAsync(VirtualMachine[] virtualMachines)
		{
			if (virtualMachines != null)
			{
				Dalveno.Logger.LogInformation("DataService.StopAsync => Stopping {0} virtual machines", virtualMachines.Length);

				foreach (var group in virtualMachines.GroupBy(vm => vm.SubsriptionId + ";" + vm.CloudServiceName + ";" + vm.DeploymentName))
				{
					var vm = group.First();

					string[] names = group.Select(i => i.RoleInstanceName).ToArray();
					var list = group.ToList();
					string cacheKey = string.Format("Deployments_{0}_{1}", vm.SubsriptionId, vm.CloudServiceName);

					await Invoker.InvokeRepeatOnException(
						this._dataProvider.ShutdownVirtualMachinesAsync,
						vm.SubsriptionId,
						vm.CloudServiceName,
						vm.DeploymentName,
						names,
						RepeatOnExceptionMaxTries,
						RepeatOnExceptionPauseTime,
						RepeatOnExceptionEvaluationCallback);

					foreach (var di in group)
					{
						di.PowerStatus = PowerStatus.Stopping;
						di.InstanceStatus = InstanceStatus.StoppingVM;
						// A stopping machine has its price set to zero before the cache is
						// updated.
						di.Price = 0d;
					}

					await this._cachingService.UpdateValueBlockedAsync(cacheKey, this.SyncVirtualMachinesInCache, list);
				}
			}
		}

		public async Task StartAsync(params Deployment[] deployments)
		{
			Dalveno.Logger.LogInformation("DataService.StartAsync => Starting {0} deployment(s)", deployments == null ? 0 : deployments.Length);

			if (deployments != null)
			{
				foreach (var deployment in deployments)
				{
					// ToPrivateData wraps the identifier before it is logged.
					Dalveno.Logger.LogInformation("DataService.StartAsync => Starting deployment (cloud service) '{0}'", deployment.PrivatId.ToPrivateData());

					await Invoker.InvokeRepeatOnException(
						this._dataProvider.UpdateDeploymentStatus,
						deployment.SubscriptionId,
						deployment.CloudServiceName,
						deployment.Slot,
						DeploymentStatus.Running,
						RepeatOnExceptionMaxTries,
						RepeatOnExceptionPauseTime,
						RepeatOnExceptionEvaluationCallback);

					string cacheKey = string.Format("Deployments_{0}_{1}", deployment.SubscriptionId, deployment.CloudServiceName);
					// The deployment is marked Starting and Locked before the cache write, so the
					// cached copy shows the transition.
					deployment.Status = DeploymentStatus.Starting;
					deployment.Locked = true;
					await this._cachingService.UpdateValueBlockedAsync(cacheKey, SyncDeploymentInCache, deployment);

					var roleInstances = new List<string>();
					foreach (var vm in deployment.Instances)
					{
						// Only deallocated instances with a name are started explicitly, but every
						// instance is marked as starting below.
						if (vm.InstanceStatus == InstanceStatus.StoppedDeallocated && !string.IsNullOrEmpty(vm.RoleInstanceName))
						{
							roleInstances.Add(vm.RoleInstanceName);
						}

						vm.PowerStatus = PowerStatus.Starting;
						vm.InstanceStatus = InstanceStatus.StartingVM;
					}

					// This is dereferenced only when roleInstances is non-empty, which requires at
					// least one instance, so it cannot be null there.
					var vmWithData = deployment.Instances.FirstOrDefault();
					if (roleInstances.Count > 0)
					{
						await Invoker.InvokeRepeatOnException(
							this._dataProvider.StartVirtualMachinesAsync,
							vmWithData.SubsriptionId,
							vmWithData.CloudServiceName,
							vmWithData.DeploymentName,
							roleInstances.ToArray(),
							RepeatOnExceptionMaxTries,
							RepeatOnExceptionPauseTime,
							RepeatOnExceptionEvaluationCallback);
					}

					// The instance statuses set in the loop are written to the cache whether or
					// not any machine was started.
					await this._cachingService.UpdateValueBlockedAsync(cacheKey, this.SyncVirtualMachinesInCache, deployment.Instances);
				}
			}
		}
	}
}
