/*
 * Requests pages from the example host over HTTP through ExampleHost's Page, Post, PostBack, Get
 * and Nodes, acting as different users. The tests check the HTML that the web part page, the
 * settings page and ajaxload.ashx render, using string and regex matches. The class shares the
 * "Example host" xUnit collection, so its tests do not run in parallel with other tests in that
 * collection. Most tests use a new "p"+guid id, so the settings they store do not collide, while a
 * few use the fixed id of the web part on the start page. The last test starts a second host on
 * another port with changed farm properties and stops it again.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Web.Tests.ExampleHost;

namespace Web.Tests
{
    // The web part page, the settings page and ajaxload.ashx in the example host
    [Collection("Example host")]
    public class PageTests
    {
        /// <summary>
        /// The id of the web part on /default.aspx; the assertions on that page check it in the
        /// main div, the start script and the menu.
        /// </summary>
        const string WebPart = "g_e2c5a467_7e70_4718_9b06_26c16e2c7ef4";
        const string Settings = "/_layouts/15/jalneraNav/TreeViewSettings.aspx?wpid=";

        // The web part's controls as a user sees them; without a licence one answer in 16 is the placeholder
        static string Tree(string user, string path)
        {
            // Tree asks again, up to 20 times, until the toolbar class shows up. It returns the
            // last answer, which can still be the placeholder if every try returned it.
            string html = "";
            for (int i = 0; i < 20 && !html.Contains("jalneraNavTVTB"); i++) html = Page(user, path);
            return html;
        }

        static string[] Buttons(string html)
        {
            // Collects the title of each div whose title attribute is followed directly by
            // onclick, in page order, so the assertions check both which toolbar buttons appear
            // and their order.
            return Regex.Matches(html, "<div title=\"([^\"]*)\" onclick").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        [Fact]
        public void TheWebPartRendersToolbarTreeAndStartScript()
        {
            string html = Tree("admin", "/default.aspx");
            Assert.Contains("<div id=\"TVMain" + WebPart + "\">", html);
            // The admin gets an extra "admin" class and a Settings button; the reader below gets
            // neither.
            Assert.Contains("class=\"jalneraNavTVTB admin\"", html);
            Assert.Equal(new[] { "Refresh", "Filter", "Clear filter", "Clear sort order", "Settings" }, Buttons(html));
            Assert.Contains("/_layouts/15/jalneraNav/jquery-1.7.1.min.js", html);
            Assert.Contains("/_layouts/15/jalneraNav/TreeViewMain.js?v=228", html);
            Assert.Contains("&quot;wpid&quot;: &quot;" + WebPart + "&quot;", html);
            Assert.Contains("$.jalnera2.Navigation.TVCreate('" + WebPart + "');", html);
            Assert.Contains("src='http://127.0.0.1:8480/_layouts/15/images/jalneraNav/loader7.gif'", html);

            string reader = Tree("reader", "/default.aspx");
            Assert.Contains("class=\"jalneraNavTVTB\"", reader);
            Assert.Equal(new[] { "Refresh", "Filter", "Clear filter", "Clear sort order" }, Buttons(reader));
        }

        [Fact]
        public void TheToolbarFollowsTheRightsOfTheSettings()
        {
            string id = "p" + Guid.NewGuid().ToString("N");
            // With these rights the editor sees Clear sort order and Settings but no Filter, and
            // the reader only Refresh. The stored styles come back with "#TVMain" suffixed by the
            // id and the CSS comment removed.
            Post("admin", "SetConfig", "{\"id\":\"" + id + "\",\"config\":{\"AllowFilter\":1,\"AllowSort\":2,\"AllowConfig\":2,\"StylesOuterArea\":\"#TVMain { color: red; } /* note */\"}}");
            Assert.Equal(new[] { "Refresh", "Clear sort order", "Settings" }, Buttons(Tree("editor", "/_layouts/15/jalneraNav/ajaxload.ashx?cmd=control&wpid=" + id)));
            Assert.Equal(new[] { "Refresh" }, Buttons(Tree("reader", "/_layouts/15/jalneraNav/ajaxload.ashx?cmd=control&wpid=" + id)));
            Assert.Contains("<style type=\"text/css\">#TVMain" + id + " { color: red; }</style>", Tree("reader", "/_layouts/15/jalneraNav/ajaxload.ashx?cmd=control&wpid=" + id));
        }

        [Fact]
        public void WithoutALicenseTheTreeIsSometimesThePlaceholder()
        {
            // With 160 requests and one placeholder in 16, about 10 are expected. The band of 1 to
            // 40 fails only when the placeholder never appears or appears far too often.
            int placeholders = Enumerable.Range(0, 160).Count(i => Page("admin", "/_layouts/15/jalneraNav/ajaxload.ashx?cmd=control&wpid=lic").Contains("SharePoint VelteRen Evaluation Version"));
            Assert.InRange(placeholders, 1, 40);
        }

        [Fact]
        public void TheWebPartMenuHasSettingsBeforeEdit()
        {
            // The non-greedy match captures the first menu list. The regex is anchored at its
            // start, so Settings must be the first item and must be followed directly by the Edit
            // item.
            string menu = Regex.Match(Tree("admin", "/default.aspx"), "<ul class=\"ms-wpmenu\">(.*?)</ul>").Groups[1].Value;
            Assert.Matches("^<li id=\"\"><a href=\"javascript:\\$.jalnera2.Navigation.OpenSettingsDialog\\(&#39;http://127.0.0.1:8480/_layouts/15/jalneraNav/TreeViewSettings.aspx\\?wpid=" + WebPart + "&#39;\\)\">Settings</a></li><li id=\"MSOMenu_Edit\">", menu);
        }

        [Fact]
        public void DeletingTheWebPartClearsItsStateFilterAndSort()
        {
            const string HR = "W22222222000000000000000000000002", IT = "W22222222000000000000000000000004", Tasks = "F39424161b8a1eef3a6a2e2b93f68a8b1";
            // Before the delete, admin and editor both open HR, admin filters IT and moves Tasks
            // to position 0, so the root reads Tasks, HR, Documents.
            Get("admin", "/", "JNodes?id=" + WebPart + "&node=" + HR);
            Get("editor", "/", "JNodes?id=" + WebPart + "&node=" + HR);
            Get("admin", "/", "Filter?id=" + WebPart + "&node=" + IT + "&state=true");
            Get("admin", "/", "Sort?id=" + WebPart + "&node=0&sortnode=" + Tasks + ".0");
            Assert.Equal("Tasks,HR,Documents", string.Join(",", Nodes("admin", "/", "JNodes?id=" + WebPart + "&node=0").Select(n => n.title)));

            // After the delete postback, the same id yields the unsorted, unfiltered root. HR is
            // back at state 1 for both users, so the state, filter and sort of every user of the
            // web part were removed.
            string after = PostBack("admin", "/default.aspx", "WebPartManager", "delete:" + WebPart);
            Assert.DoesNotContain("TVMain" + WebPart, after);
            var nodes = Nodes("admin", "/", "JNodes?id=" + WebPart + "&node=0");
            Assert.Equal("HR,IT,Documents,Tasks", string.Join(",", nodes.Select(n => n.title)));
            Assert.Equal(1, nodes[0].state);
            Assert.Equal(1, Nodes("editor", "/", "JNodes?id=" + WebPart + "&node=0")[0].state);
        }

        [Fact]
        public void TheSettingsPageShowsTheStoredSettings()
        {
            string id = "p" + Guid.NewGuid().ToString("N");
            // The root list is given by its id, and the page must mark the Tasks option as
            // selected. Sub-webs appear in the web dropdown with dotted indentation.
            Post("admin", "SetConfig", "{\"id\":\"" + id + "\",\"config\":{\"TopNode\":\"Company\",\"RootList\":\"33333333-0000-0000-0000-000000000002\"}}");
            string html = Page("admin", Settings + id);
            Assert.Contains("value=\"Company\"", html);
            Assert.Contains("<option selected=\"selected\" value=\"33333333-0000-0000-0000-000000000002\">Tasks</option>", html);
            Assert.Contains("<option value=\"/hr/jobs\">.... Jobs</option>", html);
            foreach (string page in new[] { "Page1", "Page2", "Page3", "Page4", "Page5" })
                Assert.Matches("<div id=\"Settings_" + page + "\" class=\"jalneraNavSettingsPage\">\\s*<TABLE", html);

            // a site collection that the lookup found and Save stored
            Post("admin", "SetConfig", "{\"id\":\"" + id + "\",\"config\":{\"RootCollection\":\"/sites/team\",\"RootWeb\":\"0\"}}");
            // Once a root collection is stored, the web dropdown no longer lists the portal's Jobs
            // web.
            html = Page("admin", Settings + id);
            Assert.Contains("<option selected=\"selected\" value=\"/sites/team\">/sites/team</option>", html);
            Assert.DoesNotContain(".... Jobs", html);
        }

        [Fact]
        public void SettingsPostbacksRefreshWhatDependsOnThem()
        {
            string id = "p" + Guid.NewGuid().ToString("N");
            Post("admin", "SetConfig", "{\"id\":\"Global3\",\"config\":{\"TopNode\":\"Shared\",\"ShowIcons\":false}}");
            // Choosing context 3 must load the configuration stored under "Global3" into the form,
            // including its TopNode and the unchecked Show icons box.
            string shared = PostBack("admin", Settings + id, "Settings$lbContext", "", "Settings$lbContext=3");
            Assert.Contains("value=\"Shared\"", shared);
            Assert.Matches("type=\"checkbox\" name=\"[^\"]*\" /><label for=\"[^\"]*\">Show icons</label>", shared);

            // With mode 1 chosen, the root web field is no longer rendered.
            Assert.DoesNotContain("Settings$lbRootWeb", PostBack("admin", Settings + id, "Settings$lbMode", "", "Settings$lbMode=1"));

            // The collection lookup reads the typed URL from the Settings$ctl05 field and selects
            // the matching collection.
            string team = PostBack("admin", Settings + id, "Settings$lbCollectionLookup", "", "Settings$ctl05=/sites/team");
            Assert.Contains("<option selected=\"selected\" value=\"/sites/team\">/sites/team</option>", team);
            Assert.DoesNotContain(".... Jobs", team);

            // Choosing /hr as the root web fills the options from that web, so Policies appears
            // and the portal's Tasks does not.
            string hr = PostBack("admin", Settings + id, "Settings$lbRootWeb", "", "Settings$lbRootWeb=/hr");
            Assert.Contains(">Policies</option>", hr);
            Assert.DoesNotContain(">Tasks</option>", hr);
        }

        [Fact]
        public void SaveStoresTheSettingsAndClosesTheDialog()
        {
            string id = "p" + Guid.NewGuid().ToString("N");
            string answer = PostBack("admin", Settings + id, "Settings$UpdatePanel1", "save", "Settings$lbMode=1");
            Assert.Contains("TreeViewSettingsOk_Click('" + id + "');", answer);
            Assert.Contains("TreeViewSettingsOk_Click('O\\u0027Neil');", PostBack("admin", Settings + "O%27Neil", "Settings$UpdatePanel1", "save"));
            // GetConfig returns the configuration as a JSON string inside the answer, hence the
            // escaped quotes.
            Assert.Contains("\\\"Mode\\\":\\\"1\\\"", Get("admin", "/", "GetConfig?id=" + id));
            // The saved Mode 1 makes the tree list the site collections Portal and Team.
            Assert.Equal(new[] { "Portal", "Team" }, Nodes("admin", "/", "JNodes?id=" + id + "&node=0").Select(n => n.title.Replace("Example: ", "")).ToArray());
            Assert.Equal(new[] { "Refresh", "Filter", "Clear filter", "Clear sort order" }, Buttons(Tree("reader", "/_layouts/15/jalneraNav/ajaxload.ashx?cmd=control&wpid=" + id)));
        }

        [Fact]
        public void TheClearLinksClearState()
        {
            string id = "p" + Guid.NewGuid().ToString("N");
            Get("admin", "/", "JNodes?id=" + id + "&node=W22222222000000000000000000000002");
            // Opening HR gives it state 2. The state maintenance link postback must bring it back
            // to 1.
            Assert.Equal(2, Nodes("admin", "/", "JNodes?id=" + id + "&node=0")[0].state);
            PostBack("admin", Settings + id, "Settings$lbStateMaintenance", "");
            Assert.Equal(1, Nodes("admin", "/", "JNodes?id=" + id + "&node=0")[0].state);
        }

        [Fact]
        public void TheEmbedPageShowsIdCodeConfigurationVersionAndLicense()
        {
            string html = Page("admin", Settings + "embed1");
            Assert.Contains("embed1", html);
            // The embed page must show the loader and service URLs and the configuration that a
            // page with this id needs.
            Assert.Contains("/_layouts/15/jalneraNav/ajaxload.ashx?cmd=core", html);
            Assert.Contains("/_vti_bin/jalneraNav/TreeViewService.svc/JNodes?callback=?", html);
            Assert.Contains("{&quot;Context&quot;:&quot;0&quot;", html);
            Assert.Contains("Version: 1.24 Build 20170109", html);
            Assert.Contains("Version: Evaluation", html);
        }

        [Fact]
        public void AjaxLoadServesTheEmbedScriptAFrameAndTheControls()
        {
            // The core command returns the embed script. The frame command echoes the frame id and
            // includes the page CSS, while the control command returns only the tree markup
            // without that CSS.
            Assert.Contains("mrnavembed = {", Page("admin", "/_layouts/15/jalneraNav/ajaxload.ashx?cmd=core"));
            string frame = Page("admin", "/_layouts/15/jalneraNav/ajaxload.ashx?cmd=frame&wpid=emb&frameid=bX");
            Assert.Contains("var frameid = 'bX';", frame);
            Assert.Contains("corev15.css", frame);
            string control = Tree("admin", "/_layouts/15/jalneraNav/ajaxload.ashx?cmd=control&wpid=emb");
            Assert.StartsWith("<div id=\"TVMainemb\">", control.Trim());
            Assert.DoesNotContain("corev15.css", control);
        }
            [Fact]
        public void FarmPropertiesLeaveJQueryAndJQueryUIOut()
        {
            // Four levels up from the test binaries is the directory that holds example/.
            string top = System.IO.Path.GetFullPath(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
            string farm = System.IO.Path.GetTempFileName();
            // The copy of farm.xml moves the host to another port and inserts the two jQuery
            // properties just before the admin user element.
            System.IO.File.WriteAllText(farm, System.IO.File.ReadAllText(System.IO.Path.Combine(top, "example", "farm.xml"))
                .Replace("127.0.0.1:8480", "127.0.0.1:8490")
                .Replace("<User Login=\"admin\"", "<Property Key=\"jalneraDisableJQuery\" Value=\"true\" /><Property Key=\"jalneraDisableJQueryUI\" Value=\"true\" /><User Login=\"admin\""));
            string site = System.IO.Path.Combine(top, "example", "site-properties");
            // run.sh is given the site directory, and FARM and PORT point it at the copied farm
            // file and the new port.
            var start = new System.Diagnostics.ProcessStartInfo("bash", "example/run.sh \"" + site + "\"") { WorkingDirectory = top, UseShellExecute = false };
            start.EnvironmentVariables["FARM"] = farm;
            start.EnvironmentVariables["PORT"] = "8490";
            System.Diagnostics.Process.Start(start).WaitForExit();
            try
            {
                string html = "";
                using (var client = new System.Net.WebClient())
                {
                    client.Headers[System.Net.HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("admin:admin"));
                    // Polls up to 60 times, sleeping half a second only after a failed connection,
                    // until the toolbar appears.
                    for (int i = 0; i < 60 && !html.Contains("jalneraNavTVTB"); i++)
                        try { html = client.DownloadString("http://127.0.0.1:8490/default.aspx"); }
                        catch (System.Net.WebException) { System.Threading.Thread.Sleep(500); }
                }
                Assert.Contains("/_layouts/15/jalneraNav/TreeViewMain.js", html);
                // With both properties set, the page still loads the main script but none of the
                // jQuery or jQuery UI files.
                Assert.DoesNotContain("jquery-1.7.1.min.js", html);
                Assert.DoesNotContain("jquery-ui-1.8.10.custom.min.js", html);
                Assert.DoesNotContain("jquery-ui-1.8.17.custom.css", html);
            }
            finally
            {
                // Stops the processes whose ids are in the site directory's pids file, then
                // deletes the temporary farm file.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("bash", "-c \"kill $(cat pids)\"") { WorkingDirectory = site, UseShellExecute = false }).WaitForExit();
                System.IO.File.Delete(farm);
            }
        }
    }
}
