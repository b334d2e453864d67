/*
 * Lists the site collections of the current web application as tree nodes. For each collection
 * whose root web the current user may open, Config.CreateNode builds a node into a local list. The
 * list is then sorted and cut to the page given by Request.StartIndex and Request.MaxItems, and
 * each kept node is raised through SiteNodeEvent. Requests that carry ids produce no nodes and
 * only set EndRequestIsSPSiteID. TestSiteHasSubsites decides each node's HasChildren flag, and an
 * exception ends the request with its message instead of throwing.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Security.Cryptography;

namespace selveLix
{
    public class SiteEnumeratorApplication : ISiteEnumerator
    {
        // Event to put together the list
        public event EventHandler<SiteNodeEventArgs> SiteNodeEvent;

        public INodesConfig Config { get; set; }

        public void Cleanup()
        {
        }

        /// <summary>
        /// Nothing happens without a SiteNodeEvent subscriber, not even the end flag for id
        /// requests.
        /// </summary>
        public void GetNodes(INodesRequest Request)
        {
            try
            {
                // Reading the event into a local lets the null check and the later calls use the
                // same delegate.
                EventHandler<SiteNodeEventArgs> handler = this.SiteNodeEvent;
                if (handler != null)
                {
                    // Requests for given ids end here, only the root request lists the site collections
                    if (Request.Ids.Count > 0)
                    {
                        Request.EndRequestIsSPSiteID = true;
                    }
                    else
                    {
                        Microsoft.SharePoint.Administration.SPWebApplication lWebApp;
                        lWebApp = Microsoft.SharePoint.SPContext.Current.Site.WebApplication;
                        Microsoft.SharePoint.Administration.SPSiteCollection webAppSites = lWebApp.Sites;

                        List<selveLix.NodeResponse> ResponseList = new List<selveLix.NodeResponse>();
                        // Each enumerated SPSite is disposed after its node is built.
                        foreach (Microsoft.SharePoint.SPSite site in webAppSites)
                        using (site)
                        {
                            // The collection is reopened in the zone of the current site, so the
                            // Url values come from the zone the request uses.
                            using (Microsoft.SharePoint.SPSite RelSite = new SPSite(site.ID, Microsoft.SharePoint.SPContext.Current.Site.Zone))
                            using (SPWeb ItemWeb = RelSite.RootWeb)
                            {
                                if (ItemWeb.DoesUserHavePermissions(SPBasePermissions.Open))
                                    Config.CreateNode(new NodeInit()
                                    {
                                        id = "",
                                        SiteId = RelSite.ID,
                                        WebId = ItemWeb.ID,
                                        title = ItemWeb.Title,
                                        description = ItemWeb.Description,
                                        url = ItemWeb.Url,
                                        icon = "",
                                        CollectionUrl = ItemWeb.Url,
                                        AppUrl = SPUtility.MapWebURLToVirtualServerURL(ItemWeb, ItemWeb.Url),
                                        HasChildren = TestSiteHasSubsites(ItemWeb),
                                        tolist = ResponseList,
                                        Request = Request,
                                        ProviderInternalObject = null,
                                        sortindex = -1
                                    });
                            }
                        }
                        // The order comes from the comparison that NodeResponse defines, and
                        // paging is applied after sorting.
                        ResponseList.Sort();
                        int Pos = 0;
                        int lower = Request.StartIndex;
                        // Positions are zero-based and inclusive: StartIndex 10 with MaxItems 5
                        // keeps positions 10 to 14. With MaxItems 0 the bound becomes 9, which is
                        // below 10, so every node from position 10 to the end is kept.
                        int upper = lower + (Request.MaxItems - 1);
                        if (upper < lower)
                            upper = ResponseList.Count - 1;
                        ResponseList.ForEach(item =>
                        {
                            if (Pos >= lower && Pos <= upper)
                            {
                                handler(this, new SiteNodeEventArgs() { NodeResponse = item, Request = Request });
                            }
                            Pos++;
                        });
                    }
                }
            }
            catch (Exception e)
            {
                // Only the message is kept, and nodes already raised before the failure stay
                // delivered.
                Request.EndRequestError = e.Message;
            }
        }
        private bool TestSiteHasSubsites(SPWeb web)
        {
            // Without the SitesOnly key every site is reported as having children, and no subsites
            // are read.
            bool HasItems = true;
            // Only with sites as children the subsites are checked
            if (Config.ConfigProperties != null && Config.ConfigProperties.ContainsKey("SitesOnly"))
            {
                HasItems = false;
                // The elevated webs are checked for the rights of the current user, not of the system account
                string login = web.CurrentUser.LoginName;
                SPSecurity.CodeToRunElevated FctGet = delegate ()
                {
                    // The elevated copy lists all subwebs regardless of the current user's rights,
                    // and each one is then tested against the saved login.
                    using (SPSite ElevatedSite = new SPSite(web.Site.ID))
                    using (SPWeb ElevatedWeb = ElevatedSite.OpenWeb(web.ID))
                    {
                        foreach (SPWeb item in ElevatedWeb.Webs)
                        {
                            // Each subweb is disposed, including the one that ends the loop.
                            using (item)
                            if (item.DoesUserHavePermissions(login, SPBasePermissions.Open))
                            {
                                HasItems = true;
                                // The first subsite the user may open is enough, so the remaining
                                // ones are not checked.
                                break;
                            }
                        }
                    }
                };
                SPSecurity.RunWithElevatedPrivileges(FctGet);
            }
            return HasItems;
        }
    }
}
