/*
 * Builds an SPTreeView for a site's navigation, and in mode 0 also for its content hierarchy. Init
 * takes the passed web, or opens the site and web whose IDs a NodeResponse carries, then fills the
 * tree. Mode 0 adds top navigation nodes and binds an SPHierarchyDataSourceControl, mode 4 adds
 * quick launch nodes, and other modes leave the tree empty. Navigation nodes carry a value
 * starting with ":NavNode:", and data-bound nodes get their URLs rewritten as they bind.
 */
using System;
using Microsoft.SharePoint;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using selveLix;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Publishing.Navigation;

namespace dalroTo
{
    class Tree
    {
        public SPTreeView tree;
        SPHierarchyDataSourceControl ds;
        public SPWeb selectedWeb;
        public SPSite selectedSite;
        /// <summary>
        /// Set only when Init opened the site and web itself. A web passed in by the caller stays
        /// the caller's to dispose.
        /// </summary>
        bool disposeSiteWeb = false;
        string selectedSiteUrl;
        Common co;
        public bool IsList = false;
        public Tree(Common parentref)
        {
            co = parentref;
        }
        ~Tree()
        {
            Dispose();
        }
        // The site and web that Init opened itself are released when the request's trees are cleaned up
        public void Dispose()
        {
            if (disposeSiteWeb)
            {
                // Cleared first so that a later call, such as the finalizer's after an explicit
                // Dispose, does nothing.
                disposeSiteWeb = false;
                // Errors while disposing are swallowed, which keeps the finalizer from throwing.
                try
                {
                    if (selectedWeb!=null)
                        selectedWeb.Dispose();
                    if (selectedSite != null)
                    selectedSite.Dispose();
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// With a null web, noderesponse must carry a site ID and SPContext.Current must exist. Any
        /// ListID other than the empty-Guid string, null included, marks the tree as a list.
        /// </summary>
        public void Init(NodeResponse noderesponse, SPWeb web, string ListID, int mode)
        {
            if (web != null)
            {
                selectedWeb = web;
                selectedSite = selectedWeb.Site;
            }
            else
            {
                // Opened in the current request's zone, so the URLs built from it use that zone.
                selectedSite = new SPSite(noderesponse.SiteId, SPContext.Current.Site.Zone);
                if (noderesponse.WebId == Guid.Empty)
                {
                    selectedWeb = selectedSite.RootWeb;
                    disposeSiteWeb = true;
                }
                else
                {
                    selectedWeb = selectedSite.OpenWeb(noderesponse.WebId);
                    disposeSiteWeb = true;
                }
            }

            selectedSiteUrl = selectedSite.MakeFullUrl("/");
            if (ListID != Guid.Empty.ToString())
                IsList = true;

            tree = new SPTreeView();
            tree.EnableViewState = true;
            if (mode == 0)
                AddSiteNavToTree(selectedWeb.Navigation.TopNavigationBar, tree.Nodes);
            if (mode == 4)
                AddSiteNavToTree(selectedWeb.Navigation.QuickLaunch, tree.Nodes);
            if (mode == 0)
            {
                ds = new SPHierarchyDataSourceControl();
                ds.EnableViewState = true;
                ds.ID = Guid.NewGuid().ToString();
                ds.Web = selectedWeb;
                ds.RootWebId = selectedWeb.ID.ToString();
                ds.RootListId = ListID;
                ds.RootContextObject = null;
                ds.ShowDocLibChildren = co.configh.ShowDocLibChildren;
                ds.ShowFolderChildren = co.configh.ShowFolderChildren;
                ds.ShowListChildren = co.configh.ShowListChildren;
                ds.ShowWebChildren = co.configh.ShowWebChildren;
                ds.EnableViewState = true;
                tree.ExpandDepth = 1;
                tree.EnableViewState = true;

                tree.TreeNodeDataBound += new TreeNodeEventHandler(tree_TreeNodeDataBound);
                tree.UseInternalDataBindings = true;
                // Children load only when a node is expanded. Each node shows the item's encoded
                // name and uses its Name as tooltip and value.
                var tnb = new TreeNodeBinding
                {
                    ImageUrlField = "ImageUrl",
                    ToolTipField = "Name",
                    ImageToolTipField = "Name",
                    PopulateOnDemand = true,
                    TextField = "EncodedName",
                    NavigateUrlField = "NavigateUrl",
                    ValueField = "Name",
                };

                tree.DataBindings.Add(tnb);
                tree.DataSource = ds;
                tree.DataBind();
            }

        }

        private void AddPortalSiteNavToTree(TreeNodeCollection totreecol)
        {
            PortalSiteMapProvider psProvider = PortalSiteMapProvider.GlobalNavSiteMapProvider;
            psProvider.IncludeAuthoredLinks = false;
            psProvider.EncodeOutput = false;
            psProvider.RequireUniqueKeysForNodes = false;
            AddPortalSiteNodesToTree(psProvider.RootNode.ChildNodes, totreecol);
        }
        private void AddPortalSiteNodesToTree(SiteMapNodeCollection col, TreeNodeCollection totreecol)
        {
            TreeNode node;
            foreach (SiteMapNode childSMNode in col)
            {
                string key = childSMNode.Key;
                // The site-map key is reduced to its hash written as eight hex digits, and
                // prefixed with the web ID to form the node value.
                string skey = key.GetHashCode().ToString("x8");
                string pskey = selectedWeb.ID.ToString() + skey;
                string title = childSMNode.Title;
                string url = childSMNode.Url;
                node = new TreeNode(title, ":NavNode:" + pskey, "", url, "");
                totreecol.Add(node);
                if (childSMNode.HasChildNodes)
                {
                    AddPortalSiteNodesToTree(childSMNode.ChildNodes, node.ChildNodes);
                }
                node.Expanded = false;
            }
        }

        private void AddSiteNavToTree(SPNavigationNodeCollection col, TreeNodeCollection totreecol)
        {
            TreeNode node;
            foreach (SPNavigationNode navNode in col)
            {
                // A hidden node is skipped together with all of its children.
                if (navNode.IsVisible)
                {
                    string key = selectedWeb.ID + navNode.Id.ToString();
                    string title = navNode.Title;
                    string url = SPHttpUtility.EcmaScriptStringLiteralEncode((navNode.Url.Contains("://") ? "" : selectedSiteUrl.TrimEnd('/')) + navNode.Url);
                    node = new TreeNode(title, ":NavNode:" + key, "/_layouts/15/jalneraNav/link.png", url, "");
                    totreecol.Add(node);
                    if (navNode.Children.Count > 0)
                    {
                        AddSiteNavToTree(navNode.Children, node.ChildNodes);
                    }
                    // Nodes start collapsed, whatever depth they sit at.
                    node.Expanded = false;
                }
            }
        }

        protected void tree_TreeNodeDataBound(object sender, TreeNodeEventArgs e)
        {
            string itemurl = Static.ParseURLfromNode(e.Node.NavigateUrl, true);
            e.Node.NavigateUrl = e.Node.NavigateUrl.Replace(itemurl,
            SPHttpUtility.EcmaScriptStringLiteralEncode(selectedSiteUrl + Regex.Unescape(itemurl)));
        }
    }
}
