/*
 * Serves a SharePoint navigation tree, per web part id, and stores each user's sort order, filter
 * choices and open nodes through handler factories. Each public method first marks the response as
 * not cacheable, then loads the stored config for the context site and web part id, which a
 * per-request JSON config can override. JNodes and Sort go through GetNodesList, which fills the
 * shared co object and collects the ids on the path to the current page. LoadTree then splits the
 * dotted node path into ids, picks an enumerator by mode and id prefix, and receives nodes through
 * sites_SiteNodeEvent. That handler appends each node to ToJnodeList and recursively loads
 * children for nodes that are remembered open, within the expand depth, or on the path to the
 * current page.
 */
using selveLix;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Web;
using System.Xml;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace dalroTo
{
    /// <summary>
    /// Fields carry state between GetNodesList, LoadTree, StartEnumeratorRequest and
    /// sites_SiteNodeEvent, so those helpers only work after GetNodesList has set the fields up for
    /// the current request.
    /// </summary>
    class jalneraTreeCollection
    {
        #region Variables
        /// <summary>
        /// Built fresh in each GetNodesList call and passed to every enumerator; its Cleanup runs
        /// in GetNodesList's finally block.
        /// </summary>
        private Common co;
        /// <summary>
        /// Dotted id path of the requested node: the first id is the node itself, and later ids
        /// lead up to its site. "0" asks for the tree root, and ids beginning with "toproot" refer
        /// to the configured top node.
        /// </summary>
        private string nodes;
        /// <summary>
        /// Parsed from nodes by GetSiteIds and then used as the Ids of the LoadTree request, so
        /// adding to this list also changes that request.
        /// </summary>
        private List<string> siteids;
        ISiteEnumerator sitesenumerator;
        /// <summary>
        /// List that sites_SiteNodeEvent appends nodes to; it is switched to a node's children list
        /// while that node is expanded, then restored.
        /// </summary>
        private List<Jnode> ToJnodeList;
        /// <summary>
        /// Tree depth of the first level returned: 1 when a top node is configured, plus the number
        /// of ids in the requested path, as added in LoadTree.
        /// </summary>
        private int initdepth;
        private int StartIndex;
        /// <summary>
        /// -1 is used for unpaged requests; JNodes sets it from the caller and child requests
        /// always use -1.
        /// </summary>
        private int MaxItems = -1;
        private ConfigHandler TempConfig;
        #endregion
        /// <summary>
        /// An empty config leaves the stored handler in place. Otherwise a handler built from the
        /// stored one gets the JSON on top and replaces the caller's reference. Nothing here writes
        /// it back, so the override lasts only for this request.
        /// </summary>
        private void SetTempConfig(string config, ref ConfigHandler configh) {
            if (string.IsNullOrEmpty(config)) return;
            TempConfig = new ConfigHandler(configh);
            TempConfig.SetConfigJSON(config);
            configh = TempConfig;
        }
        #region Config
        /// <summary>
        /// Loads the stored handler, applies the posted JSON dictionary and saves it under the
        /// context site id and web part id.
        /// </summary>
        public void SetConfig(string id, JsonDictionary config)
        {
            try
            {
                NoCache();
                using (SPWeb thisweb = SPControl.GetContextWeb(HttpContext.Current))
                {
                    ConfigHandler configh = (ConfigHandler)ConfigHandlerFactory.GetConfigHandler(thisweb.Site.ID.ToString(), id);
                    configh.SetConfigJSON(config.GetDictionary);
                    // The last argument allows an elevated write only when the static setting is
                    // the exact string "true".
                    ConfigHandlerFactory.WriteConfig(thisweb.Site.ID.ToString(), id, configh, Static.AllowElevatedConfigWrite == "true");
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Returns the stored config as JSON for the context site and web part id; exceptions reach
        /// the caller.
        /// </summary>
        public string GetConfig(string method, string id)
        {
            string config = "";
            try
            {
                NoCache();
                using (SPWeb thisweb = SPControl.GetContextWeb(HttpContext.Current))
                {
                    ConfigHandler configh = (ConfigHandler)ConfigHandlerFactory.GetConfigHandler(thisweb.Site.ID.ToString(), id);
                    config = configh.GetConfigJSON(true);
                }
            }
            catch
            {
                throw;
            }
            return config;
        }
        #endregion
        #region Sort
        /// <summary>
        /// Removes every stored sort entry for this user and web part. Exceptions are caught and
        /// ignored, so the caller gets no error either way.
        /// </summary>
        public void ClearSort(string method, string id, string config)
        {
            try
            {
                NoCache();
                using (SPWeb thisweb = SPControl.GetContextWeb(HttpContext.Current))
                {
                    ConfigHandler configh = (ConfigHandler)ConfigHandlerFactory.GetConfigHandler(thisweb.Site.ID.ToString(), id);
                    // The override has to be applied first, because SortSave and SortReadonly are
                    // read from the handler it returns.
                    SetTempConfig(config, ref configh);
                    SortHandler sorth = (SortHandler)SortHandlerFactory.GetSortHandler(thisweb.Site.ID.ToString(), id, GetCurrentUser(), configh.SortSave, configh.SortReadonly);
                    sorth.ClearAll();
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Moves sortnode to a new position among the children of node. It rebuilds the whole child
        /// order as a "/"-joined id string and stores it under the parent key.
        /// </summary>
        public void Sort(string method, string id, string node, string sortnode, bool filterselect, string config)
        {
            try
            {
                NoCache();
                // Ids arrive with "_" where the stored ids use ":", so both node and sortnode are
                // converted before any comparison.
                this.nodes = node.Replace("_", ":");
                // Loads the current child order and also fills co, which the sort handler lookup
                // below reads; with no children nothing is stored.
                List<Jnode> nodeslist = GetNodesList(id, "", filterselect, config);
                if (nodeslist.Count > 0)
                {
                    SortHandler sorth = (SortHandler)SortHandlerFactory.GetSortHandler(co.thisweb.Site.ID.ToString(), id, GetCurrentUser(), co.configh.SortSave, co.configh.SortReadonly);
                    sortnode = sortnode.Replace("_", ":");
                    // sortnode has the form "id.position". For "Fabc.2", sortnodeindex becomes 2
                    // and sortnode becomes "Fabc".
                    int sortnodeindex = int.Parse(sortnode.Substring(sortnode.IndexOf(".") + 1));
                    sortnode = sortnode.Substring(0, sortnode.IndexOf("."));
                    string parentnode = nodes;
                    // The tree root and the top node share the key "ROOT"; any other path is keyed
                    // by its first id, which is the node whose children are being sorted.
                    if (parentnode == "0" || parentnode.StartsWith("toproot")) parentnode = "ROOT";
                    else if (parentnode.IndexOf(".")>-1) parentnode = parentnode.Substring(0, parentnode.IndexOf("."));
                    string newsortvalue = "";
                    int index = 0;
                    string childid = "";
                    // index counts only the other children, so the moved node goes in when that
                    // count reaches the target. For children A,B,C and target C.0, C goes first
                    // and gives "C/A/B".
                    foreach (Jnode child in nodeslist)
                    {
                        childid = child.id.Replace("_", ":");
                        if (index == sortnodeindex)
                        {
                            newsortvalue = AddToSortString(newsortvalue, sortnode);
                        }
                        if (childid != sortnode)
                        {
                            newsortvalue = AddToSortString(newsortvalue, childid);
                            index++;
                        }
                    }
                    // Covers a target after every other child. For A.2 with children A,B,C the
                    // loop yields "B/C", and A is appended here to give "B/C/A".
                    if (index == sortnodeindex) newsortvalue = AddToSortString(newsortvalue, sortnode);
                    sorth.AddToSortList(parentnode, newsortvalue);
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Joins ids with "/" and puts no separator before the first one: "" plus "A" gives "A",
        /// then "A" plus "B" gives "A/B".
        /// </summary>
        private string AddToSortString(string sortstring, string stringtoadd)
        {
            if (string.IsNullOrEmpty(sortstring)) return stringtoadd;
            return sortstring + "/" + stringtoadd;
        }
        #endregion
        #region Filter
        /// <summary>
        /// Removes every stored filter entry for this user and web part; exceptions are caught and
        /// ignored.
        /// </summary>
        public void ClearFilter(string method, string id, string config)
        {
            try
            {
                NoCache();
                using (SPWeb thisweb = SPControl.GetContextWeb(HttpContext.Current))
                {
                    ConfigHandler configh = (ConfigHandler)ConfigHandlerFactory.GetConfigHandler(thisweb.Site.ID.ToString(), id);
                    SetTempConfig(config, ref configh);
                    FilterHandler filterh = (FilterHandler)FilterHandlerFactory.GetFilterHandler(thisweb.Site.ID.ToString(), id, GetCurrentUser(), configh.FilterSave, configh.FilterReadonly);
                    filterh.ClearAll();
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Adds node to the user's filter list when state is "true" and removes it for any other
        /// value.
        /// </summary>
        public void Filter(string method, string id, string node, string state, string config)
        {
            try
            {
                NoCache();
                this.nodes = node;
                // The top node takes no filter state, so the request ends before any handler is
                // loaded.
                if (nodes.StartsWith("toproot")) return;
                using (SPWeb thisweb = SPControl.GetContextWeb(HttpContext.Current))
                {
                    ConfigHandler configh = (ConfigHandler)ConfigHandlerFactory.GetConfigHandler(thisweb.Site.ID.ToString(), id);
                    SetTempConfig(config, ref configh);
                    FilterHandler filterh = (FilterHandler)FilterHandlerFactory.GetFilterHandler(thisweb.Site.ID.ToString(), id, GetCurrentUser(), configh.FilterSave, configh.FilterReadonly);
                    if (state=="true") filterh.AddToFilterList(nodes);
                    else filterh.RemoveFromFilterList(nodes);
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion
        #region Nodes
        /// <summary>
        /// Removes node from the user's list of open nodes, so later loads no longer expand it
        /// automatically. Exceptions are ignored.
        /// </summary>
        public void CloseNode(string method, string id, string node, string config)
        {
            try
            {
                NoCache();
                this.nodes = node;
                // Any top node id is reduced to the plain "toproot" key, because that is the form
                // GetNodesList adds and checks.
                if (nodes.StartsWith("toproot"))
                {
                    nodes = "toproot";
                }
                using (SPWeb thisweb = SPControl.GetContextWeb(HttpContext.Current))
                {
                    ConfigHandler configh = (ConfigHandler)ConfigHandlerFactory.GetConfigHandler(thisweb.Site.ID.ToString(), id);
                    SetTempConfig(config, ref configh);
                    MRUHandler mruh = (MRUHandler)MRUHandlerFactory.GetMRUHandler(thisweb.Site.ID.ToString(), id, GetCurrentUser(), configh.StateSave, configh.StateReadonly);
                    mruh.RemoveFromMRUList(nodes);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Returns one level of the tree below node, plus any children expanded automatically. Any
        /// exception yields an empty list rather than an error.
        /// </summary>
        public List<Jnode> JNodes(string method, string id, string node, string cururl, bool filterselect, int startindex, int maxitems, string config)
        {
            try
            {
                NoCache();
                this.nodes = node.Replace("_", ":");
                this.StartIndex = startindex;
                // Zero or negative page sizes become -1, the same value that child requests use.
                this.MaxItems = maxitems > 0 ? maxitems : -1;
                return GetNodesList(id, cururl, filterselect, config);
            }
            catch
            {
                return new List<Jnode>();
            }
        }
        /// <summary>
        /// Returns the nodes built by WebGlobalPortalNodes after its Init; an empty list is
        /// returned on any exception.
        /// </summary>
        public List<Jnode> WebGlobalPortalNodes(string method)
        {
            try
            {
                NoCache();
                WebGlobalPortalNodes gpn = new WebGlobalPortalNodes();
                gpn.Init();
                return gpn.pnodes;
            }
            catch
            {
                return new List<Jnode>();
            }
        }
        #endregion
        #region Nodes helper
        /// <summary>
        /// Builds co for this request: context webs, the effective config, and the open-node,
        /// filter and sort handlers. It then loads the requested level into a new list, and
        /// co.Cleanup runs even if loading throws.
        /// </summary>
        private List<Jnode> GetNodesList(string id, string cururl, bool filterselect, string config)
        {
            List<Jnode> jnodes;
            Jnode jnode;
            co = new Common();
            co.Init();
            co.expandlist = nodes;
            co.filterselect = filterselect;
            co.topweb = SPControl.GetContextWeb(HttpContext.Current).Site.RootWeb;
            co.thisweb = SPControl.GetContextWeb(HttpContext.Current);
            co.thisContext = HttpContext.Current;
            co.WPID = id;
            co.configh = (ConfigHandler)ConfigHandlerFactory.GetConfigHandler(co.thisweb.Site.ID.ToString(), id);
            // co.configh is passed by reference, so a per-request override replaces it before the
            // handlers below read their Save and Readonly flags.
            SetTempConfig(config, ref co.configh);
            // All three handlers are keyed by site id, web part id and current user name.
            co.mruh = (MRUHandler)MRUHandlerFactory.GetMRUHandler(co.thisweb.Site.ID.ToString(), id, co.GetCurrentUser(), co.configh.StateSave, co.configh.StateReadonly);
            co.filterh = (FilterHandler)FilterHandlerFactory.GetFilterHandler(co.thisweb.Site.ID.ToString(), id, co.GetCurrentUser(), co.configh.FilterSave, co.configh.FilterReadonly);
            co.sorth = (SortHandler)SortHandlerFactory.GetSortHandler(co.thisweb.Site.ID.ToString(), id, co.GetCurrentUser(), co.configh.SortSave, co.configh.SortReadonly);
            // Runs with elevated rights only to work out where the current page sits. This fills
            // co.thiswebs, where index 0 is the closest item and later entries are its ancestors.
            SPSecurity.RunWithElevatedPrivileges(delegate () {
                using (SPSite site = new SPSite(co.thisweb.Site.ID))
                {
                    using (SPWeb web = site.OpenWeb(co.thisweb.ID))
                    {
                        if (!string.IsNullOrEmpty(cururl))
                        {
                            try
                            {
                                // cururl is the page the tree is shown on. Failures here, such as
                                // a URL that is not a list, are caught, and the folder part is
                                // skipped.
                                SPList list = web.GetList(cururl);
                                if (list != null)
                                {
                                    co.CurrentListID = list.RootFolder.UniqueId.ToString();
                                    Uri uri = new Uri(cururl);
                                    NameValueCollection httpValueCollection = System.Web.HttpUtility.ParseQueryString(uri.Query);
                                    // The RootFolder query parameter names the open folder when
                                    // the list view is showing a subfolder.
                                    co.CurrentFolderPath = httpValueCollection.Get("RootFolder");
                                    // Without that parameter the list root folder is used. For web
                                    // "/sites/a" and a root folder URL "Shared Documents" this
                                    // gives "/sites/a/Shared Documents", and for web "/" it gives
                                    // "/Shared Documents".
                                    if (string.IsNullOrEmpty(co.CurrentFolderPath)) co.CurrentFolderPath = web.ServerRelativeUrl + (web.ServerRelativeUrl.EndsWith("/") ? "" : "/") + list.RootFolder.Url;
                                    SPFolder currentFolder = web.GetFolder(co.CurrentFolderPath);
                                    if (currentFolder.Exists)
                                    {
                                        co.RequestFromFolder = true;
                                        SPFolder parentFolder = currentFolder;
                                        bool done = false;
                                        // Records the current folder and at most two parents as
                                        // "F" ids, stopping early when the list root folder is
                                        // reached.
                                        for (int count = 3; !done && count > 0; count--)
                                        {
                                            co.thiswebs.Add("F" + parentFolder.UniqueId.ToString("N"));
                                            Guid puid = parentFolder.UniqueId;
                                            // CurrentListID holds the list root folder's id, so a
                                            // match means the walk has reached the top of the
                                            // list.
                                            if (puid.ToString() == co.CurrentListID) done = true;
                                            else parentFolder = parentFolder.ParentFolder;
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                        // Adds one "S" id per web from the current web up to the site root web, so
                        // those webs can be matched and expanded later.
                        if (co.configh.AutoExpandToWeb || co.RequestFromFolder)
                        {
                            SPWeb tempweb = web;
                            while (tempweb != null)
                            {
                                // These ids are "S" followed by the site id and web id, each as 32
                                // hex digits, which is 65 characters. Later code takes
                                // Substring(1,32) for the site and Substring(33,32) for the web.
                                co.thiswebs.Add("S" + site.ID.ToString("N") + tempweb.ID.ToString("N"));
                                tempweb = tempweb.ParentWeb;
                            }
                        }
                    }
                }
            });
            co.cult = co.thisweb.Locale;
            // A configured top node pushes every level down one depth step, which affects the
            // ExpandDepth comparison.
            if (!string.IsNullOrEmpty(co.configh.TopNode)) initdepth = 1;
            jnodes = new List<Jnode>();
            try
            {
                // The root request with a top node returns only that node. Its children load here
                // only if it is not configured closed and the user left it open.
                if (nodes == "0" && !string.IsNullOrEmpty(co.configh.TopNode))
                {
                    jnode = CreateTopRootNode();
                    jnodes.Add(jnode);
                    if (!co.configh.TopNodeClosed && co.mruh.IsNodeInMRUList("toproot"))
                    {
                        jnode.state = 2;
                        jnode.children = new List<Jnode>();
                        // Children are collected inside the top node's own list, while jnodes
                        // itself holds just the top node.
                        this.ToJnodeList = jnode.children;
                        TreeNeeded();
                    }
                }
                else if (nodes == "0" || nodes.StartsWith("toproot"))
                {
                    // Expanding the top node records it as open, which the check above uses on the
                    // next root request.
                    if (nodes.StartsWith("toproot")) co.mruh.AddToMRUList("toproot");
                    this.ToJnodeList = jnodes;
                    TreeNeeded();
                }
                else
                {
                    this.ToJnodeList = jnodes;
                    TreeNeeded();
                }
            }
            finally
            {
                co.Cleanup();
            }
            return jnodes;
        }
        /// <summary>
        /// With ElevatedView the whole enumeration, including permission checks, runs under
        /// elevated rights; otherwise it runs as the current user.
        /// </summary>
        private void TreeNeeded()
        {
            if (co.configh.ElevatedView)
            {
                SPSecurity.RunWithElevatedPrivileges(delegate () {
                    LoadTree();
                });
            }
            else LoadTree();
        }
        /// <summary>
        /// Chooses and runs the enumerator for the requested path. The choice uses the mode, the
        /// configured root and the prefix of the first id: S, W, F, L or T.
        /// </summary>
        private void LoadTree()
        {
            GetSiteIds(this.nodes);
            int requestedids = siteids.Count;
            // Example: with a top node configured (initdepth 1), a path "Wx.Sy" makes the returned
            // level depth 3.
            initdepth = siteids.Count + initdepth;
            string rootsiteid = "";
            string rootwebid = "";
            string rootfolder = "";
            // Mode "0" builds the tree from one configured root web and may also use one
            // configured root list.
            if (co.configh.Mode == "0")
            {
                SPWeb selectedRootWeb = null;
                SPSite selectedRootSite = null;
                bool webFound = true;
                bool disposeRootSite = false;
                bool disposeRootWeb = false;
                try
                {
                    selectedRootSite = SPControl.GetContextSite(co.thisContext);

                    if (co.configh.RootCollection!="0")
                    {
                        // RootCollection is appended to the scheme and host of the current
                        // request, and this site is disposed at the end.
                        selectedRootSite = new SPSite(GetRootURL() + co.configh.RootCollection);
                        disposeRootSite = true;
                    }

                    co.selectedRootWeb = selectedRootSite.RootWeb;

                    // RootWeb "0" means the root web of the chosen site, "1" means the context
                    // web, and any other value is opened as a web URL. If the open fails, webFound
                    // is cleared.
                    if (co.configh.RootWeb == "0")
                    {
                        selectedRootWeb = co.selectedRootWeb;
                    }
                    else if (co.configh.RootWeb == "1")
                    {
                        selectedRootWeb = SPControl.GetContextWeb(co.thisContext);
                    }
                    else
                    {
                        try
                        {
                            selectedRootWeb = selectedRootSite.OpenWeb(co.configh.RootWeb);
                            disposeRootWeb = true;
                        }
                        catch
                        {
                            webFound = false;
                        }
                    }
                    // A failed permission check counts as no access. Without access, rootsiteid
                    // stays empty and nothing is listed.
                    bool hasAccess = false;
                    try
                    {
                        hasAccess = selectedRootWeb.DoesUserHavePermissions(SPBasePermissions.Open);
                    }
                    catch
                    {

                    }

                    if (hasAccess && webFound)
                    {
                        rootsiteid = selectedRootSite.ID.ToString("N");
                        rootwebid = selectedRootWeb.ID.ToString("N");

                        try
                        {
                            if (co.configh.RootList != "0")
                            {
                                // RootList is looked up as a list GUID; the list's root folder
                                // becomes the tree root as an "F" id.
                                rootfolder = "F" + selectedRootWeb.Lists[new Guid(co.configh.RootList)].RootFolder.UniqueId;
                            }
                        }
                        catch
                        {

                        }
                        // Without a GUID match, the list is looked up by its configured title. If
                        // that fails, a list titled "jalnera Navigation" is tried, but only when a
                        // title was configured.
                        if (string.IsNullOrEmpty(rootfolder) && !string.IsNullOrEmpty(co.configh.RootListName))
                        {
                            try
                            {
                                rootfolder = "F" + selectedRootWeb.Lists[co.configh.RootListName].RootFolder.UniqueId;
                            }
                            catch
                            {

                            }
                            if (string.IsNullOrEmpty(rootfolder))
                            {
                                try
                                {
                                    rootfolder = "F" + selectedRootWeb.Lists["jalnera Navigation"].RootFolder.UniqueId;
                                }
                                catch
                                {

                                }
                            }
                        }

                        // Deeper paths that do not end in a site id get the root site appended,
                        // because later branches read the site id from the last id.
                        if (siteids.Count > 0 && !siteids[siteids.Count - 1].StartsWith("S")) siteids.Add("S" + rootsiteid + rootwebid);
                    }
                }
                catch
                {
                }
                // Only objects opened here are disposed; context objects are left alone.
                if (disposeRootSite) selectedRootSite.Dispose();
                if (disposeRootWeb) selectedRootWeb.Dispose();
            }
            // Ids is the siteids list itself, so the Add and Insert calls below also change the
            // request sent to the enumerator.
            NodesRequest nodesr = new NodesRequest()
            {
                Ids = siteids,
                StartIndex = StartIndex,
                MaxItems = MaxItems,
                TreeDepth = initdepth,
                CommonTools = co
            };
            // An empty path or a path starting at a site goes by mode. W, F, L and T paths go
            // straight to the matching enumerator.
            if (siteids.Count == 0 || siteids[0].StartsWith("S"))
            {
                if (co.configh.Mode == "0")
                {
                    if (siteids.Count == 0)
                    {
                        #region root
                        // For the root, rootwebid stays empty when access was denied, so no
                        // enumerator is set and the check further down returns.
                        nodesr.isRootRequest = true;
                        if (!string.IsNullOrEmpty(rootwebid))
                        {
                            // ShowTopWeb shows the root web itself as a single node, with the root
                            // folder id ahead of the site id when a root list is set.
                            if (co.configh.ShowTopWeb)
                            {
                                sitesenumerator = new jalneraSingleSite()
                                {
                                    SiteCache = co,
                                    SiteId = new Guid(rootsiteid),
                                    WebId = new Guid(rootwebid)
                                };
                                if (!string.IsNullOrEmpty(rootfolder)) siteids.Add(rootfolder);
                                siteids.Add("S" + rootsiteid + rootwebid);
                            }
                            else if (string.IsNullOrEmpty(rootfolder))
                            {
                                // Without a root list, the tree starts with the root web's
                                // children.
                                sitesenumerator = new jalneraTreeEnumerator()
                                {
                                    Context = co,
                                    SiteId = new Guid(rootsiteid),
                                    WebId = new Guid(rootwebid)
                                };
                                siteids.Add("S" + rootsiteid + rootwebid);
                            }
                            else
                            {
                                // With a root list, its folders become the first level;
                                // ShowTopList decides whether the list root is shown too.
                                sitesenumerator = new jalneraFolderFileEnumerator()
                                {
                                    SiteCache = co,
                                    showroot = co.configh.ShowTopList
                                };
                                siteids.Add(rootfolder);
                                siteids.Add("S" + rootsiteid + rootwebid);
                            }
                        }
                        #endregion

                    }
                    else
                    {
                        // Expanding a site node records it as open.
                        co.mruh.AddToMRUList(nodesr.Ids[0]);
                        if (string.IsNullOrEmpty(rootfolder))
                        {
                            // siteids[0] is an "S" id here, so its two halves give the site and
                            // web ids.
                            sitesenumerator = new jalneraTreeEnumerator()
                            {
                                Context = co,
                                SiteId = new Guid(siteids[0].Substring(1, 32)),
                                WebId = new Guid(siteids[0].Substring(33, 32))
                            };
                        }
                        else
                        {
                            // With a root list, a site path is answered from that list's folders,
                            // so rootfolder goes in front as the id to load.
                            sitesenumerator = new jalneraFolderFileEnumerator()
                            {
                                SiteCache = co,
                                showroot = true
                            };
                            siteids.Insert(0, rootfolder);
                        }
                    }
                }
                // Modes "1" and "2" use a custom enumerator when the static settings provide one,
                // and a built-in one otherwise.
                if (co.configh.Mode == "1")
                {
                    if (Static.HasCustomSiteEnumeratorApplication)
                    {
                        sitesenumerator = (selveLix.ISiteEnumerator)Static.CreateCustomSiteEnumeratorApplication();
                    }
                    else
                    {
                        sitesenumerator = new SiteEnumeratorApplication();
                    }
                }
                if (co.configh.Mode == "2")
                {
                    if (Static.HasCustomSiteEnumeratorFarm)
                    {
                        sitesenumerator = (selveLix.ISiteEnumerator)Static.CreateCustomSiteEnumeratorFarm();
                    }
                    else
                    {
                        sitesenumerator = new SiteEnumeratorFarm();
                    }
                }
                // Without access to the root web or with an unknown mode there is nothing to list
                if (sitesenumerator == null) return;
                // Nodes come back only through this event, which adds them to ToJnodeList.
                sitesenumerator.SiteNodeEvent += new EventHandler<SiteNodeEventArgs>(sites_SiteNodeEvent);
                StartEnumeratorRequest(sitesenumerator, nodesr);
                sitesenumerator.Cleanup();                 
            }
            else if (siteids[0].StartsWith("W"))
            {
                // The site comes from the trailing "S" id of the path and the web from the first
                // "W" id without its prefix.
                sitesenumerator = new jalneraTreeEnumerator()
                {
                    Context = co,
                    SiteId = new Guid(nodesr.Ids[nodesr.Ids.Count - 1].Substring(1, 32)),
                    WebId = new Guid(nodesr.Ids[0].Substring(1))
                };
                sitesenumerator.SiteNodeEvent += new EventHandler<SiteNodeEventArgs>(sites_SiteNodeEvent);
                StartEnumeratorRequest(sitesenumerator, nodesr);
                sitesenumerator.Cleanup();
            }
            else if (siteids[0].StartsWith("F"))
            {
                sitesenumerator = new jalneraFolderFileEnumerator()
                {
                    SiteCache = co
                };
                sitesenumerator.SiteNodeEvent += new EventHandler<SiteNodeEventArgs>(sites_SiteNodeEvent);
                StartEnumeratorRequest(sitesenumerator, nodesr);
                sitesenumerator.Cleanup();
            }
            else if (siteids[0].StartsWith("L"))
            {
                // L and T ids use the same enumerator class, and type tells them apart. The site
                // and web come from the last and first ids.
                sitesenumerator = new jalneraNavEnumerator()
                {
                    CommonTools = co,
                    SiteId = new Guid(nodesr.Ids[nodesr.Ids.Count - 1].Substring(1, 32)),
                    WebId = new Guid(nodesr.Ids[0].Substring(1, 32)),
                    type = "L"
                };
                sitesenumerator.SiteNodeEvent += new EventHandler<SiteNodeEventArgs>(sites_SiteNodeEvent);
                StartEnumeratorRequest(sitesenumerator, nodesr);
                sitesenumerator.Cleanup();
            }
            else if (siteids[0].StartsWith("T"))
            {
                ISiteEnumerator sitesEnumerator = new jalneraNavEnumerator()
                {
                    CommonTools = co,
                    SiteId = new Guid(nodesr.Ids[nodesr.Ids.Count - 1].Substring(1, 32)),
                    WebId = new Guid(nodesr.Ids[0].Substring(1, 32)),
                    type = "T"
                };
                sitesEnumerator.SiteNodeEvent += new EventHandler<SiteNodeEventArgs>(sites_SiteNodeEvent);
                StartEnumeratorRequest(sitesEnumerator, nodesr);
                sitesEnumerator.Cleanup();
            }
            // A non-root request that returned any node marks its first id as open, so a reload
            // shows it expanded.
            if (requestedids > 0)
            {
                if (ToJnodeList.Count > 0) co.mruh.AddToMRUList(nodesr.Ids[0]);
            }
        }
        /// <summary>
        /// Fills the enumerator's config, runs the request, and follows any hand-off the enumerator
        /// signals. Nested expansion comes back here through sites_SiteNodeEvent.
        /// </summary>
        private void StartEnumeratorRequest(ISiteEnumerator enumerator, NodesRequest request)
        {
            INodesConfig nodesc = enumerator.Config;
            // A config the enumerator already has is kept, but its ConfigProperties are always
            // replaced on the next line.
            if (nodesc == null) enumerator.Config = new NodesConfig() { CommonSettings = co };
            // SitesOnly is set only when neither list children nor document library children are
            // to be shown.
            enumerator.Config.ConfigProperties = new Dictionary<string, string>();
            if (!co.configh.ShowListChildren)
            {
                if (!co.configh.ShowDocLibChildren) enumerator.Config.ConfigProperties.Add("SitesOnly", "true");
            }
            enumerator.GetNodes(request);
            // The enumerator signals that the rest of the request is a site or folder id. The flag
            // and provider object are cleared, and the same request is passed on to a tree or
            // folder enumerator, by the prefix of Ids[0].
            if (request.EndRequestIsSPSiteID)
            {
                request.EndRequestIsSPSiteID = false;
                request.ProviderInternalObject = null;
                selveLix.ISiteEnumerator sitesEnumerator;
                if (request.Ids[0].StartsWith("S"))
                {
                    sitesEnumerator = new jalneraTreeEnumerator()
                    {
                        Context = co,
                        SiteId = new Guid(request.Ids[0].Substring(1, 32)),
                        WebId = new Guid(request.Ids[0].Substring(33, 32))
                    };
                    sitesEnumerator.Config = new NodesConfig() { CommonSettings = co };
                    sitesEnumerator.Config.ConfigProperties = new Dictionary<string, string>();
                    if (!co.configh.ShowListChildren && !co.configh.ShowDocLibChildren) sitesEnumerator.Config.ConfigProperties.Add("SitesOnly", "true");
                    sitesEnumerator.SiteNodeEvent += new EventHandler<SiteNodeEventArgs>(sites_SiteNodeEvent);
                    StartEnumeratorRequest(sitesEnumerator, request);
                    sitesEnumerator.Cleanup();

                }
                if (request.Ids[0].StartsWith("F"))
                {
                    sitesEnumerator = new jalneraFolderFileEnumerator()
                    {
                        SiteCache = co,
                        showroot = true
                    };
                    sitesEnumerator.SiteNodeEvent += new EventHandler<SiteNodeEventArgs>(sites_SiteNodeEvent);
                    StartEnumeratorRequest(sitesEnumerator, request);
                    sitesEnumerator.Cleanup();
                }
            }
        }
        /// <summary>
        /// Called once per node found. It adds the node to the current target list and may expand
        /// it at once, through the same enumerator, into its own children list.
        /// </summary>
        private void sites_SiteNodeEvent(object sender, SiteNodeEventArgs e)
        {
            bool Autoexpand = false;
            if (co.configh.AutoExpandToWeb)
            {
                // Only site, web and folder nodes can match the ancestor ids collected in
                // GetNodesList.
                string ntype = e.NodeResponse.Node.id.Substring(0, 1);
                if (ntype == "S" || ntype == "W" || ntype == "F")
                {
                    string idcheck = "";
                    if (ntype == "S" || ntype == "F") idcheck = e.NodeResponse.Node.id;
                    // Web node ids carry only the web id, so the match key is rebuilt from the
                    // request's trailing site id: its first 33 characters ("S" and the site id)
                    // plus the web id.
                    if (ntype == "W" && e.Request.Ids.Count > 0 && e.Request.Ids[e.Request.Ids.Count - 1].StartsWith("S")) idcheck = e.Request.Ids[e.Request.Ids.Count - 1].Substring(0, 33) + e.NodeResponse.Node.id.Substring(1);
                    int index = co.thiswebs.IndexOf(idcheck);
                    // Index 0 is the current web or folder: it is selected unless filterselect is
                    // set, and expanded only with ExpandSelected. Higher indexes are ancestors,
                    // which are always expanded and also selected unless filterselect is set.
                    if (index > 0) Autoexpand = true;
                    if (index == 0)
                    {
                        if (!co.filterselect) e.NodeResponse.Node.selected = 1;
                        if (co.configh.ExpandSelected) Autoexpand = true;
                    }
                    else if (index > 0 && !co.filterselect)
                    {
                        e.NodeResponse.Node.selected = 1;
                    }
                }
            }
            ToJnodeList.Add(e.NodeResponse.Node);
            // A node with state 0 is never expanded. Others expand when remembered open, when
            // ExpandDepth is greater than this level's depth, or when it lies on the path to the
            // current page.
            if (e.NodeResponse.Node.state != 0 && (co.mruh.IsNodeInMRUList(e.NodeResponse.Node.id) || (co.configh.ExpandDepth > e.Request.TreeDepth || Autoexpand)))
            {
                e.NodeResponse.Node.state = 2;
                e.NodeResponse.Node.children = new List<Jnode>();
                // Swapping the target list makes the recursive request fill the node's children.
                // Restoring it afterwards makes the following siblings go back to the outer list.
                List<Jnode> oldToJnodeList = ToJnodeList;
                ToJnodeList = e.NodeResponse.Node.children;
                NodesRequest childrequest = new NodesRequest()
                {
                    Ids = new List<string>() { e.NodeResponse.Node.id },
                    StartIndex = 0,
                    MaxItems = -1,
                    TreeDepth = e.Request.TreeDepth + 1,
                    CommonTools = co,
                    ProviderInternalObject = e.NodeResponse.ProviderInternalObject
                };
                // Web and folder children need the site id, so it is carried over from the parent
                // request as the second id.
                if ((e.NodeResponse.Node.id.StartsWith("W") || e.NodeResponse.Node.id.StartsWith("F")) && e.Request.Ids[e.Request.Ids.Count - 1].StartsWith("S"))
                {
                    childrequest.Ids.Add(e.Request.Ids[e.Request.Ids.Count - 1]);
                }
                if (e.Request.ResponseProperties != null)
                {
                    // When the provider asks for it, the child request uses a copy of the parent's
                    // ids in place of the ids built above.
                    if (e.Request.ResponseProperties.ContainsKey("RouteRequestIds"))
                    {
                        childrequest.Ids = new List<string>(e.Request.Ids);
                    }
                }
                StartEnumeratorRequest((selveLix.ISiteEnumerator)sender, childrequest);
                ToJnodeList = oldToJnodeList;
            }
        }
        /// <summary>
        /// Builds the top node shown above the tree when TopNode is configured. Its id is "toproot"
        /// plus the hash of the web part id, and its state 1 leaves it collapsed.
        /// </summary>
        private Jnode CreateTopRootNode()
        {
            Jnode jnode = new Jnode();
            jnode.state = 1;
            jnode.id = "toproot" + co.WPID.GetHashCode();
            string icon = "/_layouts/15/images/sharepointfoundation16.png";
            // The icon is removed when icons are off, or when the level settings exclude the top
            // level: direction 0 with a positive level, or direction 1 with a negative level.
            if (!co.configh.ShowIcons || co.configh.ShowIconsLevelDownUp == 0 && co.configh.ShowIconsLevel > 0 || co.configh.ShowIconsLevelDownUp == 1 && co.configh.ShowIconsLevel < 0) icon = "";
            jnode.icon = icon;
            jnode.title = co.configh.TopNode;
            jnode.description = co.configh.ShowDescription ? co.configh.TopNodeDescription : "";
            jnode.href = "";
            return jnode;
        }
        /// <summary>
        /// Turns the dotted path into ids. "0" and top-node paths give an empty list, which
        /// LoadTree treats as a root request.
        /// </summary>
        private void GetSiteIds(string ids)
        {
            if (ids == "0")
            {
                siteids = new List<string>();
                return;
            }
            if (ids.StartsWith("toproot"))
            {
                siteids = new List<string>();
                return;
            }
            int pos = ids.IndexOf("toproot");
            // Anything from an embedded "toproot" onward is dropped, so a path under the top node
            // keeps only its real ids.
            if (pos > -1) ids = ids.Substring(0, pos);
            // Example: "Wb.Sa" gives ["Wb", "Sa"]; empty pieces from repeated dots are dropped.
            this.siteids = new List<string>(ids.Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries));
        }
        #endregion
        #region Util
        /// <summary>
        /// Needs a current WCF web operation, because it writes to WebOperationContext.Current.
        /// </summary>
        private void NoCache()
        {
            WebOperationContext.Current.OutgoingResponse.Headers.Add("Cache-Control", "no-cache");
        }
        private string GetRootURL()
        {
            string url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            int end = url.IndexOf("/", 9);
            return url.Substring(0, end);
        }
        /// <summary>
        /// A null or empty identity name becomes "anonymous", so users who are not signed in share
        /// one set of stored state.
        /// </summary>
        private string GetCurrentUser()
        {

            string user = System.Web.HttpContext.Current.User.Identity.Name;
            switch (user)
            {
                case null:
                case "":
                    user = "anonymous";
                    break;
            }
            return user;
        }
        #endregion
    }
}
