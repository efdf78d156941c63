/*
 * Drives the app's cloud services list and a deployment's details page against
 * AzureManagementServer. Tests stage changes by editing Server.State directly, then assert on the
 * printed screen, on the server's resulting state and on request lines read from Log(app), such as
 * a method, path and status. Deployment, Log and Dev come from VirtualMachinesTests; Dev prefixes
 * the expected request paths. Screens pass through Plain so that zero-width marks in URLs do not
 * break matches, and Until polls for work that finishes in the background. Poll calls the view
 * model's non-public UpdateItem through reflection, so a test need not wait for the 20-second
 * timer.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.Runtime;
using AzureManagement;
using Elnono.MobileAzureManager.Droid.Views;
using Xunit;
using static MobileAzureManager.Tests.App.VirtualMachinesTests;

namespace MobileAzureManager.Tests.App
{
    // Cloud services: the deployments of the active subscriptions, start/stop, delete (Pro, open during the
    // trial) and a deployment's page, through the app against the Azure stand-in.
    [Collection("Mvx")]
    public class CloudServicesTests
    {
        /// <summary>
        /// Imports the sample with both subscriptions, opens the list from navigation and waits
        /// until its last row, webfarm, shows, since the list loads in the background.
        /// </summary>
        private static string Open(AppFixture app)
        {
            app.StartWithSampleImported();
            app.Run("up");
            app.Run("tap nav_cloud_services");
            return Until(app, "webfarm");
        }

        // The screen without the zero-width break marks that Deployment.Url puts into a URL.
        private static string Plain(string screen) => screen.Replace("\uFEFF", "").Replace("\u200B", "");

        /// <summary>
        /// Each screen in these tests goes through Plain, so expected texts hold URLs without break
        /// marks.
        /// </summary>
        private static string Run(AppFixture app, string command) => Plain(app.Run(command));

        /// <summary>
        /// Works like AppFixture.Until but on the plain screen, for at most 50 polls of 100 ms (5
        /// s). It returns the screen even when the text never shows and leaves the failure to the
        /// assert.
        /// </summary>
        private static string Until(AppFixture app, string text, bool present = true)
        {
            for (var i = 0; i < 50 && Plain(app.Screen).Contains(text) != present; i++) Thread.Sleep(100);
            return Plain(app.Screen);
        }

        /// <summary>
        /// Sets the deployment's status and the power and instance state of every one of its roles.
        /// It holds the same lock on Server.State that the tests' other edits take.
        /// </summary>
        private static void Set(AppFixture app, string name, string status, string power, string instance)
        {
            lock (app.Server.State)
            {
                var deployment = Deployment(app, name);
                deployment.Status = status;
                deployment.Roles.ForEach(r => { r.PowerState = power; r.InstanceStatus = instance; });
            }
        }

        // One pass of the screen's 20-second list poll as its timer runs it every third time (every row), on a pool thread.
        private static string Poll(AppFixture app)
        {
            app.Run("wait 1"); // a forced read takes the cache if it is younger than 1 s; the timer comes after 20 s
            // The view model is read on the UI thread through AndroidHost.Invoke. The current
            // activity must be the list or the details view, because the cast fails for anything
            // else.
            var vm = AndroidHost.Invoke<object>(() => AndroidHost.CurrentActivity is CloudServicesView list ? list.ViewModel : ((CloudServiceDetailsView)AndroidHost.CurrentActivity).ViewModel);
            // UpdateItem is non-public, so it is found by reflection; it takes a group and one of
            // its items and returns a Task.
            var update = vm.GetType().GetMethod("UpdateItem", BindingFlags.Instance | BindingFlags.NonPublic);
            var groups = (IEnumerable)vm.GetType().GetProperty("Groups").GetValue(vm);
            // On a pool thread, the groups and each group's items are copied to arrays first, and
            // then every row's update is awaited before the next; Wait blocks until all are done.
            Task.Run(async () =>
            {
                foreach (var group in groups.Cast<IEnumerable>().ToArray())
                    foreach (var item in group.Cast<object>().ToArray())
                        await (Task)update.Invoke(vm, new[] { group, item });
            }).Wait();
            // A short wait lets the UI show the updated rows before the screen is read.
            return Run(app, "wait 0.3");
        }

        [Fact]
        public void List_ShowsEveryDeploymentSortedByCloudService_AndRefreshReadsTheServerAgain()
        {
            using var app = new AppFixture();
            // Rows are sorted by service name: api, buildagent, sqlbox, webfarm. Each row prints
            // the names, status, slot, running out of total instances, URL, location and price.
            var screen = Open(app);
            Assert.Contains("cloud_services_listview CloudServiceSelectableListView rows=4", screen);
            Assert.Contains("[0] api | api | Ready role | Production | 2/2 | http://api.cloudapp.net/ | West US | $0.120 |", screen);
            Assert.Contains("[1] buildagent | buildagent | Stopped (deallocated) | Production | 0/1 | http://buildagent.cloudapp.net/ | North Europe | $0.000 |", screen);
            Assert.Contains("[2] sqlbox | sqlbox | Stopped (deallocated) | Production | 0/1 | http://sqlbox.cloudapp.net/ | East US | $0.000 |", screen);
            Assert.Contains("[3] webfarm | webfarm | Ready role | Production | 2/2 | http://webfarm.cloudapp.net/ | West Europe | $0.297 |", screen);

            // On the server, api moves to Staging and a new suspended service with no roles,
            // cache, joins the first subscription.
            lock (app.Server.State)
            {
                Deployment(app, "api").Slot = "Staging";
                app.Server.State.Subscriptions[0].CloudServices.Add(new CloudServiceState { Name = "cache", Location = "West US",
                    Deployments = { new DeploymentState { Name = "cache", Status = "Suspended", PrivateId = "cache1", Url = "http://cache.cloudapp.net/" } } });
            }
            // Waits past the 1 s cache age so the refresh reads the server instead of the cache.
            Run(app, "wait 1");
            Run(app, "tap cloud_services_refresh");
            screen = Until(app, "cache |");
            Assert.Contains("rows=5", screen);
            Assert.Contains("[0] api | api | Ready role | Staging |", screen);
            // cache sorts between buildagent and sqlbox. Suspended reads as Stopped (deallocated),
            // and with no roles the instance count is a dash and the price zero.
            Assert.Contains("[2] cache | cache | Stopped (deallocated) | Production | - | http://cache.cloudapp.net/ | West US | $0.000 |", screen);
        }

        // The poll reads every deployment again and shows what changed on the server meanwhile.
        [Fact]
        public void Poll_ShowsAStatusChangeMadeOnTheServer()
        {
            using var app = new AppFixture();
            Open(app);
            // The server changes without the app's knowledge, and no refresh is tapped, so only
            // Poll can bring the changes in.
            Set(app, "api", "Suspended", "Stopped", "StoppedDeallocated");
            Set(app, "buildagent", "Running", "Started", "ReadyRole");

            var screen = Poll(app);
            // api now reads 0 of 2 instances at a zero price, and buildagent reads 1 of 1.
            Assert.Contains("[0] api | api | Stopped (deallocated) | Production | 0/2 | http://api.cloudapp.net/ | West US | $0.000 |", screen);
            Assert.Contains("[1] buildagent | buildagent | Ready role | Production | 1/1 | http://buildagent.cloudapp.net/ | North Europe | $0.063 |", screen);
        }

        // The row toggle starts a suspended deployment (status request, then its deallocated VMs) and stops a running one
        // by shutting its VMs down; the selection-mode actions do the same for the selected rows. Starting/Suspending
        // show at once, the poll then shows the settled state.
        [Fact]
        public void StartAndStop_RowToggleAndSelection_ChangeTheServer_AndThePollShowsTheSettledState()
        {
            using var app = new AppFixture();
            // buildagent is suspended before the list opens, so its toggle starts it, while
            // webfarm's toggle stops webfarm.
            Set(app, "buildagent", "Suspended", "Stopped", "StoppedDeallocated");
            Open(app);
            var log = Log(app);

            // Row 1 is buildagent and row 3 is webfarm; the toggle acts on the state each row
            // shows.
            Run(app, "rowtap cloud_services_listview 1 deployment_toggle");
            var screen = Run(app, "rowtap cloud_services_listview 3 deployment_toggle");
            Assert.Contains("[1] buildagent | buildagent | Starting virtual machine... |", screen);
            Assert.Contains("[3] webfarm | webfarm | Stopping virtual machine... |", screen);
            // Exactly three POSTs arrive, in this order: starting buildagent sends a status
            // request and then a role operation, while stopping webfarm sends only a role
            // operation.
            Assert.Equal(new[] { "POST " + Dev + "buildagent/deploymentslots/Production/?comp=status -> 202", "POST " + Dev + "buildagent/deployments/buildagent/roles/Operations -> 202",
                "POST " + Dev + "webfarm/deployments/webfarm/roles/Operations -> 202" }, log.ToString().Split(Environment.NewLine).Where(l => l.StartsWith("POST")));
            // The server state has already changed, while the screen keeps the transitional text
            // until the poll.
            Assert.Equal("Running", Deployment(app, "buildagent").Status);
            Assert.Equal("Started", Deployment(app, "buildagent").Roles[0].PowerState);
            Assert.Equal("Suspended", Deployment(app, "webfarm").Status);
            Assert.All(Deployment(app, "webfarm").Roles, r => Assert.Equal("StoppedDeallocated", r.InstanceStatus));

            screen = Poll(app);
            Assert.Contains("[1] buildagent | buildagent | Ready role | Production | 1/1 | http://buildagent.cloudapp.net/ | North Europe | $0.063 |", screen);
            Assert.Contains("[3] webfarm | webfarm | Stopped (deallocated) |", screen);

            // Selection mode with api (running) and webfarm (now suspended) selected: one can
            // start and the other stop, so both items are enabled.
            Run(app, "menu action_cloudservices_edit");
            Run(app, "row cloud_services_listview 0");
            screen = Run(app, "row cloud_services_listview 3");
            // The line ends right after the title, so the item carries no enabled=false.
            Assert.Contains("action_cloudservices_start \"Start\"\n", screen);
            Assert.Contains("action_cloudservices_stop \"Stop\"\n", screen);
            screen = Run(app, "menu action_cloudservices_start");
            // Starting the selection leaves the running api as it was and starts only webfarm.
            Assert.Contains("[0] api | api | Ready role |", screen);
            Assert.Contains("[3] webfarm | webfarm | Starting virtual machine... |", screen);
            Assert.Equal("Running", Deployment(app, "webfarm").Status);

            Run(app, "menu action_cloudservices_edit");
            Run(app, "row cloud_services_listview 0");
            screen = Run(app, "menu action_cloudservices_stop");
            Assert.Contains("[0] api | api | Stopping virtual machine... |", screen);
            // Running the action also leaves selection mode.
            Assert.DoesNotContain("action mode", screen);
            Assert.Equal("Suspended", Deployment(app, "api").Status);
        }

        // Only a Suspended deployment that is not locked may be started, only a Running one that is not locked stopped;
        // delete takes Running or Suspended. The selected row's action items follow, and the row toggle acts only so.
        [Fact]
        public void AllowedStates_DecideStartStopAndDelete()
        {
            // Each entry holds the status and lock flag set on the server, then whether start,
            // stop and delete may be used.
            var rows = new (string Name, string Status, bool Locked, bool Start, bool Stop, bool Delete)[]
            {
                ("api", "Running", true, false, false, true), ("buildagent", "Suspended", false, true, false, true),
                ("cache", "Suspended", true, false, false, true), ("sqlbox", "RunningTransitioning", false, false, false, false),
                ("webfarm", "Running", false, false, true, true),
            };
            using var app = new AppFixture();
            lock (app.Server.State)
            {
                // cache is added with no roles so that the table can cover a locked Suspended
                // deployment.
                app.Server.State.Subscriptions[0].CloudServices.Add(new CloudServiceState { Name = "cache", Location = "West US",
                    Deployments = { new DeploymentState { Name = "cache", PrivateId = "cache1" } } });
                foreach (var row in rows)
                {
                    Deployment(app, row.Name).Status = row.Status;
                    Deployment(app, row.Name).Locked = row.Locked;
                }
            }
            Open(app);
            var log = Log(app);

            // For each row the test enters selection mode, selects only that row, checks its three
            // items and backs out of selection mode.
            for (var i = 0; i < rows.Length; i++)
            {
                Run(app, "menu action_cloudservices_edit");
                var screen = Run(app, "row cloud_services_listview " + i);
                Assert.Contains($"[{i}] [x] | {rows[i].Name} |", screen);
                foreach (var (item, allowed) in new[] { ("start", rows[i].Start), ("stop", rows[i].Stop), ("delete", rows[i].Delete) })
                    Assert.True(allowed != Regex.IsMatch(screen, "action_cloudservices_" + item + " .*enabled=false"), rows[i].Name + " " + item);
                Run(app, "back");
            }
            // Toggling every row afterwards should reach the server only for rows that may be
            // started or stopped.
            for (var i = 0; i < rows.Length; i++)
                Run(app, $"rowtap cloud_services_listview {i} deployment_toggle");
            // Requests to a service's hostedservices path appear only for buildagent and webfarm,
            // so the locked and transitioning rows sent nothing.
            Assert.Equal(new[] { "buildagent", "webfarm" }, rows.Select(r => r.Name).Where(n => log.ToString().Contains("hostedservices/" + n + "/")));
        }

        // Delete (Pro, open during the trial): confirmed, the cloud service is deleted on the server with its disks, a
        // success message, the list refreshed; one the server no longer has gives the failure message.
        [Fact]
        public void Delete_Confirmed_DeletesOnTheServer_AndTellsSuccessOrFailure()
        {
            using var app = new AppFixture();
            Open(app);
            var log = Log(app);

            Run(app, "menu action_cloudservices_edit");
            Run(app, "row cloud_services_listview 0");
            // Row 0 is api, which lies in the second subscription.
            Assert.Contains("Do you really want to delete this cloud service?", Run(app, "menu action_cloudservices_delete"));
            Run(app, "tap ok");
            var screen = Until(app, "The cloud service will be removed.");
            // The expected path is Dev with 1111 replaced by 2222, matching the subscription that
            // holds api; comp=media means the disks are deleted with it.
            Assert.Contains("DELETE " + Dev.Replace("1111", "2222") + "api?comp=media -> 202", log.ToString());
            Assert.DoesNotContain(app.Server.State.Subscriptions[1].CloudServices, c => c.Name == "api");
            screen = Run(app, "tap ok");
            // After ok the list is reloaded and has three rows, with buildagent first.
            Assert.Contains("rows=3", screen);
            Assert.Contains("[0] buildagent |", screen);

            // webfarm is removed on the server only, so the app still lists it as row 2, after
            // buildagent and sqlbox.
            lock (app.Server.State) app.Server.State.Subscriptions[0].CloudServices.RemoveAll(c => c.Name == "webfarm");
            // Lets the list cache age past 1 s, so the reload after the failed delete reads the
            // server.
            Run(app, "wait 1");
            Run(app, "menu action_cloudservices_edit");
            Run(app, "row cloud_services_listview 2");
            Run(app, "menu action_cloudservices_delete");
            Run(app, "tap ok");
            screen = Until(app, "Unbekannter Fehler");
            // The server answers 404 for the missing service; the app shows its failure message,
            // and the reloaded list drops webfarm.
            Assert.Contains("DELETE " + Dev + "webfarm?comp=media -> 404", log.ToString());
            Assert.Contains("rows=2", screen);
            Assert.DoesNotContain("webfarm", screen);
        }

        // After the trial, delete asks to buy Pro; refused (billing answers unpaid), nothing is deleted.
        [Fact]
        public void Delete_AfterTheTrialEnded_AsksToBuy_AndDeletesNothing()
        {
            using var app = new AppFixture();
            app.StartWithSampleImported();
            // Backdating the trial by eight days ends it at this restart.
            Assert.Contains("Your trial of the Pro version has ended.", app.Restart(AboutTests.TrialStartedDaysAgo(8)));
            app.Run("tap ok");
            app.Run("up");
            app.Run("tap nav_cloud_services");
            Until(app, "webfarm");

            Run(app, "menu action_cloudservices_edit");
            Run(app, "row cloud_services_listview 0");
            Run(app, "menu action_cloudservices_delete");
            // The buy dialog opens instead of the confirmation, and Until waits for its buy
            // button.
            Assert.Contains("This feature is part of the Pro version.", Until(app, "buy_pro"));
            // ok closes the dialog without buying, so no confirmation follows and the server still
            // holds api.
            var screen = Run(app, "tap ok");
            Assert.DoesNotContain("Do you really want to delete", screen);
            Assert.Contains("rows=4", screen);
            Assert.Contains(app.Server.State.Subscriptions[1].CloudServices, c => c.Name == "api");
        }

        // A row opens the deployment's page: details with the VIP list and price, the instances page by button and by
        // swipe, its VMs stopped, started and deleted (keeping or with their disks), and the deployment deleted.
        [Fact]
        public void Details_ShowTheDeployment_ItsInstances_ManageItsVms_AndDeleteIt()
        {
            using var app = new AppFixture();
            lock (app.Server.State)
            {
                // A third role makes the details page's price and instance list differ from the
                // two roles the list showed before.
                Deployment(app, "webfarm").Roles.Add(new RoleState { RoleName = "web3", Size = "Small", PowerState = "Started", InstanceStatus = "ReadyRole", OS = "Windows" });
            }
            Open(app);
            var log = Log(app);

            // Row 3, webfarm, opens its details page, headed with the deployment name and the view
            // class.
            var screen = Run(app, "row cloud_services_listview 3");
            Assert.Contains("== webfarm (Elnono.MobileAzureManager.Droid.Views.CloudServiceDetailsView)", screen);
            Assert.Contains("details_status TextView \"Ready role\"", screen);
            Assert.Contains("details_url TextView \"http://webfarm.cloudapp.net/\"", screen);
            Assert.Contains("details_location TextView \"West Europe\"", screen);
            Assert.Contains("details_price TextView \"$0.396\"", screen);
            Assert.Contains("lvVirtualIPs MvxListView rows=1\n    [0] 203.0.113.10", screen);
            Assert.Contains("action_delete_deployment", screen);

            // The instances page lists web1 at row 1 and web3 at row 3.
            screen = Run(app, "tap btnShowInstance");
            Assert.Contains("[1] web1 | Ready role |", screen);
            Assert.Contains("[3] web3 | Ready role |", screen);
            // Swiping right returns to the details, and swiping left goes back to the instances,
            // whose layout then replaces the details.
            Assert.Contains("detailsLayout", Run(app, "swipe right"));
            screen = Run(app, "swipe left");
            Assert.Contains("instancesLayout", screen);
            Assert.DoesNotContain("detailsLayout", screen);

            Run(app, "menu action_edit_vms");
            Run(app, "row lvInstances 1");
            // The server's role is stopped at once, while the screen says stopping until Poll
            // reads the settled state.
            Assert.Contains("[1] web1 | Stopping virtual machine... |", Run(app, "menu action_stop_vm"));
            Assert.Equal("StoppedDeallocated", Deployment(app, "webfarm").Roles[0].InstanceStatus);
            Assert.Contains("[1] web1 | Stopped virtual machine |", Poll(app));
            Run(app, "menu action_edit_vms");
            Run(app, "row lvInstances 1");
            Run(app, "menu action_start_vm");
            Assert.Equal("Started", Deployment(app, "webfarm").Roles[0].PowerState);

            // web3 is deleted with the plain delete and web2 with the forced one. Deleting web3
            // first lets web2 keep row 2.
            foreach (var (vm, item) in new[] { ("web3", "action_delete_vm"), ("web2", "action_force_delete_vm") })
            {
                Run(app, "menu action_edit_vms");
                Run(app, "row lvInstances " + (vm == "web3" ? 3 : 2));
                Run(app, "menu " + item);
                Run(app, "tap ok");
                Until(app, "The virtual machine will be removed.");
                Run(app, "tap ok");
            }
            Assert.Equal(new[] { "web1" }, Deployment(app, "webfarm").Roles.Select(r => r.RoleName));
            // The plain delete sends no comp=media and the forced one does, so only the forced
            // delete takes the disks.
            Assert.Contains("DELETE " + Dev + "webfarm/deployments/webfarm/roles/web3 -> 202", log.ToString());
            Assert.Contains("DELETE " + Dev + "webfarm/deployments/webfarm/roles/web2?comp=media -> 202", log.ToString());

            // Back on the details page the whole deployment is deleted. After ok the app returns
            // to the list, now without webfarm, and the server no longer holds it.
            Run(app, "tap btnShowDetails");
            Assert.Contains("Do you really want to delete this cloud service?", Run(app, "menu action_delete_deployment"));
            Run(app, "tap ok");
            Until(app, "The cloud service will be removed.");
            screen = Run(app, "tap ok");
            Assert.Contains("Views.CloudServicesView", screen);
            Assert.DoesNotContain("webfarm", screen);
            Assert.DoesNotContain(app.Server.State.Subscriptions[0].CloudServices, c => c.Name == "webfarm");
        }
    }
}
