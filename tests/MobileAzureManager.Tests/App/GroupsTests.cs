using Android.Runtime;
using Elnono.AppFactory.Framework.Core;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Droid.Views;
using Xunit;
using static MobileAzureManager.Tests.App.VirtualMachinesTests;

namespace MobileAzureManager.Tests.App
{
    // VM groups (Pro): the groups list, a group's page and choosing VMs for a group, through the app against
    // the Azure stand-in.
    [Collection("Mvx")]
    public class GroupsTests
    {
        private static string OpenGroups(AppFixture app)
        {
            app.StartWithSampleImported();
            // "up" opens the side menu, which holds the nav entries.
            app.Run("up");
            return app.Run("tap nav_groups");
        }

        // Creates the group on the groups list and adds the VMs through its page; back on the list.
        private static string NewGroup(AppFixture app, string name, params string[] vms)
        {
            app.Run("type editTextNewGroup " + name);
            // The accept returns the list screen, and Row finds the new group's row by its name
            // there; tapping the row opens the group's page.
            app.Run(Row(app.Run("tap accept_button_newGroup"), "row groupsListview", name));
            var screen = app.Run("menu tbDetails_add");
            // Every VM row is looked up in the one selection screen captured before the loop; each
            // tap marks that VM.
            foreach (var vm in vms) app.Run(Row(screen, "row selectVirtualMachinesList", vm));
            // Accept is only sent when a VM was chosen, because accepting an empty selection is
            // refused with a dialog.
            if (vms.Length > 0) app.Run("menu menu_accept");
            return app.Run("back");
        }

        [Fact]
        public void NewGroup_OpensWithoutGroups_AndRefusesEmptyOrDuplicateNames()
        {
            using var app = new AppFixture();
            var screen = OpenGroups(app);
            Assert.Contains("groupsListview GroupSelectableListView rows=0", screen);
            // Reads the view model on the UI thread: with no group, the screen opens in the
            // new-group state.
            Assert.Equal(GroupsViewModelStatus.NewGroup, AndroidHost.Invoke(() => ((GroupsView)AndroidHost.CurrentActivity).ViewModel.GroupingStatus));
            Assert.Contains("The group name can not be empty.", app.Run("tap accept_button_newGroup"));
            // Dismisses the empty-name dialog before the name is typed.
            app.Run("tap OK");
            app.Run("type editTextNewGroup Web");
            // The keyboard's done action also creates the group. A new group shows 0 running of 0
            // VMs and no price.
            Assert.Contains("[0] Web | Stopped virtual machine | 0 | 0 | $0.000", app.Run("done editTextNewGroup"));
            app.Run("menu action_add");
            app.Run("type editTextNewGroup Web");
            Assert.Contains("A group with that name already exists.", app.Run("tap accept_button_newGroup"));
            app.Run("tap OK");
            app.Run("type editTextNewGroup Build");
            screen = app.Run("tap accept_button_newGroup");
            // The newest group is listed first, while the saved setting keeps creation order
            // ("Web|Build").
            Assert.Contains("[0] Build |", screen);
            Assert.Contains("[1] Web |", screen);
            Assert.Equal("Web|Build", Dalveno.Settings.Load("customGroups"));
        }

        [Fact]
        public void List_ShowsEachGroupsRunningCountAndPrice_AndDeletesSelectedGroups()
        {
            using var app = new AppFixture();
            OpenGroups(app);
            NewGroup(app, "Web", "web1", "web2");
            var screen = NewGroup(app, "Db", "sql1");
            // Row columns are name | status | running | total | price; both of Web's VMs run, and
            // Db's one VM is stopped.
            Assert.Contains("Web | Ready role | 2 | 2 | $0.297 | Start/Stop", screen);
            Assert.Contains("Db | Stopped virtual machine | 0 | 1 | $0.000 | Start/Stop", screen);

            // Selection mode must be on before the row tap marks a group for deletion.
            app.Run("menu menu_select");
            app.Run(Row(screen, "row groupsListview", "Web"));
            Assert.Contains("Are you really sure you want to remove the groups?", app.Run("menu menu_action_delete"));
            screen = app.Run("tap Yes");
            Assert.Contains("groupsListview GroupSelectableListView rows=1", screen);
            Assert.Contains("Db | Stopped virtual machine", screen);
            Assert.Equal("Db", Dalveno.Settings.Load("customGroups"));
        }

        // A running group stops (row toggle), a stopped group starts (selection action); start needs every VM stopped.
        [Fact]
        public void StartStop_AGroupsVms()
        {
            using var app = new AppFixture();
            OpenGroups(app);
            NewGroup(app, "Web", "web1", "web2");
            var screen = NewGroup(app, "Db", "sql1");
            // rowtap with a control name taps the toggle inside Web's row, not the row itself.
            screen = app.Run(Row(screen, "rowtap groupsListview", "Web") + " group_toggle");
            Assert.Contains("Web | Stopping virtual machine... | 2 | 2 | $0.000", screen);
            Assert.All(Deployment(app, "webfarm").Roles, r => Assert.Equal("StoppedDeallocated", r.InstanceStatus));

            app.Run("menu menu_select");
            screen = app.Run(Row(screen, "row groupsListview", "Db"));
            // With only a stopped group selected, Stop is disabled.
            Assert.Contains("menu_action_stop \"Stop\" enabled=false", screen);
            screen = app.Run("menu menu_action_start");
            Assert.Contains("Db | Starting virtual machine... | 0 | 1", screen);
            Assert.Equal("Started", Vm(app, "sql1").PowerState);

            app.Run("menu menu_select");
            // Db now runs, so with it selected Start is disabled.
            Assert.Contains("menu_action_start \"Start\" enabled=false", app.Run(Row(screen, "row groupsListview", "Db")));
        }

        // A group's page: its VMs with running count and price, adding and removing VMs, start/stop, removing the group.
        [Fact]
        public void Details_AddRemoveAndStopVms_AndRemoveTheGroup()
        {
            using var app = new AppFixture();
            OpenGroups(app);
            NewGroup(app, "Web", "web1", "web2", "build1");
            // app.Screen is the groups list that NewGroup left.
            var screen = app.Run(Row(app.Screen, "row groupsListview", "Web"));
            Assert.Contains("== Web (Elnono.MobileAzureManager.Droid.Views.GroupDetailsView)", screen);
            Assert.Contains("lv_virtualMachines VirtualMachineSelectableListView rows=3", screen);
            // Two of the three VMs run, and the price matches Web's two running VMs in the list
            // test ($0.297).
            Assert.Contains("group_details_running TextView \"2\"", screen);
            Assert.Contains("group_details_price TextView \"$0.297\"", screen);

            // Selection mode lets build1 be marked for removal.
            app.Run("menu tbDetails_selectionMode");
            app.Run(Row(screen, "row lv_virtualMachines", "build1"));
            app.Run("menu action_removeVms");
            screen = app.Run("tap Yes");
            Assert.Contains("lv_virtualMachines VirtualMachineSelectableListView rows=2", screen);
            Assert.DoesNotContain("build1", screen);

            // The page's toggle stops the group's remaining running VMs.
            screen = app.Run("tap group_details_toggle");
            Assert.Contains("web2 | Stopping virtual machine...", screen);
            Assert.All(Deployment(app, "webfarm").Roles, r => Assert.Equal("StoppedDeallocated", r.InstanceStatus));

            Assert.Contains("Are you really sure you want to remove the group?", app.Run("menu tbDetails_remove"));
            screen = app.Run("tap Yes");
            Assert.Contains("== Groups (Elnono.MobileAzureManager.Droid.Views.GroupsView)", screen);
            Assert.Contains("groupsListview GroupSelectableListView rows=0", screen);
            // With the last group gone, the saved list is empty.
            Assert.Equal("", Dalveno.Settings.Load("customGroups"));
        }

        // Choosing VMs for a group: its own VMs are left out, other groups' VMs hidden or shown (kept across starts), the
        // list grouped as chosen; accepting nothing is refused, accepting adds the selected VMs.
        [Fact]
        public void SelectVms_HideOrShowGrouped_GroupBy_AndAcceptAdds()
        {
            using var app = new AppFixture();
            OpenGroups(app);
            NewGroup(app, "Web", "web1");
            // Db is made without VMs, so its selection screen opens with nothing selected.
            NewGroup(app, "Db");
            app.Run(Row(app.Screen, "row groupsListview", "Db"));
            var screen = app.Run("menu tbDetails_add");
            // Web's VM is still offered, since grouped VMs are shown at first.
            Assert.Contains("| web1 |", screen);
            // web1 is in Web already: leaving the overwrite warning without an answer saves nothing.
            app.Run(Row(screen, "row selectVirtualMachinesList", "web1"));
            Assert.Contains("Do you want to overwrite the custom tags?", app.Run("menu menu_accept"));
            Assert.Contains("[x] | web1 |", app.Run("back"));
            // A second tap takes web1 out of the selection again.
            app.Run(Row(screen, "row selectVirtualMachinesList", "web1"));
            screen = app.Run("menu menu_hideGroupedVMs");
            Assert.DoesNotContain("| web1 |", screen);
            // The menu entry flips to its opposite after hiding.
            Assert.Contains("menu_showGroupedVMs \"Show grouped VMs\"", screen);

            // After a restart web1 stays hidden, so the hide choice is kept between starts.
            app.Restart();
            app.Run("up");
            app.Run("tap nav_groups");
            app.Run(Row(app.Screen, "row groupsListview", "Db"));
            screen = app.Run("menu tbDetails_add");
            Assert.DoesNotContain("| web1 |", screen);
            // Nothing is selected, so accept is refused.
            Assert.Contains("At least one virtual machine must remain in the group.", app.Run("menu menu_accept"));
            app.Run("tap OK");
            app.Run("menu menu_selectGroupedBy");
            // The first grouping option groups the list by region, with a header row per region
            // and its price.
            screen = app.Run("row List 0");
            Assert.Contains("[0] East US | $0.000", screen);
            app.Run(Row(screen, "row selectVirtualMachinesList", "sql1"));
            screen = app.Run("menu menu_accept");
            Assert.Contains("== Db (Elnono.MobileAzureManager.Droid.Views.GroupDetailsView)", screen);
            Assert.Contains("[0] sql1 |", screen);
        }

        [Fact]
        public void Groups_AfterTheTrial_AskToBuy_AndStayOnTheOverview()
        {
            using var app = new AppFixture();
            app.StartWithSampleImported();
            // Marks the trial as ended so that the Pro gate applies.
            Dalveno.Settings.Save("TrialVersionStartDate", "Ended");
            app.Run("up");
            Assert.Contains("This feature is part of the Pro version.", app.Run("tap nav_groups"));
            // Dismissing the notice leaves the app on the Overview instead of opening Groups.
            Assert.Contains("Views.OverviewView", app.Run("tap ok"));
        }
    }
}
