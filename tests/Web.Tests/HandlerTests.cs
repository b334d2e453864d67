/*
 * Exercises the state, filter, sort and configuration handlers of dalroTo against the site that
 * WebTestBase sets up. Each store is reached through its static factory, which takes a site id, a
 * web part id, a user name, a save mode and a read-only flag. The helpers Add, Clear and Has
 * choose the store by a string key, so one theory body checks all three stores the same way; sort
 * entries are always written and read under the "ROOT" key. Each test takes a fresh id from
 * NewWebPart, so items stored by one test do not show up in another. Some tests change list items
 * directly, through ChangeStoredItem or under elevated privileges, to show that handlers already
 * cached pick up the change.
 */
using System;
using System.Collections.Generic;
using dalroTo;
using Microsoft.SharePoint;
using Xunit;

namespace Web.Tests
{
    public class HandlerTests : WebTestBase
    {
        /// <summary>
        /// Casts the factory result to the concrete MRUHandler, so every caller depends on the
        /// factory returning that type; readOnly defaults to false, so only callers that pass true
        /// get a handler that refuses to add.
        /// </summary>
        static MRUHandler State(string wp, string user, int save, bool readOnly = false)
        {
            return (MRUHandler)MRUHandlerFactory.GetMRUHandler(SiteId, wp, user, save, readOnly);
        }

        // The opened nodes, the filter and the sort order, each kept by its handler factory
        static void Add(string store, string wp, string user, int save, bool readOnly, string node)
        {
            // The three checks are independent ifs, so a store key that matches none of them
            // writes nothing; sort nodes go under "ROOT" because Has reads the order back from
            // that same key.
            if (store == "state") State(wp, user, save, readOnly).AddToMRUList(node);
            if (store == "filter") ((FilterHandler)FilterHandlerFactory.GetFilterHandler(SiteId, wp, user, save, readOnly)).AddToFilterList(node);
            if (store == "sort") ((SortHandler)SortHandlerFactory.GetSortHandler(SiteId, wp, user, save, readOnly)).AddToSortList("ROOT", node);
        }

        /// <summary>
        /// Clear always asks for writable handlers, because ClearAll is called on them.
        /// </summary>
        static void Clear(string store, string wp, string user, int save)
        {
            if (store == "state") State(wp, user, save).ClearAll();
            if (store == "filter") ((FilterHandler)FilterHandlerFactory.GetFilterHandler(SiteId, wp, user, save, false)).ClearAll();
            if (store == "sort") ((SortHandler)SortHandlerFactory.GetSortHandler(SiteId, wp, user, save, false)).ClearAll();
        }

        static bool Has(string store, string wp, string user, int save, string node)
        {
            if (store == "state") return State(wp, user, save).IsNodeInMRUList(node);
            if (store == "filter") return ((FilterHandler)FilterHandlerFactory.GetFilterHandler(SiteId, wp, user, save, false)).IsNodeInFilterList(node);
            // Any store key other than "state" or "filter" falls through to the sort store, where
            // a node counts as present when it appears in the order stored under "ROOT".
            var order = new List<string>();
            ((SortHandler)SortHandlerFactory.GetSortHandler(SiteId, wp, user, save, false)).GetSortList("ROOT", order);
            return order.Contains(node);
        }

        // Save mode 0 per web part and user, 1 per web part, 2 per user, 3 global
        [Theory]
        [InlineData("state", 0, false, false, false)]
        [InlineData("state", 1, true, false, false)]
        [InlineData("state", 2, false, true, false)]
        [InlineData("state", 3, true, true, true)]
        [InlineData("filter", 0, false, false, false)]
        [InlineData("filter", 1, true, false, false)]
        [InlineData("filter", 2, false, true, false)]
        [InlineData("filter", 3, true, true, true)]
        [InlineData("sort", 0, false, false, false)]
        [InlineData("sort", 1, true, false, false)]
        [InlineData("sort", 2, false, true, false)]
        [InlineData("sort", 3, true, true, true)]
        public void EachStoreKeepsNodesAsTheSaveModeSays(string store, int save, bool otherUser, bool otherWebPart, bool otherBoth)
        {
            // wp2 is never written to, so the otherWebPart and otherBoth cases look up a context
            // that alice never used directly. For example, in save mode 1 bob still sees W2 on wp,
            // but alice sees nothing on wp2.
            string wp = NewWebPart(), wp2 = NewWebPart();
            // In save mode 3 all four lookups must find W2, and in save mode 0 only alice's own
            // lookup on wp finds it.
            Add(store, wp, "alice", save, false, "W2");

            Assert.True(Has(store, wp, "alice", save, "W2"));
            Assert.Equal(otherUser, Has(store, wp, "bob", save, "W2"));
            Assert.Equal(otherWebPart, Has(store, wp2, "alice", save, "W2"));
            Assert.Equal(otherBoth, Has(store, wp2, "bob", save, "W2"));
        }

        // Save mode 4 keeps nothing, and a readonly handler adds nothing
        [Theory]
        [InlineData("state")]
        [InlineData("filter")]
        [InlineData("sort")]
        public void NothingIsKeptWithSaveModeNoneOrReadonly(string store)
        {
            string wp = NewWebPart();
            // The first write uses save mode 4 with a writable handler, and the second uses save
            // mode 0 with a read-only handler.
            Add(store, wp, "alice", 4, false, "W1");
            Add(store, wp, "alice", 0, true, "W1");
            // Each lookup uses the same save mode its write used, so a hit here would mean that
            // write had been kept.
            Assert.False(Has(store, wp, "alice", 4, "W1"));
            Assert.False(Has(store, wp, "alice", 0, "W1"));
        }

        // A user's clear (ClearFilter, ClearSort) clears that user's context; a handler without a user, as the
        // settings page's links build it, clears the items of every user of the web part or of all web parts
        [Theory]
        [InlineData("state", 0)]
        [InlineData("state", 2)]
        [InlineData("filter", 0)]
        [InlineData("filter", 2)]
        [InlineData("sort", 0)]
        [InlineData("sort", 2)]
        public void ClearingAUsersStoreLeavesTheOtherUsers(string store, int save)
        {
            string wp = NewWebPart();
            Add(store, wp, "alice", save, false, "W2");
            Add(store, wp, "bob", save, false, "W3");

            // Alice's clear uses the same save mode as her write. In mode 2 the context is per
            // user, so bob's W3 in the same web part must also survive.
            Clear(store, wp, "alice", save);
            Assert.False(Has(store, wp, "alice", save, "W2"));
            Assert.True(Has(store, wp, "bob", save, "W3"));

            // The second clear builds a handler with an empty user and save mode 0. It targets the
            // web part id when the test runs in mode 0 and the literal "AllWebParts" when it runs
            // in mode 2; either way bob's W3 must be gone afterwards.
            Clear(store, save == 0 ? wp : "AllWebParts", "", 0);
            Assert.False(Has(store, wp, "bob", save, "W3"));
        }

        // Cached handlers are refreshed by an item's event while other requests create handlers
        [Theory]
        [InlineData("state")]
        [InlineData("filter")]
        [InlineData("sort")]
        public void HandlersAreRefreshedWhileOthersAreCreated(string store)
        {
            string wp = NewWebPart();
            // Creating handlers for five users first fills the factory's cache with entries for
            // this web part, which the refresh thread then works on.
            for (int i = 0; i < 5; i++) Has(store, wp, "user" + i, 0, "W1");
            Exception failed = null;
            // An exception on this background thread would not fail the test by itself, so it is
            // caught into failed and asserted on the main thread.
            var refresh = new System.Threading.Thread(() =>
            {
                try
                {
                    for (int i = 0; i < 20; i++)
                    {
                        if (store == "state") MRUHandlerFactory.RefreshSiteWebPart(SiteId, wp);
                        // The filter factory is refreshed with GlobalFilterSiteId rather than
                        // SiteId, the same site that PropertyTests shows holding the filter items.
                        if (store == "filter") FilterHandlerFactory.RefreshSiteWebPart(GlobalFilterSiteId, wp);
                        if (store == "sort") SortHandlerFactory.RefreshSiteWebPart(SiteId, wp);
                    }
                }
                catch (Exception e) { failed = e; }
            });
            refresh.Start();
            while (refresh.IsAlive) Has(store, NewWebPart(), "alice", 0, "W1");
            Assert.Null(failed);
        }

        [Fact]
        public void AClosedNodeIsForgotten()
        {
            string wp = NewWebPart();
            // The added value is a ';'-joined path. After W2 is removed and the handler is
            // refreshed, W1 must remain, so removal takes out only the named node.
            State(wp, "alice", 0).AddToMRUList("W1;W2");
            State(wp, "alice", 0).RemoveFromMRUList("W2");
            State(wp, "alice", 0).Refresh();
            Assert.False(State(wp, "alice", 0).IsNodeInMRUList("W2"));
            Assert.True(State(wp, "alice", 0).IsNodeInMRUList("W1"));
        }

        [Fact]
        public void FilteredNodesStayFilteredUntilCleared()
        {
            string wp = NewWebPart();
            var filter = (FilterHandler)FilterHandlerFactory.GetFilterHandler(SiteId, wp, "alice", 0, false);
            // Both a W and an F node are added. RemoveFromFilterList must then drop only W1, and
            // ClearAll must drop what is left.
            filter.AddToFilterList("W1");
            filter.AddToFilterList("F2");
            filter.Refresh();
            Assert.True(filter.IsNodeInFilterList("W1"));
            Assert.True(filter.IsNodeInFilterList("F2"));

            filter.RemoveFromFilterList("W1");
            Assert.False(filter.IsNodeInFilterList("W1"));
            Assert.True(filter.IsNodeInFilterList("F2"));

            filter.ClearAll();
            Assert.False(filter.IsNodeInFilterList("F2"));
        }

        [Fact]
        public void ASortedOrderComesBackAsTheOrderUntilCleared()
        {
            string wp = NewWebPart();
            var sort = (SortHandler)SortHandlerFactory.GetSortHandler(SiteId, wp, "alice", 0, false);
            // The first argument is the parent key and the second a '/'-joined order. The third
            // call uses the path "W2;W3" as its key, and its order comes back under "W3", the last
            // segment of that path.
            sort.AddToSortList("ROOT", "W3/W1/W2");
            sort.AddToSortList("W1", "F1/F2");
            sort.AddToSortList("W2;W3", "F3/F4");
            sort.Refresh();

            // GetSortList fills a list the caller passes in, so the list is cleared before each
            // later read.
            var order = new List<string>();
            sort.GetSortList("ROOT", order);
            Assert.Equal(new[] { "W3", "W1", "W2" }, order);
            order.Clear();
            sort.GetSortList("W3", order);
            Assert.Equal(new[] { "F3", "F4" }, order);

            sort.ClearAll();
            order.Clear();
            sort.GetSortList("ROOT", order);
            Assert.Empty(order);
        }

        [Fact]
        public void ConfigurationIsStoredAndATemporaryOneLeavesItAlone()
        {
            string wp = NewWebPart();
            var config = (ConfigHandler)ConfigHandlerFactory.GetConfigHandler(SiteId, wp);
            // SetConfigJSON runs inside OutsideRequest. The JSON has an "Unknown" key with no
            // matching property, and the known values are still read back below.
            OutsideRequest(() => config.SetConfigJSON("{\"ShowTopWeb\":true,\"ExpandDepth\":2,\"TopNode\":\"Start\",\"ShowFolderChildren\":false,\"Unknown\":1}"));
            ConfigHandlerFactory.WriteConfig(SiteId, wp, config, true);

            // The new handler is built from the site and web part ids, so the values it shows come
            // from what WriteConfig stored, not from the factory's instance.
            var read = new ConfigHandler(SiteId, wp);
            Assert.True(read.ShowTopWeb);
            Assert.Equal(2, read.ExpandDepth);
            Assert.Equal("Start", read.TopNode);
            Assert.Equal(1u + 16u, read.FilterValue);
            OutsideRequest(() => Assert.Contains("\"TopNode\":\"Start\"", read.GetConfigJSON(true)));

            // The copy made by the ConfigHandler(read) constructor takes a different TopNode and
            // Mode. Neither the factory's handler nor a freshly read one may see those changes.
            var temporary = new ConfigHandler(read);
            OutsideRequest(() => temporary.SetConfigJSON("{\"TopNode\":\"Other\",\"Mode\":\"1\"}"));
            Assert.Equal("Other", temporary.TopNode);
            Assert.Equal("Start", ((ConfigHandler)ConfigHandlerFactory.GetConfigHandler(SiteId, wp)).TopNode);
            Assert.Equal("0", new ConfigHandler(SiteId, wp).Mode);
        }

        [Fact]
        public void ClearConfigGoesBackToTheDefaults()
        {
            string wp = NewWebPart();
            var config = (ConfigHandler)ConfigHandlerFactory.GetConfigHandler(SiteId, wp);
            config.TopNode = "Start";
            ConfigHandlerFactory.WriteConfig(SiteId, wp, config, true);
            // After ClearConfig, a handler built afresh reads TopNode as "", the value it has when
            // nothing is stored.
            config.ClearConfig();
            Assert.Equal("", new ConfigHandler(SiteId, wp).TopNode);
        }

        [Fact]
        public void CachedHandlersReloadWhenAnotherPartyChangesTheirItem()
        {
            string wp = NewWebPart();
            var state = State(wp, "alice", 0);
            state.AddToMRUList("W1");
            // ChangeStoredItem rewrites the stored item without going through the handler. The
            // handler cached earlier must then report W9.
            ChangeStoredItem("dalroTo_MRU", wp, "Node", "W1;W9");
            Assert.True(state.IsNodeInMRUList("W9"));

            var filter = (FilterHandler)FilterHandlerFactory.GetFilterHandler(SiteId, wp, "alice", 0, false);
            filter.AddToFilterList("W1");
            // Filter items live in the global filter site, so the change is made there. Afterwards
            // W1 is gone, which shows the handler reloaded the whole item rather than merging it
            // with its own list.
            ChangeStoredItem("dalroTo_Filter", wp, "Node", "W8", GlobalFilterSiteId);
            Assert.True(filter.IsNodeInFilterList("W8"));
            Assert.False(filter.IsNodeInFilterList("W1"));

            var sort = (SortHandler)SortHandlerFactory.GetSortHandler(SiteId, wp, "alice", 0, false);
            sort.AddToSortList("ROOT", "W1/W2");
            // The stored sort value holds the parent key followed by the bracketed order, and the
            // cached handler must return that order.
            ChangeStoredItem("dalroTo_Sort", wp, "Node", "ROOT[W2/W1]");
            var order = new List<string>();
            sort.GetSortList("ROOT", order);
            Assert.Equal(new[] { "W2", "W1" }, order);

            var config = (ConfigHandler)ConfigHandlerFactory.GetConfigHandler(SiteId, wp);
            ConfigHandlerFactory.WriteConfig(SiteId, wp, config, true);
            // The configuration is replaced by deleting this web part's items in the
            // "dalroTo_Config" list and adding a single "AllXML" item. The config instance fetched
            // before the change must then report the TopNode from that XML.
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                SPList list = new SPSite(new Guid(SiteId)).RootWeb.Lists["dalroTo_Config"];
                foreach (SPListItem old in list.Items)
                    if ((string)old["WebPart"] == wp) old.Delete();
                SPListItem item = list.Items.Add();
                item["WebPart"] = wp;
                item["Property"] = "AllXML";
                item["Value"] = "<config><item key=\"TopNode\" value=\"Elsewhere\" /></config>";
                item.Update();
            });
            Assert.Equal("Elsewhere", config.TopNode);
        }
    }
}
