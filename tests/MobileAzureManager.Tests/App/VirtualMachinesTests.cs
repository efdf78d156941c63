/*
 * Drives the app's virtual machines screen end to end through AppFixture text commands ("tap",
 * "menu", "row", "wait") and checks three things: the rendered screen text, the server state under
 * app.Server.State, and the server's request log. Open brings each test to the loaded list, and
 * Row turns a VM or group name into the list command for its row. Vm and Deployment read the
 * server state under its lock. Log swaps in a fresh writer so only requests made after the call
 * are captured. Poll runs the list's per-row update directly by reflection, so no test waits for
 * the timer.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.Runtime;
using AzureManagement;
using Elnono.AppFactory.Framework.Core;
using Elnono.MobileAzureManager.Core.ViewModels;
using Xunit;

namespace MobileAzureManager.Tests.App
{
    // Virtual machines: the list of the active subscriptions' VMs and its grouping, start/stop, delete (Pro),
    // a VM's page and assigning it a group, through the app against the Azure stand-in.
    [Collection("Mvx")]
    public class VirtualMachinesTests
    {
        /// <summary>
        /// Path prefix of hosted-service requests in the server log; the expected POST and DELETE
        /// lines are built by appending cloud service, deployment and role names to it.
        /// </summary>
        internal const string Dev = "/11111111-1111-1111-1111-111111111111/services/hostedservices/";

        /// <summary>
        /// Starts from the imported sample, goes up and opens the VM list, then waits until web2
        /// shows so the list has loaded; the returned screen is what Row searches for row indexes.
        /// </summary>
        internal static string Open(AppFixture app)
        {
            app.StartWithSampleImported();
            app.Run("up");
            app.Run("tap nav_virtual_machines");
            return app.Until("web2");
        }

        // The row of a list showing the VM (or group) with this name.
        internal static string Row(string screen, string list, string name) =>
            list + " " + Regex.Match(screen, @"\[(\d+)\] (\[[ x]\] \| )?" + name + " \\|").Groups[1].Value;

        /// <summary>
        /// Walks subscriptions, cloud services, deployments and roles and returns the first role
        /// with that name, or null; the role itself is returned, so tests that set its PowerState
        /// change the server state, which is why they take the same lock.
        /// </summary>
        internal static RoleState Vm(AppFixture app, string name)
        {
            lock (app.Server.State)
                return app.Server.State.Subscriptions.SelectMany(s => s.CloudServices).SelectMany(c => c.Deployments).SelectMany(d => d.Roles).FirstOrDefault(r => r.RoleName == name);
        }

        /// <summary>
        /// Same walk one level less deep, matched on deployment name; it gives null once a
        /// deployment is gone, which the delete tests use to prove a whole deployment was removed.
        /// </summary>
        internal static DeploymentState Deployment(AppFixture app, string name)
        {
            lock (app.Server.State)
                return app.Server.State.Subscriptions.SelectMany(s => s.CloudServices).SelectMany(c => c.Deployments).FirstOrDefault(d => d.Name == name);
        }

        /// <summary>
        /// Replaces the server's log with a new synchronized writer around a StringWriter and
        /// returns that StringWriter, so assertions see only the requests made after this call.
        /// </summary>
        internal static StringWriter Log(AppFixture app)
        {
            var log = new StringWriter();
            app.Server.Log = TextWriter.Synchronized(log);
            return log;
        }

        // One pass of the list's 20-second poll over every row, as its timer runs it, on a pool thread.
        private static string Poll(AppFixture app)
        {
            app.Run("wait 1"); // a forced read takes the cache while it is younger than 1 s
            // Reads the front activity's view model on the Android host's thread; the cast holds
            // only while the VM list is the current screen.
            var vm = AndroidHost.Invoke(() => (VirtualMachinesViewModel)((Elnono.MobileAzureManager.Droid.Activities.MamActivity)AndroidHost.CurrentActivity).ViewModel);
            // UpdateItem is non-public, so it is found by reflection; it takes a group and one of
            // its items and returns a Task.
            var update = typeof(VirtualMachinesViewModel).GetMethod("UpdateItem", BindingFlags.Instance | BindingFlags.NonPublic);
            // Runs on a pool thread and blocks until every row is updated; ToArray snapshots
            // groups and items because an update can move a row to another group, as the
            // power-state grouping case shows.
            Task.Run(async () =>
            {
                foreach (var group in vm.Groups.ToArray())
                    foreach (var item in group.ToArray())
                        await (Task)update.Invoke(vm, new object[] { group, item });
            }).Wait();
            // The short wait lets the screen show the updated rows before its text is returned.
            return app.Run("wait 0.3");
        }

        /// <summary>
        /// Checks the seven rows, the row text and the per-group prices, then sets grouping choices
        /// 1, 2, 3 and 0 in turn, asserting each one's first header; choice 0 leaves the list
        /// grouped by location, which must survive a restart.
        /// </summary>
        [Fact]
        public void List_ShowsAllVms_GroupedByTheChoice_WithPricePerGroup_AndKeepsTheChoiceAcrossStarts()
        {
            using var app = new AppFixture();
            var screen = Open(app);
            Assert.Contains("virtualMachines VirtualMachineGroupsSelectableListView rows=7", screen);
            Assert.Contains("[0] $0.417", screen); // no grouping: one group, the started VMs' hourly prices summed
            Assert.Contains("web2 | Ready role | Medium | webfarm | $0.198 | Start/Stop", screen);
            Assert.Contains("sql1 | Stopped virtual machine | Large | sqlbox | $0.000 | Start/Stop", screen);
            foreach (var (choice, header) in new[] { (1, "[0] Started | $0.417"), (2, "[0] api | $0.120"), (3, "[0] Dev subscription | $0.297"), (0, "[0] East US | $0.000") })
            {
                app.Run("menu vms_action_set_grouping");
                screen = app.Run("row List " + choice);
                Assert.Contains(header, screen);
            }
            Assert.Contains("West Europe | $0.297", screen); // web1 $0.099 + web2 $0.198
            Assert.Contains("West US | $0.120", screen);

            // After the restart the list reopens grouped by Location, not the default, so the
            // choice was stored rather than only held by the screen.
            app.Restart();
            app.Run("up");
            screen = app.Run("tap nav_virtual_machines");
            Assert.Contains("vms_grouped_by TextView \"Location\"", app.Until("West Europe"));
        }

        // Grouping and delete are Pro: after the trial, billing unpaid, the app asks to buy and changes nothing.
        [Fact]
        public void GroupingAndDelete_AfterTheTrial_AskToBuy_AndChangeNothing()
        {
            using var app = new AppFixture();
            Open(app);
            // Marking the trial as ended makes the Pro features refuse, so the grouping and the
            // delete attempted next must both leave everything as it was.
            Dalveno.Settings.Save("TrialVersionStartDate", "Ended");
            app.Run("menu vms_action_set_grouping");
            // Row 0 of the choice list is the location grouping, as the previous test's last
            // choice shows.
            Assert.Contains("This feature is part of the Pro version.", app.Run("row List 0"));
            var screen = app.Run("tap buy_pro");
            Assert.Contains("vms_grouped_by TextView \"Default", screen);
            Assert.DoesNotContain("Location", Dalveno.Settings.Load("vmGroupAttribute"));

            app.Run("menu vms_action_edit");
            // build1 is the only role of deployment buildagent; after the refused delete that
            // deployment still holds exactly one role.
            app.Run(Row(app.Screen, "row virtualMachines", "build1"));
            Assert.Contains("This feature is part of the Pro version.", app.Run("menu vms_action_delete"));
            app.Run("tap ok");
            Assert.Single(Deployment(app, "buildagent").Roles);
        }

        [Fact]
        public void Refresh_AndThePoll_ShowTheStateOnTheServer()
        {
            using var app = new AppFixture();
            var screen = Open(app);
            // The server is changed directly, so the list can only learn of it through a refresh
            // or a poll.
            lock (app.Server.State) { Vm(app, "web2").PowerState = "Stopped"; Vm(app, "web2").InstanceStatus = "StoppedDeallocated"; }
            app.Run("wait 1"); // a forced read takes the cache while it is younger than 1 s
            app.Run("tap vms_refresh");
            // The total drops from $0.417 to $0.219 because web2's $0.198 no longer counts once it
            // is deallocated.
            screen = app.Until("web2 | Stopped");
            Assert.Contains("web2 | Stopped virtual machine | Medium | webfarm | $0.000", screen);
            Assert.Contains("[0] $0.219", screen);

            // The toggle on stopped sql1 starts it; the row shows Starting with no price until the
            // next poll reads the server.
            app.Run(Row(screen, "rowtap virtualMachines", "sql1") + " vm_toggle");
            Assert.Contains("sql1 | Starting virtual machine... | Large | sqlbox | $0.000", app.Screen);
            screen = Poll(app);
            // After the poll sql1 is Ready at $1.160, so the total is $0.219 + $1.160 = $1.379.
            Assert.Contains("sql1 | Ready role | Large | sqlbox | $1.160", screen);
            Assert.Contains("[0] $1.379", screen);

            // Grouped by power state, a VM the poll finds stopped moves to the Stopped group and takes its price along.
            app.Run("menu vms_action_set_grouping");
            // Choice 1 groups by power state, so all of the $1.379 sits in the Started group.
            Assert.Contains("[0] Started | $1.379", app.Run("row List 1"));
            lock (app.Server.State) { Vm(app, "api1").PowerState = "Stopped"; Vm(app, "api1").InstanceStatus = "StoppedDeallocated"; }
            screen = Poll(app);
            // api1 left the Started group and took its $0.060 along: $1.379 − $0.060 = $1.319.
            Assert.Contains("[0] Started | $1.319", screen);
        }

        // Start only a stopped VM, stop only a started one, leave one on its way alone: the row toggle and the selection's
        // action items follow the same rule.
        [Theory]
        [InlineData("Stopped", "StoppedDeallocated", "Started", true, false)]
        [InlineData("Started", "ReadyRole", "Stopped", false, true)]
        [InlineData("Starting", "StartingVM", "Starting", false, false)]
        [InlineData("Stopping", "StoppingVM", "Stopping", false, false)]
        public void StartStop_OnlyFromASettledState(string power, string instance, string powerAfterToggle, bool canStart, bool canStop)
        {
            using var app = new AppFixture();
            // web1 is put into the row's state before Open, so the list loads it in that state.
            lock (app.Server.State) { Vm(app, "web1").PowerState = power; Vm(app, "web1").InstanceStatus = instance; }
            var screen = Open(app);
            app.Run("menu vms_action_edit");
            screen = app.Run(Row(screen, "row virtualMachines", "web1"));
            // Start must show disabled unless canStart, and Stop unless canStop; each Equal
            // compares the flag with whether the disabled marker appears.
            Assert.Equal(!canStart, screen.Contains("vms_action_start \"Start\" enabled=false"));
            Assert.Equal(!canStop, screen.Contains("vms_action_stop \"Stop\" enabled=false"));

            // back leaves the selection mode opened by vms_action_edit, so the next tap reaches
            // the row's own toggle.
            app.Run("back");
            // The log is swapped in only now, so the POST check sees nothing but the toggle's
            // request.
            var log = Log(app);
            app.Run(Row(screen, "rowtap virtualMachines", "web1") + " vm_toggle");
            Assert.Equal(powerAfterToggle, Vm(app, "web1").PowerState);
            // The toggle sends the role operations POST for webfarm only when a start or a stop is
            // allowed; a VM that is Starting or Stopping keeps its state and nothing is sent.
            Assert.Equal(canStart || canStop, log.ToString().Contains("POST " + Dev + "webfarm/deployments/webfarm/roles/Operations"));
        }

        // Selected VMs are shut down deallocated; a stopped VM of a suspended deployment starts the deployment, once asked.
        [Fact]
        public void SelectionActions_StopSelected_AndStartTheDeploymentOfAStoppedVm()
        {
            using var app = new AppFixture();
            var screen = Open(app);
            app.Run("menu vms_action_edit");
            app.Run(Row(screen, "row virtualMachines", "web1"));
            app.Run(Row(screen, "row virtualMachines", "web2"));
            // Stopping the two selected VMs deallocates every role of webfarm on the server, while
            // the row shows Stopping until a poll.
            screen = app.Run("menu vms_action_stop");
            Assert.Contains("web2 | Stopping virtual machine... | Medium | webfarm | $0.000", screen);
            Assert.All(Deployment(app, "webfarm").Roles, r => Assert.Equal("StoppedDeallocated", r.InstanceStatus));

            app.Run("menu vms_action_edit");
            app.Run(Row(screen, "row virtualMachines", "build1"));
            // build1's deployment is suspended, so starting it asks first; Yes sets the deployment
            // Running and the role Started.
            Assert.Contains("Do you want to start your virtual machines of this cloud service?", app.Run("menu vms_action_start"));
            screen = app.Run("tap Yes");
            Assert.Contains("build1 | Starting virtual machine...", screen);
            Assert.Equal("Running", Deployment(app, "buildagent").Status);
            Assert.Equal("Started", Vm(app, "build1").PowerState);
        }

        // "Delete" keeps the disks, "Delete with disks" removes them; a VM alone in its deployment takes the deployment.
        [Theory]
        [InlineData("vms_action_delete", "")]
        [InlineData("vms_action_delete_with_data", "?comp=media")]
        public void Delete_RemovesTheVms_KeepingOrWithDisks(string item, string disks)
        {
            using var app = new AppFixture();
            var screen = Open(app);
            var log = Log(app);
            app.Run("menu vms_action_edit");
            // web1 shares webfarm with web2 and is removed as a role, while build1 is alone in
            // buildagent, so its whole deployment is deleted.
            app.Run(Row(screen, "row virtualMachines", "web1"));
            app.Run(Row(screen, "row virtualMachines", "build1"));
            app.Run("menu " + item);
            screen = app.Run("tap OK");
            Assert.Contains("The virtual machines will be removed.", app.Until("will be removed"));
            Assert.DoesNotContain("web1 |", screen);
            Assert.DoesNotContain("build1 |", screen);
            Assert.Equal(new[] { "web2" }, Deployment(app, "webfarm").Roles.Select(r => r.RoleName));
            Assert.Null(Deployment(app, "buildagent"));
            // disks is empty or ?comp=media and is appended to both DELETE paths; 202 is the
            // status the server logs for an accepted delete.
            Assert.Contains("DELETE " + Dev + "webfarm/deployments/webfarm/roles/web1" + disks + " -> 202", log.ToString());
            Assert.Contains("DELETE " + Dev + "buildagent/deployments/buildagent" + disks + " -> 202", log.ToString());
        }

        [Fact]
        public void Delete_ListsTheVmsThatCouldNotBeRemoved()
        {
            using var app = new AppFixture();
            var screen = Open(app);
            // The deployments of buildagent and sqlbox are emptied after the list has loaded, so
            // both selected rows point at deployments that no longer exist and both deletes fail.
            lock (app.Server.State)
                foreach (var service in app.Server.State.Subscriptions.SelectMany(s => s.CloudServices).Where(c => c.Name is "buildagent" or "sqlbox"))
                    service.Deployments.Clear();
            app.Run("menu vms_action_edit");
            app.Run(Row(screen, "row virtualMachines", "build1"));
            app.Run(Row(screen, "row virtualMachines", "sql1"));
            app.Run("menu vms_action_delete");
            app.Run("tap OK");
            screen = app.Until("could not be removed");
            Assert.Contains("The virtual machines could not be removed.", screen);
            // Only the text after the failure message is searched, so each name must appear among
            // the listed failures, not merely still be in the list.
            Assert.Contains("build1", screen.Substring(screen.IndexOf("could not be removed")));
            Assert.Contains("sql1", screen.Substring(screen.IndexOf("could not be removed")));
        }

        // A VM's page: its endpoints and title, the description edited in place (kept; back cancels), delete only when
        // it is stopped.
        [Fact]
        public void Details_ShowTheVm_EditTheDescription_AndDeleteAStoppedVm()
        {
            using var app = new AppFixture();
            var screen = Open(app);
            // Tapping a row outside selection mode opens the VM's page; web1 is started, so its
            // delete item shows disabled.
            screen = app.Run(Row(screen, "row virtualMachines", "web1"));
            Assert.Contains("== web1 (Elnono.MobileAzureManager.Droid.Views.VirtualMachineDetailsView)", screen);
            Assert.Contains("[0] RemoteDesktop | tcp | 50001 | 3389", screen);
            Assert.Contains("DeleteVmAndDisks \"Delete with disks\" enabled=false", screen);
            app.Run("menu EditCustomFields");
            app.Run("type EditText front end");
            // done saves the text and locks the field again; a second edit ended with back leaves
            // the saved text in place.
            Assert.Contains("EditText EditText \"front end\" enabled=false", app.Run("done EditText"));
            app.Run("menu EditCustomFields");
            app.Run("type EditText other");
            Assert.Contains("EditText EditText \"front end\" enabled=false", app.Run("back"));

            // After a restart the description is still shown, so it was stored, not only kept by
            // the page.
            app.Restart();
            app.Run("up");
            app.Run("tap nav_virtual_machines");
            screen = app.Run(Row(app.Until("web2"), "row virtualMachines", "web1"));
            Assert.Contains("EditText EditText \"front end\" enabled=false", screen);

            app.Run("back");
            var log = Log(app);
            screen = app.Run(Row(app.Screen, "row virtualMachines", "build1"));
            // build1 is stopped, so no menu item after the "menu:" marker is disabled.
            Assert.DoesNotContain("enabled=false", screen.Substring(screen.IndexOf("menu:")));
            app.Run("menu DeleteVmKeepDisk");
            app.Run("tap OK");
            Assert.Contains("The virtual machine will be removed.", app.Until("will be removed"));
            screen = app.Run("tap OK");
            Assert.Contains("Views.VirtualMachinesView", screen);
            Assert.DoesNotContain("build1 |", screen);
            // build1 is alone in buildagent, so deleting while keeping disks removes the whole
            // deployment, with no ?comp=media.
            Assert.Contains("DELETE " + Dev + "buildagent/deployments/buildagent -> 202", log.ToString());
        }

        // SelectGroup: an empty name is refused, a new group is created and assigned, a VM's current group unassigned,
        // and several selected VMs assigned at once.
        [Fact]
        public void AssignGroup_CreatesAssignsAndUnassigns()
        {
            using var app = new AppFixture();
            var screen = Open(app);
            app.Run(Row(screen, "row virtualMachines", "web1"));
            app.Run("menu Group");
            // Saving an empty name shows the error; OK dismisses it and the dialog stays open for
            // typing.
            Assert.Contains("The group name can not be empty.", app.Run("tap buttonSave"));
            app.Run("tap OK");
            app.Run("type editTextValue Web");
            app.Run("done editTextValue");
            screen = app.Run("tap OK");
            Assert.Contains("vm_details_group TextView \"Web\"", screen);
            Assert.Equal("Web", Dalveno.Settings.Load("customGroups"));

            app.Run("menu Group");
            // Picking the VM's current group, row 0, and answering Yes unassigns it, which the
            // page shows as "-".
            app.Run("row selectGroupList 0");
            Assert.Contains("vm_details_group TextView \"-\"", app.Run("tap Yes"));

            screen = app.Run("back");
            app.Run("menu vms_action_edit");
            app.Run(Row(screen, "row virtualMachines", "api1"));
            app.Run(Row(screen, "row virtualMachines", "api2"));
            // With api1 and api2 selected, the same menu item opens the group list; picking row 0
            // assigns Web to both, checked here on api2's page.
            app.Run("menu vms_action_set_grouping");
            screen = app.Run("row selectGroupList 0");
            Assert.Contains("vm_details_group TextView \"Web\"", app.Run(Row(screen, "row virtualMachines", "api2")));
        }
    }
}
