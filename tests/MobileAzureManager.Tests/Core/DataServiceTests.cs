/*
 * Exercises DataService over fake storage and cloud providers whose answers read and write the
 * test's own collections, so each test can check both what the service returns and what it stored.
 * Storage keeps locked subscription ids in _locked, VM-to-group tags in _tags and group names in
 * _groups. Storage lists the ids s1 and s2, and the cloud answers each with an active subscription
 * holding cloud service "cs", whose deployment d1 has web1 and web2. A real CachingService and
 * messenger hub are passed in, so cache age and GroupUpdatedMessage publishing are the service's
 * own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cirrious.MvvmCross.Plugins.Messenger;
using Elnono.MobileAzureManager.Core.Messages;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.Providers;
using Elnono.MobileAzureManager.Core.Services;
using Xunit;

namespace MobileAzureManager.Tests.Core
{
    [Collection("Mvx")]
    public class DataServiceTests
    {
        private readonly HashSet<string> _locked = new HashSet<string>();
        private readonly Dictionary<string, string> _tags = new Dictionary<string, string>();
        private readonly List<string> _groups = new List<string>();
        private readonly MvxMessengerHub _messenger = new MvxMessengerHub();
        private readonly CachingService _cache = new CachingService();
        private readonly Fake _cloud;
        private readonly IDataService _service;

        public DataServiceTests()
        {
            CoreServices.Register();
            var storage = Fake.Create<ILocalStorageProvider>(out var storageFake);
            // Each storage answer takes its first argument as the subscription id or VM key, and a
            // tag's group name as the second.
            storageFake.On("GetSubscriptionIds", a => new[] { "s1", "s2" })
                .On("IsSubscriptionLocked", a => _locked.Contains((string)a[0]))
                .On("LockSubscription", a => _locked.Add((string)a[0]))
                .On("UnlockSubscription", a => _locked.Remove((string)a[0]))
                .On("SaveCustomGroupTag", a => _tags[(string)a[0]] = (string)a[1])
                .On("RemoveCustomGroupTag", a => _tags.Remove((string)a[0]))
                .On("LoadCustomGroupTagForVirtualMachine", a => _tags.TryGetValue((string)a[0], out var tag) ? tag : null)
                .On("LoadAllCustomGroupTags", a => _groups.ToArray())
                .On("SaveCustomGroup", a => { _groups.Add((string)a[0]); return null; })
                .On("RemoveCustomGroup", a => _groups.Remove((string)a[0]));
            var cloud = Fake.Create<ICloudDataProvider>(out _cloud);
            _cloud.On("GetSubscriptionAsync", a => new Subscription { Id = (string)a[0], Name = "Sub " + a[0], Status = SubscriptionStatus.Active })
                .On("GetCloudServicesListAsync", a => new List<CloudService> { new CloudService((string)a[0]) { Name = "cs" } })
                .On("GetDeploymentsAsync", a => new List<Deployment>
                {
                    new Deployment { SubscriptionId = (string)a[0], CloudServiceName = (string)a[1], Name = "d1", PrivatId = "d1", Instances = new List<VirtualMachine> { Vm("web1"), Vm("web2") } }
                });
            // The purchase and publish-settings services are bare fakes that give only default
            // values.
            _service = new DataService(cloud, storage, Fake.Create<IExtendedPurchaseService>(out _), Fake.Create<IPublishSettingsService>(out _), _messenger, _cache);
        }

        private static VirtualMachine Vm(string name)
        {
            // Built with the same ids each time, so Vm(name).UniqueKey can seed _tags under the
            // key the service uses for the loaded machine.
            return new VirtualMachine { SubsriptionId = "s1", CloudServiceName = "cs", DeploymentPrivateId = "d1", RoleInstanceName = name };
        }

        private async Task<string[]> UnlockedIds()
        {
            // Sorted so the assertions don't depend on the order the service lists subscriptions.
            return (await _service.GetUnlockedSubscriptionsAsync()).Select(s => s.Id).OrderBy(id => id).ToArray();
        }

        [Fact]
        public async Task LockAndUnlock_HideTheSubscriptionAndKeepTheFlagInStorage()
        {
            await _service.LockSubscriptionsAsync("s1");

            Assert.Equal(new[] { "s1" }, _locked);
            Assert.Equal(new[] { "s2" }, await UnlockedIds());
            // A locked subscription is still listed by GetSubscriptionsAsync, only flagged
            // LockedFromUsage.
            Assert.True((await _service.GetSubscriptionsAsync()).Single(s => s.Id == "s1").LockedFromUsage);

            await _service.UnlockSubscriptionsAsync("s1");

            Assert.Empty(_locked);
            Assert.Equal(new[] { "s1", "s2" }, await UnlockedIds());
        }

        [Fact]
        public async Task Reload_AsksAzureOnlyForUnlockedSubscriptions_AndOnlyWhenTheCacheIsTooOld()
        {
            _locked.Add("s2");

            // s2 is locked, so only s1 is fetched from the cloud, and s2 becomes a placeholder
            // with Unknown status; the second, unforced read reuses the cache, so the count stays
            // 1.
            var all = await _service.GetSubscriptionsAsync();
            await _service.GetSubscriptionsAsync(refreshData: false);

            Assert.Equal(1, _cloud.Count("GetSubscriptionAsync"));
            var placeholder = all.Single(s => s.Id == "s2");
            Assert.True(placeholder.LockedFromUsage);
            Assert.Equal(SubscriptionStatus.Unknown, placeholder.Status);
            Assert.Equal("cs", all.Single(s => s.Id == "s1").CloudServices.Single().Name);

            // After 1.1 s an unforced read still takes the cache, and only the forced read
            // reloads, raising the count to 2.
            await Task.Delay(1100);
            await _service.GetSubscriptionsAsync(refreshData: false);
            Assert.Equal(1, _cloud.Count("GetSubscriptionAsync"));
            await _service.GetSubscriptionsAsync(refreshData: true);
            Assert.Equal(2, _cloud.Count("GetSubscriptionAsync"));
        }

        [Fact]
        public async Task GroupTags_AreSavedTrimmedAndReachCachedMachines_AndRemovingTheGroupClearsThem()
        {
            var updates = new List<GroupUpdatedMessage>();
            var token = _messenger.Subscribe<GroupUpdatedMessage>(updates.Add);
            var web1 = (await _service.GetVirtualMachinesAsync("s1", "cs")).Single(vm => vm.RoleInstanceName == "web1");

            // The name is trimmed to "web" before it is stored as a group and as web1's tag, and
            // the machine read again carries it.
            await _service.SaveVirtualMachineCustomGroupTag(" web ", web1);

            Assert.Equal(new[] { "web" }, _groups);
            Assert.Equal("web", _tags[web1.UniqueKey]);
            Assert.Equal("web", (await _service.GetVirtualMachineAsync("s1", "cs", "web1")).CustomGroupTag);
            Assert.Contains(updates, m => m.GroupTag == "web" && m.HasAddedItems);

            // Removing the group drops it from storage, clears web1's tag, and publishes a message
            // with removed items.
            await _service.RemoveGroup("web", web1);

            Assert.Empty(_groups);
            Assert.Empty(_tags);
            Assert.True(string.IsNullOrEmpty((await _service.GetVirtualMachineAsync("s1", "cs", "web1")).CustomGroupTag));
            Assert.Contains(updates, m => m.GroupTag == "web" && m.HasRemovedItems);
            // MvxMessengerHub holds subscriptions weakly by default, so the token is kept alive
            // until the messages have been checked.
            GC.KeepAlive(token);
        }

        [Fact]
        public async Task LoadedMachine_LosesStoredTagOfADeletedGroup()
        {
            _groups.Add("kept");
            // web2's tag names a group missing from _groups; loading removes that tag from storage
            // and gives web2 an empty tag, while web1 keeps "kept".
            _tags[Vm("web1").UniqueKey] = "kept";
            _tags[Vm("web2").UniqueKey] = "deleted";

            var machines = await _service.GetVirtualMachinesAsync("s1", "cs");

            Assert.Equal(new[] { "kept", string.Empty }, machines.OrderBy(vm => vm.RoleInstanceName).Select(vm => vm.CustomGroupTag));
            Assert.Equal(new[] { Vm("web1").UniqueKey }, _tags.Keys);
        }
    }
}
