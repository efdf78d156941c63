using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using AzureManagement;
using Elnono.MobileAzureManager.Core.AzureApi;
using Elnono.MobileAzureManager.Core.AzureApi.Dtos;
using MobileAzureManager.Tests.Core;
using Xunit;

namespace MobileAzureManager.Tests.App
{
    // Web apps (Pro, open during the trial): the list of the active subscriptions' sites, sorting, start/stop, delete
    // and the details page, against the Azure stand-in.
    [Collection("Mvx")]
    public class WebAppsTests
    {
        /// <summary>
        /// The sample's Dev subscription id, which the last theory puts into the raw site URL.
        /// </summary>
        private const string Dev = "11111111-1111-1111-1111-111111111111";

        /// <summary>
        /// Imports the sample, opens the side menu, taps web apps and polls for up to 10 s for the
        /// expected text, because the list loads in the background after the tap returns; tests
        /// that add or clear sites pass a text only that new state shows.
        /// </summary>
        private static string OpenWebApps(AppFixture app, string expected = "contoso-shop")
        {
            app.StartWithSampleImported();
            app.Run("up");
            app.Run("tap nav_web_apps");
            return app.Until(expected);
        }

        /// <summary>
        /// Searches every subscription's web spaces for the first site of that name and gives null
        /// when none is left, which the delete tests use as proof of removal.
        /// </summary>
        private static SiteState Site(AppFixture app, string name)
        {
            lock (app.Server.State)
                return app.Server.State.Subscriptions.SelectMany(s => s.WebSpaces).SelectMany(w => w.Sites).FirstOrDefault(s => s.Name == name);
        }

        private static void AddSite(AppFixture app, int subscription, string space, string region, string name, string state)
        {
            lock (app.Server.State)
            {
                var spaces = app.Server.State.Subscriptions[subscription].WebSpaces;
                var webSpace = spaces.FirstOrDefault(w => w.Name == space);
                // The assignment inside Add leaves webSpace pointing at the new space, so the site
                // below goes into it.
                if (webSpace == null) spaces.Add(webSpace = new WebSpaceState { Name = space, GeoRegion = region });
                webSpace.Sites.Add(new SiteState { Name = name, State = state, Sku = "Standard", HostNames = { name + ".azurewebsites.net" } });
            }
        }

        [Fact]
        public void List_ShowsTheSitesOfEveryWebSpace_ReadPageByPage()
        {
            using var app = new AppFixture();
            // With a page size of 1 each answer holds one item, so all three rows show only if the
            // app reads every page.
            app.Server.State.PageSize = 1;
            AddSite(app, 0, "northeuropewebspace", "North Europe", "contoso-api", "Running");
            // The screen's mode reaches it before its menu does; the binding would log what that breaks.
            var log = new StringWriter();
            // Trace.Listeners is process-wide, so the listener is removed right after the opening,
            // before the assertions, to keep later output out of this log.
            var listener = new TextWriterTraceListener(log);
            Trace.Listeners.Add(listener);

            var screen = OpenWebApps(app, "contoso-api");

            Trace.Listeners.Remove(listener);
            Assert.DoesNotContain("WebSitesListView.Activate", log.ToString());

            // Name is the default sort (see the Sort theory), so the added contoso-api comes
            // first; only its row is checked for the action columns.
            Assert.Contains("webSiteListView MvxListView rows=3", screen);
            Assert.Contains("[0] contoso-api | Running | contoso-api.azurewebsites.net | North Europe | Start/Stop | Delete", screen);
            Assert.Contains("[1] contoso-blog | Running | contoso-blog.azurewebsites.net | West Europe", screen);
            Assert.Contains("[2] contoso-shop | Stopped | contoso-shop.azurewebsites.net | West Europe", screen);
        }

        [Fact]
        public void List_WithoutAnySite_ShowsTheEmptyListNotice()
        {
            using var app = new AppFixture();
            // Every web space goes before the start, so even the first load finds no site; no site
            // name will show, so the wait is for the notice.
            lock (app.Server.State) app.Server.State.Subscriptions.ForEach(s => s.WebSpaces.Clear());

            var screen = OpenWebApps(app, "noItemsText");

            Assert.Contains("noItemsText TextView \"No web apps found.\"", screen);
            Assert.DoesNotContain("webSiteListView", screen);
            Assert.DoesNotContain("miSort", screen);
        }

        /// <summary>
        /// The choice is a row of the sort dialog, where 3 is Name; the others add a header row per
        /// group, e.g. region gives West Europe with blog and shop, then West US with api-docs: 5
        /// rows.
        /// </summary>
        [Theory]
        [InlineData(3, "[0] api-docs |", "[1] contoso-blog |", "[2] contoso-shop |")]
        [InlineData(0, "[0] Started", "[1] contoso-blog |", "[2] Stopped", "[3] api-docs |", "[4] contoso-shop |")]
        [InlineData(1, "[0] West Europe", "[1] contoso-blog |", "[2] contoso-shop |", "[3] West US", "[4] api-docs |")]
        [InlineData(2, "[0] Dev subscription", "[1] contoso-blog |", "[2] contoso-shop |", "[3] Test subscription", "[4] api-docs |")]
        public void Sort_GroupsUnderHeaders_AndIsKeptAcrossStarts(int choice, params string[] rows)
        {
            using var app = new AppFixture();
            AddSite(app, 1, "westuswebspace", "West US", "api-docs", "Stopped");
            OpenWebApps(app, "api-docs");

            Assert.Contains("[3] [x] Name", app.Run("menu miSort"));
            var screen = app.Run("row List " + choice);
            Assert.Contains("webSiteListView MvxListView rows=" + rows.Length, screen);
            Assert.All(rows, row => Assert.Contains(row, screen));

            // Restart ends the process, so the sort seen after it must come from what the app
            // stored, not from memory.
            app.Restart();
            app.Run("up");
            app.Run("tap nav_web_apps");
            screen = app.Until("api-docs");
            Assert.All(rows, row => Assert.Contains(row, screen));
        }

        [Fact]
        public void StartAndStop_OneRowOrTheSelected_ChangeTheSitesOnTheServer()
        {
            using var app = new AppFixture();
            OpenWebApps(app);

            // Row 1 is the stopped contoso-shop; its toggle starts it, and the server state is
            // checked so the row can't merely change on the screen.
            var screen = app.Run("rowtap webSiteListView 1 website_toggle");
            Assert.Contains("[1] contoso-shop | Running", screen);
            Assert.Equal("Running", Site(app, "contoso-shop").State);

            app.Run("menu miEdit");
            app.Run("row webSiteListView 0");
            // Both selected rows now run, so Start is disabled while Stop stops both.
            Assert.Contains("miStart \"Start\" enabled=false", app.Run("row webSiteListView 1"));
            screen = app.Run("menu miStop");
            Assert.Contains("[0] contoso-blog | Stopped", screen);
            Assert.Contains("[1] contoso-shop | Stopped", screen);
            Assert.Equal("Stopped", Site(app, "contoso-blog").State);
            Assert.Equal("Stopped", Site(app, "contoso-shop").State);
        }

        [Fact]
        public void Delete_OneRowOrTheSelected_AfterConfirmation_EndsWithTheEmptyListNotice()
        {
            using var app = new AppFixture();
            AddSite(app, 1, "westuswebspace", "West US", "api-docs", "Stopped");
            OpenWebApps(app, "api-docs");

            // Cancel first must leave the three rows and the server's site; only the second Delete
            // removes api-docs, row 0 by name.
            Assert.Contains("Do you really want to delete", app.Run("rowtap webSiteListView 0 website_delete"));
            Assert.Contains("rows=3", app.Run("tap Cancel"));
            Assert.NotNull(Site(app, "api-docs"));
            app.Run("rowtap webSiteListView 0 website_delete");
            Assert.Contains("rows=2", app.Run("tap Delete"));
            Assert.Null(Site(app, "api-docs"));

            app.Run("menu miEdit");
            // Select all in edit mode takes the last two sites, so the list gives way to the empty
            // notice.
            app.Run("menu miSelectAll");
            app.Run("menu miDelete");
            var screen = app.Run("tap Delete");
            Assert.Contains("noItemsText TextView \"No web apps found.\"", screen);
            Assert.DoesNotContain("webSiteListView", screen);
            Assert.Null(Site(app, "contoso-blog"));
            Assert.Null(Site(app, "contoso-shop"));
        }

        [Fact]
        public void SwipeRefresh_ShowsWhatChangedOnTheServer()
        {
            using var app = new AppFixture();
            OpenWebApps(app);
            AddSite(app, 1, "westuswebspace", "West US", "api-docs", "Running");
            lock (app.Server.State)
            {
                // Site takes the same lock again; a Monitor lock is reentrant for its own thread,
                // so this doesn't block.
                Site(app, "contoso-shop").State = "Running";
                // Index 0 of the Dev subscription's first web space is contoso-blog, so two rows
                // remain: the new api-docs and the now running shop.
                app.Server.State.Subscriptions[0].WebSpaces[0].Sites.RemoveAt(0);
            }

            // The swipe reload ends in the background, hence the wait for the new site.
            app.Run("refresh swipeContainer");
            var screen = app.Until("api-docs");

            Assert.Contains("rows=2", screen);
            Assert.Contains("[0] api-docs | Running | api-docs.azurewebsites.net | West US", screen);
            Assert.Contains("[1] contoso-shop | Running", screen);
        }

        [Fact]
        public void Details_ShowTheSite_Refresh_StartStop_AndDelete()
        {
            using var app = new AppFixture();
            OpenWebApps(app);

            // Outside edit mode a row tap opens the details; Stop is disabled because the site is
            // stopped.
            var screen = app.Run("row webSiteListView 1");
            Assert.Contains("website_details_name TextView \"contoso-shop\"", screen);
            Assert.Contains("website_details_status TextView \"Stopped\"", screen);
            Assert.Contains("website_details_sku TextView \"Shared\"", screen);
            Assert.Contains("[0] contoso-shop.azurewebsites.net", screen);
            Assert.Contains("website_details_stop Button \"Stop\" enabled=false", screen);

            // The state changes behind the app, so only the refresh can show Running; toggle and
            // start are then checked on the server too.
            lock (app.Server.State) Site(app, "contoso-shop").State = "Running";
            Assert.Contains("website_details_status TextView \"Running\"", app.Run("tap website_details_refresh"));
            Assert.Contains("website_details_status TextView \"Stopped\"", app.Run("tap website_details_toggle"));
            Assert.Equal("Stopped", Site(app, "contoso-shop").State);
            Assert.Contains("website_details_status TextView \"Running\"", app.Run("tap website_details_start"));
            Assert.Equal("Running", Site(app, "contoso-shop").State);

            Assert.Contains("Do you really want to delete this web app?", app.Run("menu miDelete"));
            screen = app.Run("tap Delete");
            Assert.Contains("Views.WebSitesListView", screen);
            Assert.DoesNotContain("contoso-shop", screen);
            Assert.Null(Site(app, "contoso-shop"));
        }

        [Fact]
        public void Details_OfASiteGoneOnTheServer_CloseOnRefresh()
        {
            using var app = new AppFixture();
            OpenWebApps(app);
            app.Run("row webSiteListView 0");
            // Row 0 is contoso-blog, the site removed here, so the details refresh finds it gone
            // and closes back to a one-row list.
            lock (app.Server.State) app.Server.State.Subscriptions[0].WebSpaces[0].Sites.RemoveAt(0);

            var screen = app.Run("tap website_details_refresh");

            Assert.Contains("Views.WebSitesListView", screen);
            Assert.Contains("rows=1", screen);
            Assert.DoesNotContain("contoso-blog", screen);
        }

        // The web apps are Pro: after the trial (it ended between two starts) the web apps ask to buy and, refused, are
        // not opened; the app stays home.
        [Fact]
        public void AfterTheTrialEnded_WebAppsAskToBuy_AndStayHomeWhenRefused()
        {
            using var app = new AppFixture();
            app.StartWithSampleImported();
            // The callback edits the stored preferences between the two runs, so the app starts
            // already past the trial.
            var screen = app.Restart(data =>
            {
                var prefs = Path.Combine(data, "shared_prefs", "com.Elnono.MobileAzureManager.Droid_preferences.xml");
                // Eight days back passes the 7-day trial; the invariant culture keeps the date
                // format the same on every machine.
                var ended = DateTime.UtcNow.AddDays(-8).ToString(CultureInfo.InvariantCulture);
                // Group 1 keeps the opening tag and the old date is dropped; ${1} is braced
                // because the new date begins with a digit, and $1 followed by it would name
                // another group.
                File.WriteAllText(prefs, Regex.Replace(File.ReadAllText(prefs), "(name=\"TrialVersionStartDate\">)[^<]*", "${1}" + ended));
            });
            Assert.Contains("Your trial of the Pro version has ended.", screen);
            app.Run("tap ok");
            app.Run("up");

            Assert.Contains("This feature is part of the Pro version.", app.Run("tap nav_web_apps"));
            screen = app.Run("tap ok");
            Assert.Contains("Views.OverviewView", screen);
            Assert.DoesNotContain("dialog", screen);
        }

        // Site members are read in DataContract (alphabetical) order; the stand-in answers so, an element out of that
        // order is lost.
        [Theory]
        [InlineData(null, "")]
        [InlineData("Name", "EnabledHostNames")]
        [InlineData("State", "EnabledHostNames Name SKU")]
        public async Task SiteResponse_IsReadInDataContractOrder(string moveToFront, string lost)
        {
            CoreServices.Register();
            using var server = AzureManagementServer.Start();
            using var http = new HttpClient();
            // The Service Management REST API expects an x-ms-version header on each request.
            http.DefaultRequestHeaders.Add("x-ms-version", "2014-05-01");
            var xml = await http.GetStringAsync(server.BaseUrl + Dev + "/services/webspaces/westeuropewebspace/sites/contoso-blog");
            if (moveToFront != null)
            {
                // The lazy match takes the element with its content up to its own closing tag; it
                // is cut out and put back right after the opening Site tag, so it comes first.
                var element = Regex.Match(xml, "<" + moveToFront + "\\b.*?</" + moveToFront + ">").Value;
                xml = Regex.Replace(xml.Replace(element, ""), "^<Site[^>]*>", m => m.Value + element);
            }

            var site = AzureResponseHelper.Deserialize<WebSiteDto>(xml);

            // The members are listed in alphabetical order, as the serializer reads them;
            // ?.Single() gives null when the host names were not read.
            var read = new (string Name, object Value)[] { ("EnabledHostNames", site.EnabledHostNames?.Single()), ("Name", site.Name), ("SKU", site.SKU), ("State", site.State), ("WebSpace", site.WebSpaceName) };
            // The names of the members left null, joined by spaces; empty when all were read.
            Assert.Equal(lost, string.Join(" ", read.Where(r => r.Value == null).Select(r => r.Name)));
            // The expected values are kept only where a value was read and compared in order, e.g.
            // with State moved to the front only Running and westeuropewebspace remain on each
            // side.
            Assert.Equal(new object[] { "contoso-blog.azurewebsites.net", "contoso-blog", "Free", "Running", "westeuropewebspace" }.Where((v, i) => read[i].Value != null), read.Select(r => r.Value).Where(v => v != null));
        }
    }
}
