// Stand-in for SharePoint Server's publishing navigation provider
// (Microsoft.SharePoint.Publishing.Navigation.PortalSiteMapProvider): the global navigation of the
// current site collection — its root web and the sub-webs below it, and with IncludeAuthoredLinks the
// links of each web's top navigation bar.
using System;
using System.Collections.Generic;
using System.Web;
using Microsoft.SharePoint.Navigation;

namespace Microsoft.SharePoint.Publishing.Navigation
{
    public class PortalSiteMapProvider : SiteMapProvider
    {
        public static PortalSiteMapProvider GlobalNavSiteMapProvider { get { return new PortalSiteMapProvider(); } }

        public bool EncodeOutput { get; set; }
        public bool IncludeAuthoredLinks { get; set; }
        public bool RequireUniqueKeysForNodes { get; set; }

        readonly Dictionary<SiteMapNode, SiteMapNodeCollection> children = new Dictionary<SiteMapNode, SiteMapNodeCollection>();

        SiteMapNode WebNode(SPWeb web)
        {
            SiteMapNode node = new SiteMapNode(this, web.ServerRelativeUrl, web.Url, Text(web.Title), Text(web.Description));
            SiteMapNodeCollection nodes = new SiteMapNodeCollection();
            foreach (SPWeb sub in web.Webs) nodes.Add(WebNode(sub));
            if (IncludeAuthoredLinks)
                foreach (SPNavigationNode link in web.Navigation.TopNavigationBar)
                    nodes.Add(LinkNode(web, link));
            children[node] = nodes;
            return node;
        }

        SiteMapNode LinkNode(SPWeb web, SPNavigationNode link)
        {
            string key = RequireUniqueKeysForNodes ? web.ServerRelativeUrl + "#" + link.Id : link.Url;
            SiteMapNode node = new SiteMapNode(this, key, link.Url, Text(link.Title), "");
            SiteMapNodeCollection nodes = new SiteMapNodeCollection();
            foreach (SPNavigationNode child in link.Children) nodes.Add(LinkNode(web, child));
            children[node] = nodes;
            return node;
        }

        string Text(string value) { return EncodeOutput ? HttpUtility.HtmlEncode(value) : value; }

        protected override SiteMapNode GetRootNodeCore() { return WebNode(SPContext.Current.Site.RootWeb); }

        public override SiteMapNodeCollection GetChildNodes(SiteMapNode node)
        {
            SiteMapNodeCollection nodes;
            return children.TryGetValue(node, out nodes) ? nodes : new SiteMapNodeCollection();
        }

        /// <summary>
        /// In this stub no node is ever found by url and null is returned; SharePoint's provider
        /// returns the node for that url.
        /// </summary>
        public override SiteMapNode FindSiteMapNode(string rawUrl) { return null; }
        /// <summary>
        /// Every node has no parent in this stub; the real provider returns the node's parent.
        /// </summary>
        public override SiteMapNode GetParentNode(SiteMapNode node) { return null; }
    }
}
