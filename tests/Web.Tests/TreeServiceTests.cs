/*
 * Calls the tree service's JNodes and related commands over HTTP on the example farm through
 * ExampleHost, and checks the titles, state, selection, href and children of the returned Jnode
 * items. Id gives each call or test a new "h"+guid web part id, so the open, filter and sort state
 * stored by one test does not reach another. Config appends a URL-escaped JSON configuration,
 * which the request carries alongside its id. Node ids can be joined with '.', as in Jobs.HR, to
 * name a node by its path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using selveLix;
using Xunit;
using static Web.Tests.ExampleHost;

namespace Web.Tests
{
    // The tree service over HTTP on the example farm (example/farm.xml)
    [Collection("Example host")]
    public class TreeServiceTests
    {
        const string HR = "W22222222000000000000000000000002", Jobs = "W22222222000000000000000000000003";
        const string Tasks = "F39424161b8a1eef3a6a2e2b93f68a8b1", Documents = "Ffefe2976caedcc308bf8120881877e29";

        static string Id() { return "h" + Guid.NewGuid().ToString("N"); }

        /// <summary>
        /// Requests are made as admin on the root web unless the caller names another user or web.
        /// </summary>
        static List<Jnode> JNodes(string id, string node, string query = "", string user = "admin", string web = "/")
        {
            return Nodes(user, web, "JNodes?id=" + id + "&node=" + node + query);
        }

        static string Config(string json) { return "&config=" + Uri.EscapeDataString(json); }

        static string[] Titles(IEnumerable<Jnode> nodes) { return nodes.Select(n => n.title).ToArray(); }

        [Fact]
        public void TheRootListsTheStartWebsSubWebsAndLists()
        {
            // The default root lists HR, IT, Documents and Tasks, in that order. HR has state 1
            // and links to its web.
            List<Jnode> root = JNodes(Id(), "0");
            Assert.Equal(new[] { "HR", "IT", "Documents", "Tasks" }, Titles(root));
            Assert.Equal(1, root[0].state);
            Assert.Equal("http://127.0.0.1:8480/hr", root[0].href);
        }

        [Fact]
        public void AWebsIdPathListsItsChildren()
        {
            Assert.Equal(new[] { "Jobs", "Policies" }, Titles(JNodes(Id(), HR)));
            // The dotted id names Jobs under HR, and its answer is the child of Jobs.
            Assert.Equal(new[] { "Open positions" }, Titles(JNodes(Id(), Jobs + "." + HR)));
        }

        [Fact]
        public void ATopWebOrATopNodeStandsAboveTheTree()
        {
            // ShowTopWeb wraps the usual root in a single Portal node whose children come in the
            // same answer.
            Jnode web = JNodes(Id(), "0", Config("{\"ShowTopWeb\":true}")).Single();
            Assert.Equal("Portal", web.title);
            Assert.Equal(new[] { "HR", "IT", "Documents", "Tasks" }, Titles(web.children));

            string id = Id();
            Jnode top = JNodes(id, "0", Config("{\"TopNode\":\"Start\"}")).Single();
            Assert.Equal("Start", top.title);
            // The top node's children are fetched by its id, and the same config is sent again for
            // that call.
            Assert.Equal(new[] { "HR", "IT", "Documents", "Tasks" }, Titles(JNodes(id, top.id, Config("{\"TopNode\":\"Start\"}"))));
        }

        [Fact]
        public void ARootListShowsFoldersFilesAndItemsByTheFlags()
        {
            // By default the root list itself is the single node. Without ShowTopList its folders
            // appear, and the flags add files or items.
            Assert.Equal(new[] { "Shared Documents" }, Titles(JNodes(Id(), "0", Config("{\"RootListName\":\"Documents\"}"))));
            Assert.Equal(new[] { "Reports" }, Titles(JNodes(Id(), "0", Config("{\"RootListName\":\"Documents\",\"ShowTopList\":false}"))));
            Assert.Equal(new[] { "Reports", "welcome.docx" }, Titles(JNodes(Id(), "0", Config("{\"RootListName\":\"Documents\",\"ShowTopList\":false,\"ShowFileChildren\":true}"))));
            Assert.Equal(new[] { "Plan", "Build" }, Titles(JNodes(Id(), "0", Config("{\"RootList\":\"33333333-0000-0000-0000-000000000002\",\"ShowTopList\":false,\"ShowItemChildren\":true}"))));
        }

        [Fact]
        public void QuickLaunchAndTopNavigationNodesOpenToTheirChildren()
        {
            string config = Config("{\"ShowQuickNav\":true,\"ShowGlobalNav\":true}");
            List<Jnode> root = JNodes(Id(), "0", config);
            // Turning on both navigations puts Portal, Home and Help ahead of the webs and lists.
            // The third node links to its external URL.
            Assert.Equal(new[] { "Portal", "Home", "Help", "HR", "IT", "Documents", "Tasks" }, Titles(root));
            Assert.Equal("https://help.example/", root[2].href);
            Assert.Equal(new[] { "HR" }, Titles(JNodes(Id(), root[0].id, config)));
            Assert.Equal(new[] { "News" }, Titles(JNodes(Id(), root[1].id, config)));

            string id = Id();
            // Opening root[1] under this id stores it as open, so the later root answer for the
            // same id carries its children.
            JNodes(id, root[1].id, config);
            Assert.Equal(new[] { "News" }, Titles(JNodes(id, "0", config)[1].children));
            Assert.Equal(new[] { "HR" }, Titles(JNodes(Id(), "0", Config("{\"ShowQuickNav\":true,\"ShowGlobalNav\":true,\"ExpandDepth\":1}"))[0].children));
        }

        [Fact]
        public void ListsHaveAnExpanderWhereTheirContentsAreShown()
        {
            string items = Config("{\"ShowItemChildren\":true}");
            // With items shown, Tasks (index 3) gets state 1, an expander.
            Assert.Equal(1, JNodes(Id(), "0", items)[3].state);
            Assert.Equal(new[] { "Plan", "Build" }, Titles(JNodes(Id(), Tasks, items)));

            string depth = Config("{\"MaxDataBindDepth\":3,\"ShowFolderChildren\":true,\"ShowFileChildren\":true,\"ShowItemChildren\":true}");
            List<Jnode> root = JNodes(Id(), "0", depth);
            Assert.Equal(new[] { "HR", "IT", "Documents", "Tasks" }, Titles(root));
            Assert.Equal(1, root[2].state);
            Assert.Equal(new[] { "Reports", "welcome.docx" }, Titles(JNodes(Id(), Documents, depth)));

            // a library that holds two folders and no file has nothing to open where only files are shown
            Assert.Equal(0, JNodes(Id(), "0", Config("{\"RootListName\":\"Minutes\",\"ShowFileChildren\":true,\"ShowFolderChildren\":false}"), web: "/sites/team").Single().state);
        }

        [Fact]
        public void ExpandDepthOpensWebsListsAndFoldersInTheSameAnswer()
        {
            // ExpandDepth 2 returns two levels below the root in one answer: HR's sub-webs, Jobs'
            // child and the folder of Documents.
            List<Jnode> root = JNodes(Id(), "0", Config("{\"ExpandDepth\":2}"));
            Assert.Equal(new[] { "Jobs", "Policies" }, Titles(root[0].children));
            Assert.Equal(new[] { "Open positions" }, Titles(root[0].children[0].children));
            Assert.Equal(new[] { "Reports" }, Titles(root[2].children));
        }

        [Fact]
        public void AnOpenedNodeComesBackOpenForItsUserUntilClosed()
        {
            string id = Id();
            JNodes(id, HR, user: "editor");
            Assert.Equal(2, JNodes(id, "0", user: "editor")[0].state);
            Assert.Equal(1, JNodes(id, "0", user: "reader")[0].state);

            Get("editor", "/", "CloseNode?id=" + id + "&node=" + HR);
            Assert.Equal(1, JNodes(id, "0", user: "editor")[0].state);
        }

        [Fact]
        public void TheCurrentUrlMarksItsFolder()
        {
            // The current URL opens Documents at its Reports folder. Both are marked selected, and
            // Documents comes back with that single child.
            string cururl = "&cururl=" + Uri.EscapeDataString("http://127.0.0.1:8480/Shared Documents/Forms/AllItems.aspx?RootFolder=/Shared Documents/Reports");
            Jnode documents = JNodes(Id(), "0", cururl)[2];
            Assert.Equal(1, documents.selected);
            Assert.Equal("Reports", documents.children.Single().title);
            Assert.Equal(1, documents.children.Single().selected);
        }

        [Fact]
        public void ExcludeFiltersHideByTitleAndUrlPlainOrRegex()
        {
            // Plain filters match part of a string: "Doc" hides Documents by title and "/it" hides
            // IT by URL. The "[Regex]" prefix switches to a regular expression, which here hides
            // all nodes but IT.
            Assert.Equal(new[] { "HR", "Tasks" }, Titles(JNodes(Id(), "0", Config("{\"ExcludeFilter\":\"Doc\",\"ExcludeFilterURL\":\"/it\"}"))));
            Assert.Equal(new[] { "IT" }, Titles(JNodes(Id(), "0", Config("{\"ExcludeFilter\":\"[Regex]^(HR|Tasks)$\",\"ExcludeFilterURL\":\"[Regex]Shared\\\\sDoc\"}"))));
        }

        [Fact]
        public void SiteCollectionsOfTheWebApplicationArePaged()
        {
            string config = Config("{\"Mode\":\"1\",\"AutoExpandToWeb\":false}");
            Assert.Equal(new[] { "Portal", "Team" }, Titles(JNodes(Id(), "0", config)));
            // startindex 1 with maxitems 1 skips Portal and returns only Team.
            Assert.Equal(new[] { "Team" }, Titles(JNodes(Id(), "0", "&startindex=1&maxitems=1" + config)));
            // ShowCollectionURL puts the collection URL and " - " ahead of the title.
            Assert.Equal(new[] { "127.0.0.1:8480/sites/team - Team" }, Titles(JNodes(Id(), "0", "&startindex=1&maxitems=1" + Config("{\"Mode\":\"1\",\"ShowCollectionURL\":true}"))));
        }

        [Fact]
        public void TheFarmsSiteCollectionsComeFromTheCustomEnumerator()
        {
            Assert.Equal(new[] { "Example: Archive", "Example: Portal", "Example: Team" }, Titles(JNodes(Id(), "0", Config("{\"Mode\":\"2\",\"AutoExpandToWeb\":false}"))));
        }

        [Fact]
        public void FilteredNodesAreHiddenOrShownSelectedUntilCleared()
        {
            string id = Id();
            Get("admin", "/", "Filter?id=" + id + "&node=" + HR + "&state=true");
            Get("admin", "/", "Filter?id=" + id + "&node=" + Tasks + "&state=true");
            // Filtered nodes are left out by default. With filterselect=true all four come back,
            // and HR and Tasks are marked selected.
            Assert.Equal(new[] { "IT", "Documents" }, Titles(JNodes(id, "0")));
            Assert.Equal(new[] { 1, 0, 0, 1 }, JNodes(id, "0", "&filterselect=true").Select(n => n.selected));

            Get("admin", "/", "ClearFilter?id=" + id);
            Assert.Equal(4, JNodes(id, "0").Count);
        }

        [Fact]
        public void ASortedNodeKeepsItsPlaceUntilCleared()
        {
            string id = Id();
            // The sortnode value is the node id, '.', then its new position. Starting from HR, IT,
            // Documents, Tasks, moving Tasks to 0 gives Tasks, HR, IT, Documents, and then moving
            // HR to 2 gives Tasks, IT, HR, Documents.
            Get("admin", "/", "Sort?id=" + id + "&node=0&sortnode=" + Tasks + ".0");
            Get("admin", "/", "Sort?id=" + id + "&node=0&sortnode=" + HR + ".2");
            Assert.Equal(new[] { "Tasks", "IT", "HR", "Documents" }, Titles(JNodes(id, "0")));

            Get("admin", "/", "ClearSort?id=" + id);
            Assert.Equal(new[] { "HR", "IT", "Documents", "Tasks" }, Titles(JNodes(id, "0")));

            // a sort node without its new place is refused
            Assert.Throws<WebException>(() => Get("admin", "/", "Sort?id=" + id + "&node=0&sortnode=" + Tasks));
        }

        [Fact]
        public void AStoredConfigurationIsReadBackAndUsed()
        {
            string id = Id();
            Post("admin", "SetConfig", "{\"id\":\"" + id + "\",\"config\":{\"TopNode\":\"Company\",\"ExpandDepth\":1}}");
            string config = Get("admin", "/", "GetConfig?id=" + id);
            // GetConfig returns the configuration as an escaped JSON string, hence the
            // backslashes.
            Assert.Contains("\\\"TopNode\\\":\\\"Company\\\"", config);
            Assert.Contains("\\\"ExpandDepth\\\":1", config);
            Assert.Equal("Company", JNodes(id, "0").Single().title);

            // Storing an empty TopNode brings back the default root.
            Post("admin", "SetConfig", "{\"id\":\"" + id + "\",\"config\":{\"TopNode\":\"\"}}");
            Assert.Equal(new[] { "HR", "IT", "Documents", "Tasks" }, Titles(JNodes(id, "0")));

            // a user who may not change the list is refused, and the tree keeps the stored configuration
            Assert.Throws<WebException>(() => Post("reader", "SetConfig", "{\"id\":\"" + id + "\",\"config\":{\"TopNode\":\"Company\"}}"));
            Assert.Equal(new[] { "HR", "IT", "Documents", "Tasks" }, Titles(JNodes(id, "0")));
        }

        [Fact]
        public void TheGlobalNavigationComesAsNodes()
        {
            // The global navigation comes back as one Portal node whose children carry their own
            // children.
            Jnode portal = Nodes("admin", "/", "WebGlobalPortalNodes").Single();
            Assert.Equal("Portal", portal.title);
            Assert.Equal(new[] { "HR", "IT", "Portal" }, Titles(portal.children));
            Assert.Equal(new[] { "Jobs" }, Titles(portal.children[0].children));
        }

        [Fact]
        public void RequestsWithoutValidCredentialsAreRefused()
        {
            foreach (string user in new[] { null, "nobody" })
            {
                // A request with no user and one with an unknown user must both fail with 401.
                WebException refused = Assert.Throws<WebException>(() => JNodes(Id(), "0", user: user));
                Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)refused.Response).StatusCode);
            }
        }

        [Fact]
        public void AnArgumentThatIsNotItsTypeIsABadRequest()
        {
            // A non-numeric startindex gives 400, and a valid request made right after must still
            // return the four root nodes.
            WebException refused = Assert.Throws<WebException>(() => JNodes(Id(), "0", "&startindex=abc"));
            Assert.Equal(HttpStatusCode.BadRequest, ((HttpWebResponse)refused.Response).StatusCode);
            Assert.Equal(4, JNodes(Id(), "0").Count);
        }
    }
}
