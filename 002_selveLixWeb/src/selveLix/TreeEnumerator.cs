/*
 * Builds node responses for a SharePoint site hierarchy and reports them through SiteNodeEvent. A
 * first request with no ProviderInternalObject runs Init, which binds an SPTreeView to an
 * SPHierarchyDataSourceControl rooted at the selected web; CreateNode then turns each bound node
 * into a response. Later expand requests carry the IHierarchyData back and are answered from its
 * children, or are handed to the navigation and folder/file enumerators. Responses for one web
 * level are gathered in sitelist, numbered by sortindex, then sorted and raised together by
 * AddNodes. currentRequest, sitelist and sortindex are shared by these methods, so a web expansion
 * saves and restores them.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Runtime.InteropServices;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;

namespace selveLix
{
    /// <summary>
    /// Config, Context, SiteId and WebId must be set before GetNodes, because Init and CreateNode
    /// read them directly.
    /// </summary>
    internal class jalneraTreeEnumerator : ISiteEnumerator
    {
        public INodesConfig Config { get; set; }

        public dalroTo.Common Context { get; set; }

        public Guid SiteId { get; set; }
        public Guid WebId { get; set; }

        public void Cleanup()
        {
            
        }
        /// <summary>
        /// Raised once per node response; GetNodes does nothing at all unless a handler is
        /// attached.
        /// </summary>
        public event EventHandler < SiteNodeEventArgs > SiteNodeEvent;

        /// <summary>
        /// Built by Init; its DataBind call in GetNodes drives CreateNode through
        /// tree_TreeNodeDataBound.
        /// </summary>
        public TreeView tree;

        private Microsoft.SharePoint.WebControls.SPHierarchyDataSourceControl ds;

        /// <summary>
        /// Resolves the cached site and web, then configures the data source and tree without
        /// binding. Cache keys use 32-digit N-format Guids, and the web key is the site digits
        /// followed by the web digits.
        /// </summary>
        public void Init()
        {
            if (disposeSiteWeb)
            {
                return;
            }

            selectedSite = Context.GetCachedSite(SiteId.ToString("N"));
            selectedWeb = Context.GetCachedWeb(SiteId.ToString("N") + WebId.ToString("N"));
                          
            // CreateNode prefixes each node's server-relative URL with this absolute site root.
            selectedSiteUrl = selectedSite.MakeFullUrl("/");
            currentWebId = WebId;
           

            // Runs after currentWebId is set, because the hide test builds its lookup key from it.
            TestHideOnThisLevel();

            tree = new SPTreeView();

        
           
            tree.EnableViewState = true;
            // The data source is rooted at the selected web, and its Show flags come from configh,
            // so only the child kinds the configuration allows are bound.
            ds = new Microsoft.SharePoint.WebControls.SPHierarchyDataSourceControl(selectedWeb);
            ds.EnableViewState = true;
            // A new Guid on every Init gives each data source control a distinct ID.
            ds.ID = Guid.NewGuid().ToString();
            ds.RootWebId = selectedWeb.ID.ToString();
            ds.RootContextObject = null;
            ds.IncludeDiscussionFolders = true;
            ds.ShowDocLibChildren = Context.configh.ShowDocLibChildren;
            ds.ShowFolderChildren = true;
            ds.ShowListChildren = Context.configh.ShowListChildren;
            ds.ShowWebChildren = Context.configh.ShowWebChildren;
            ds.EnableViewState = true;
            
            tree.ExpandDepth = 1;
          
            tree.EnableViewState = true;

                        
            // Every node the tree binds passes through CreateNode via this handler.
            tree.TreeNodeDataBound += new TreeNodeEventHandler(tree_TreeNodeDataBound);
            tree.DataBindings.Add(new TreeNodeBinding() { PopulateOnDemand = false });
            tree.DataSource = ds;

        }
        

        public SPWeb selectedWeb;
        public SPSite selectedSite;

        private bool disposeSiteWeb = false;
        private string selectedSiteUrl;
        /// <summary>
        /// Responses collected for the level being built; AddNodes sorts and raises them.
        /// </summary>
        private List<NodeResponse> sitelist;
        private INodesRequest currentRequest;
        /// <summary>
        /// Running position for the next response on the current level; both navigation nodes and
        /// hierarchy nodes advance it.
        /// </summary>
        private int sortindex;
        /// <summary>
        /// The web whose level is being built; it starts as WebId and switches when a web node is
        /// expanded.
        /// </summary>
        private Guid currentWebId;



        /// <summary>
        /// Forwards folder/file enumerator events straight to subscribers, so they bypass sitelist
        /// and its sorting.
        /// </summary>
        private void sites_SiteNodeEvent(object sender, SiteNodeEventArgs e)
        {
            if (SiteNodeEvent != null)
            {
                SiteNodeEvent.Invoke(sender, e);
            }
        }



        /// <summary>
        /// Dispatches by request. A request with a ProviderInternalObject is an expansion, routed
        /// by the first id's prefix (L and T go to the navigation enumerators) or by the hierarchy
        /// path. A request without one is the first request, which builds the tree. Any exception
        /// ends the request with its message in EndRequestError instead of propagating.
        /// </summary>
        public void GetNodes(INodesRequest Request)
        {
            try
            {

                if (SiteNodeEvent != null)
                {

                    if (Request.ProviderInternalObject != null)
                    {
                        // An empty Ids list throws here, and the exception ends up in
                        // EndRequestError.
                        if (Request.Ids[0].StartsWith("L"))
                        {

                            // A navigation enumerator first reports into sitelist. On its first
                            // expand request the handler is swapped so events are forwarded
                            // directly, and the value 4 records that the swap is done. This
                            // depends on an enumerator left by an earlier AddLeftNavNodes on this
                            // instance.
                            if (leftnavenumeratorevent == 0)
                            {
                                leftnavenumerator.SiteNodeEvent -= new EventHandler<SiteNodeEventArgs>(navenumerator_SiteNodeEvent);
                                leftnavenumerator.SiteNodeEvent += new EventHandler<SiteNodeEventArgs>(navenumerator_ForwardSiteNodeEvent);
                                leftnavenumeratorevent = 4;
                               }
                              
                              leftnavenumerator.GetNodes(Request);

                            return;
                        }
                        // Same one-time rewiring for top navigation ids.
                        if (Request.Ids[0].StartsWith("T"))
                        {

                            if (topnavenumeratorevent == 0)
                            {
                                topnavenumerator.SiteNodeEvent -= new EventHandler<SiteNodeEventArgs>(navenumerator_SiteNodeEvent);
                                topnavenumerator.SiteNodeEvent += new EventHandler<SiteNodeEventArgs>(navenumerator_ForwardSiteNodeEvent);
                                topnavenumeratorevent = 4;
                               }
                                                                        
                            topnavenumerator.GetNodes(Request);

                            return;
                        }

                        // Paths without WebNode belong to lists or libraries, whose contents come
                        // from a folder/file enumerator.
                        IHierarchyData hd = (IHierarchyData)Request.ProviderInternalObject;
                        // Get Folder/Files in this specific Site/Web
                        if (hd.Path.IndexOf("WebNode") == -1)
                        {

                            // The list Guid is the segment after the last colon. The web Guid
                            // comes from the segment after the next colon, with its first
                            // character dropped and ending at the following colon. They become
                            // request ids F plus list digits and S plus site and web digits.
                            string nodePath = hd.Path.Substring(hd.Path.IndexOf(":") + 1);
                            string fnexpand = (new Guid(nodePath.Substring(nodePath.LastIndexOf(":") + 1))).ToString("N");
                            fnexpand = "F" + fnexpand;

                            string snexpand = nodePath.Substring(nodePath.IndexOf(":") + 1);
                            string spiexpand = new Guid(snexpand.Substring(1, snexpand.IndexOf(":") - 1)).ToString("N");
                            string siexpand = "S" + selectedSite.ID.ToString("N") + spiexpand;


                            // Responses from this request are forwarded as they arrive through
                            // sites_SiteNodeEvent, not collected into sitelist.
                            NodesRequest sitenreq = new NodesRequest() { Ids = new List<string>() { fnexpand, siexpand }, StartIndex = 1, MaxItems = -1, TreeDepth = Request.TreeDepth, CommonTools = Context };
                            folderfileenumerator = new jalneraFolderFileEnumerator() { SiteCache = Context, Config = new NodesConfig() { CommonSettings = Context } };
                            folderfileenumerator.SiteNodeEvent += new EventHandler<SiteNodeEventArgs>(sites_SiteNodeEvent);
                            folderfileenumerator.GetNodes(sitenreq);
                            
                            folderfileenumerator.Cleanup();
                           

                        }
                        else
                        {
                            // Web expansion: the last path segment names the web to enumerate, so
                            // currentWebId and the hide flag switch to it.
                            string webPath = hd.Path.Substring(hd.Path.IndexOf(":") + 1);

                            currentWebId = new Guid(webPath.Substring(webPath.LastIndexOf(":") + 1));

                            TestHideOnThisLevel();
                            
                            // The shared per-level state is saved and replaced, so this level
                            // collects its own list. The previous request, list and sort position
                            // are restored once this level has been raised.
                            INodesRequest thisrequest = currentRequest;
                            List<NodeResponse> thislist = sitelist;
                            int tindex = sortindex;

                            currentRequest = Request;
                            sitelist = new List<NodeResponse>();
                            sortindex = 0;
                      
                            // Top navigation nodes are gathered first, then quick-launch nodes,
                            // then the web's children, and sortindex keeps advancing across all
                            // three.
                            if (Context.ShowGlobalNav_OnThisLevel(currentRequest.TreeDepth))
                            {
                                AddTopNavNodes();
                            }
                            if (Context.ShowQuickNav_OnThisLevel(currentRequest.TreeDepth))
                            {
                                AddLeftNavNodes();
                            }

                            // Children pass through the same CreateNode filtering as data-bound
                            // nodes.
                            IHierarchicalEnumerable children = hd.GetChildren();
                            foreach (IHierarchyData childHierarchyData in children)
                            {
                                CreateNode(childHierarchyData, (ISPHierarchyData)childHierarchyData);
                            }
                            AddNodes();

                            currentRequest = thisrequest;
                            sitelist = thislist;
                            sortindex = tindex;
                           
                        }
                    }

                        

                   // Expande Request for  Tree
                    
                    else
                    {
                        // First request: Init builds the tree and navigation nodes are collected.
                        // DataBind then raises TreeNodeDataBound for each bound node, adding the
                        // hierarchy nodes after them, and AddNodes sorts and raises everything.
                        if (Request.Ids.Count > 0)
                        {
                            if (Request.ProviderInternalObject == null)
                            {
                                currentRequest = Request;
                                sitelist = new List<NodeResponse>();
                                sortindex = 0;
                                this.Init();

                                if (Context.ShowGlobalNav_OnThisLevel(currentRequest.TreeDepth))
                                {
                                    AddTopNavNodes();
                                }
                                if (Context.ShowQuickNav_OnThisLevel(currentRequest.TreeDepth))
                                {
                                    AddLeftNavNodes();
                                }
                                
                                tree.DataBind();
                                AddNodes();
                            }
                        }
                       
                    }

                }

            }
            catch (Exception ex)
            {
                Request.EndRequestError = ex.Message;
            }
        }
        
        private bool HideOnThisLevel = false;

        /// <summary>
        /// Recomputes HideOnThisLevel for currentWebId. It stays false when AutoExpandToWeb is on
        /// or HideUpper is off. Otherwise the current web's S key is looked up in thiswebs: a
        /// position past the first sets the flag, and position 0 sets it only with HideSame on.
        /// Example: with HideSame off, position 0 is shown, position 2 is hidden, and -1 (not
        /// found) stays shown.
        /// </summary>
        private void TestHideOnThisLevel()
        {
            HideOnThisLevel = false;
            if (!Context.configh.AutoExpandToWeb)
            {
                if (Context.configh.HideUpper)
                {
                    string currenturl = "S" + this.selectedSite.ID.ToString("N") + this.currentWebId.ToString("N");
                    int currentindex = Context.thiswebs.IndexOf(currenturl);

                    if (currentindex > 0)
                    {
                        HideOnThisLevel = true;
                    }

                    if (Context.configh.HideSame)
                    {
                        if (currentindex == 0)
                        {
                            HideOnThisLevel = true;
                        }
                    }
                }
            }
        }
        
        

        /// <summary>
        /// Used both for list expansion and for probing lists for children in CreateNode.
        /// </summary>
        jalneraFolderFileEnumerator folderfileenumerator;
        

        /// <summary>
        /// Unless the level is hidden, enumerates quick-launch nodes for currentWebId. Their events
        /// land in sitelist through navenumerator_SiteNodeEvent, starting at the current sortindex.
        /// The enumerator is kept so later L requests can reach it.
        /// </summary>
        private void AddLeftNavNodes()
        {
            
            if (!HideOnThisLevel)
            {
                
                leftnavenumerator = new jalneraNavEnumerator() { CommonTools = Context, SiteId = SiteId, WebId = currentWebId, type = "L", startsortindex = sortindex };

             
                  leftnavenumerator.Config = new NodesConfig() { CommonSettings = Context };

                    NodesRequest leftnodereq = new NodesRequest() { Ids = new List<string>() { "S" + SiteId.ToString("N") + currentWebId.ToString("N") }, StartIndex = 1, MaxItems = -1, TreeDepth = currentRequest.TreeDepth, CommonTools = Context };           
                    // Reset so that the first later L request rewires this new enumerator's
                    // handler.
                    leftnavenumeratorevent = 0;

                    leftnavenumerator.SiteNodeEvent += new EventHandler<SiteNodeEventArgs>(navenumerator_SiteNodeEvent);
                    leftnavenumerator.GetNodes(leftnodereq);
                         
              
                
                leftnavenumerator.Cleanup();

             }

           
        }



        /// <summary>
        /// Works like AddLeftNavNodes for the top navigation, except that no starting sort index is
        /// passed.
        /// </summary>
        private void AddTopNavNodes()
        {

            if (!HideOnThisLevel)
            {
                
                topnavenumerator = new jalneraNavEnumerator() { CommonTools = Context, SiteId = SiteId, WebId = currentWebId, type = "T" };

                
                             
                    topnavenumerator.Config = new NodesConfig() { CommonSettings = Context };
                             
                    NodesRequest topnodereq = new NodesRequest() { Ids = new List<string>() { "S" + SiteId.ToString("N") + currentWebId.ToString("N") }, StartIndex = 1, MaxItems = -1, TreeDepth = currentRequest.TreeDepth, CommonTools = Context };     
                   topnavenumeratorevent = 0;

                    topnavenumerator.SiteNodeEvent += new EventHandler<SiteNodeEventArgs>(navenumerator_SiteNodeEvent);
                    topnavenumerator.GetNodes(topnodereq);
                            
              
                
                topnavenumerator.Cleanup();

            }
         }

        /// <summary>
        /// After rewiring, navigation events reach subscribers directly instead of going into
        /// sitelist.
        /// </summary>
        private void navenumerator_ForwardSiteNodeEvent(object sender, SiteNodeEventArgs e)
        {
            if (SiteNodeEvent != null)
            {
                SiteNodeEvent.Invoke(sender, e);
            }
            
        }

        /// <summary>
        /// Kept between calls so that expand requests with L or T ids reach the enumerator that
        /// produced those nodes.
        /// </summary>
        ISiteEnumerator leftnavenumerator;
        /// <summary>
        /// 0 while the enumerator still reports into sitelist, 4 once it forwards events directly.
        /// </summary>
        int leftnavenumeratorevent;

        ISiteEnumerator topnavenumerator;
        int topnavenumeratorevent;

        /// <summary>
        /// Collects a navigation node for the current level and advances sortindex, so nodes
        /// created afterwards get later positions.
        /// </summary>
        private void navenumerator_SiteNodeEvent(object sender, SiteNodeEventArgs e)
        {
            sitelist.Add(e.NodeResponse);
            sortindex = sortindex + 1;
        }

        /// <summary>
        /// Sorts the collected responses with NodeResponse's default comparison, then raises
        /// SiteNodeEvent for each one with the current request. It is reached only after GetNodes
        /// has checked that the event has subscribers.
        /// </summary>
        private void AddNodes()
        {
            sitelist.Sort();

            sitelist.ForEach(delegate(NodeResponse item)
            {
                SiteNodeEvent.Invoke(this, new SiteNodeEventArgs() { NodeResponse = item, Request = currentRequest });
            });


           
        }

        /// <summary>
        /// Turns one hierarchy entry into a response or skips it. A path part starting with WebNode
        /// marks a web, whose id is W plus the Guid from the last segment; anything else is a list
        /// or library with id F.
        /// </summary>
        private void CreateNode(IHierarchyData d1, ISPHierarchyData d2)
        {

            string nodePath = d1.Path.Substring(d1.Path.IndexOf(":") + 1);

            string id = nodePath;


            string nodeGuid = (new Guid(nodePath.Substring(nodePath.LastIndexOf(":") + 1))).ToString("N");

            string pretitle = "";
            string title = "";
            string icon = "";

            string desc = "";

            if (id.StartsWith("WebNode"))
            {

                // Webs are skipped when web children are off for this tree depth.
                if (!Context.ShowWebChildren_OnThisLevel(currentRequest.TreeDepth))
                {
                    return;
                }

                // On a hidden level, only webs whose S key is in thiswebs remain.
                if (HideOnThisLevel)
                {
                    if (!Context.thiswebs.Contains("S" + selectedSite.ID.ToString("N") + nodeGuid))
                    {
                        return;
                    }
                    
                    
                }
              

              
                // The description needs the web itself, fetched from the cache with the
                // site-plus-web key only when ShowDescription is on.
                if (Context.configh.ShowDescription)
                {
                    SPWeb nodeWeb = Context.GetCachedWeb(SiteId.ToString("N") + nodeGuid);
                    desc = nodeWeb.Description;
                }
             


                bool isusercontextsite = false;
                                                   
                bool issharepointsite = false;
                                                   
                if (isusercontextsite || issharepointsite)
                {
                    return;
                }

                id = "W" + nodeGuid;
                

            }
            else
            {
                // On a hidden level every list and library is dropped.
                if (HideOnThisLevel)
                {
                    return;
                }
               
                id = "F" + nodeGuid;
                

                // Icons itdl.png and itil.png select the document-library setting; every other
                // list follows the list setting.
                if (d2.ImageUrl.IndexOf("/itdl.png", StringComparison.OrdinalIgnoreCase) > -1 || d2.ImageUrl.IndexOf("/itil.png", StringComparison.OrdinalIgnoreCase) > -1)
                {
                    if (!Context.ShowDocLibChildren_OnThisLevel(currentRequest.TreeDepth))
                    {
                        return;
                    }
                }
                else
                {
                    if (!Context.ShowListChildren_OnThisLevel(currentRequest.TreeDepth))
                    {
                        return;
                    }
                }
            }


         
            title = d2.EncodedName;
           
          
            string webUrl = d2.ServerRelativeUrl;
            icon = d2.ImageUrl;
            
            Guid webid = Guid.Empty;
            Guid siteid = Guid.Empty;

            
            bool haschildren = d1.HasChildren;

            // A MaxDataBindDepth of -1 keeps the data source's HasChildren. At exactly that depth,
            // every node is marked as having children. At other depths, lists are probed only when
            // item, file or folder children are shown.
            if (Context.configh.MaxDataBindDepth > -1)
            {
                 if (Context.configh.MaxDataBindDepth == currentRequest.TreeDepth)
                 {
                     haschildren = true;
                 }
                 else
                 {
                     if (id.StartsWith("F"))
                     {
                         if (Context.configh.ShowItemChildren || Context.configh.ShowFileChildren || Context.configh.ShowFolderChildren)
                         {
                             // The web Guid is parsed as in GetNodes. The probe runs one level
                             // deeper with test set, and its hasItems becomes the result.
                             string listPath = nodePath.Substring(nodePath.IndexOf(":") + 1);
                             string listWebId = (new Guid(listPath.Substring(1, listPath.IndexOf(":") - 1))).ToString("N");

                             string listWebNodeId = "S" + selectedSite.ID.ToString("N") + listWebId;
                             folderfileenumerator = new jalneraFolderFileEnumerator() { SiteCache = Context, test = true };
                             folderfileenumerator.Config = new NodesConfig() { CommonSettings = Context };
                             NodesRequest sitenreq = new NodesRequest() { Ids = new List<string>() { id, listWebNodeId }, StartIndex = 1, MaxItems = -1, TreeDepth = currentRequest.TreeDepth + 1, CommonTools = Context };
                             folderfileenumerator.SiteNodeEvent += new EventHandler<SiteNodeEventArgs>(sites_SiteNodeEvent);
                             folderfileenumerator.GetNodes(sitenreq);

                             haschildren = folderfileenumerator.hasItems ;

                         }
                     }
                 }
            }

            // For webs, and only when ConfigProperties exists: SitesOnly marks every web as
            // expandable; otherwise the web has children only if a child path starts with WebNode,
            // and the scan stops at the first match.
            if (id.StartsWith("W"))
            {
                if (Config.ConfigProperties != null)
                {
                    if (Config.ConfigProperties.ContainsKey("SitesOnly"))
                    {
                        haschildren = true;
                    }
                    else
                    {
                        foreach (IHierarchyData maybe in d1.GetChildren())
                        {

                            string childPath = maybe.Path.Substring(d1.Path.IndexOf(":") + 1);

                            if (childPath.StartsWith("WebNode"))
                            {
                                haschildren = true;
                                break;
                            }
                        }
                    }
                }
            }
            // sitelist is passed as the target list. The sort index is -1 for every node under
            // SortAllAlpha, otherwise the running position.
            Config.CreateNode(new NodeInit()
            {
                id = id,
                SiteId = siteid,
                WebId = webid,
                title = pretitle + title,
                description = desc,
                url = selectedSiteUrl + webUrl,
                icon = icon,
                CollectionUrl = "",
                AppUrl = "",
                HasChildren = haschildren,
                tolist = sitelist,
                Request = currentRequest,
                ProviderInternalObject = d1,
                sortindex = Context.configh.SortAllAlpha ? -1 : sortindex
            });

            

           
                // Advances for each node that was not skipped, even when alphabetic sorting
                // ignores the value.
                sortindex = sortindex + 1;
           

        }



        /// <summary>
        /// Called during DataBind for each bound tree node. The same data item serves as both the
        /// generic and the SharePoint hierarchy view.
        /// </summary>
        protected void tree_TreeNodeDataBound(object sender, TreeNodeEventArgs e)
        {
            CreateNode((IHierarchyData)e.Node.DataItem, (ISPHierarchyData)e.Node.DataItem);


            
        }
    }

    
}
