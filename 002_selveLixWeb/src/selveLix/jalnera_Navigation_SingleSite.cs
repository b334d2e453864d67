/*
 * Produces the single root node for one configured SharePoint web, identified by SiteId and WebId,
 * and raises SiteNodeEvent for it. The site and web come from SiteCache under GUID-text keys, and
 * the node is created only if the current user may open the web. TestSiteHasSubsites decides
 * whether the node is expandable, optionally by checking for a subweb the user can open.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;



namespace selveLix
{
    internal class jalneraSingleSite : ISiteEnumerator
    {
        public INodesConfig Config { get; set; }
        public dalroTo.Common SiteCache { get; set; }

        public Guid SiteId { get; set; }
        public Guid WebId { get; set; }

        public event EventHandler<SiteNodeEventArgs> SiteNodeEvent;

        public void Cleanup()
        {

        }

        public void GetNodes(INodesRequest Request)
        {
            try
            {
                var handler = SiteNodeEvent;
                // A request that already carries a provider object gets no nodes here; only
                // EndRequestIsSPSiteID is set.
                if (handler != null)
                    if (Request.ProviderInternalObject != null)
                        Request.EndRequestIsSPSiteID = true;
                    else
                    {
                        var site = SiteCache.GetCachedSite(SiteId.ToString("N"));
                        var web = SiteCache.GetCachedWeb(SiteId.ToString("N") + WebId.ToString("N"));

                        var ResponseList = new List<NodeResponse>();

                        // Without Open permission no node is made; the response list stays empty
                        // and RouteRequestIds is still set.
                        if (web.DoesUserHavePermissions(SPBasePermissions.Open))
                            Config.CreateNode(new NodeInit
                            {
                                id = "",
                                SiteId = site.ID,
                                WebId = web.ID,
                                title = web.Title,
                                url = web.Url,
                                icon = "",
                                CollectionUrl = "",
                                AppUrl = "",
                                HasChildren = TestSiteHasSubsites( web),
                                tolist = ResponseList,
                                Request = Request, ProviderInternalObject = new object(),
                                sortindex = -1
                            });

                        ResponseList.Sort();

                        // This replaces any ResponseProperties dictionary already on the request.
                        Request.ResponseProperties = new Dictionary<string, string> { { "RouteRequestIds", "true" } };
                        ResponseList.ForEach(item => handler(this, new SiteNodeEventArgs { NodeResponse = item, Request = Request }));
                    }
            }
            catch (Exception ex)
            {
                Request.EndRequestError = ex.Message;
            }
        }
  

        
        /// <summary>
        /// Returns true unless Config has a SitesOnly key; in that case it returns true only if
        /// some direct subweb grants Open to the current user's login.
        /// </summary>
        private bool TestSiteHasSubsites(SPWeb web)
        {
            bool HasItems = true;

            if (Config.ConfigProperties != null)
                if (Config.ConfigProperties.ContainsKey("SitesOnly"))
                {
                    HasItems = false;
                    // The elevated webs are checked for the rights of the current user, not of the system account
                    string login = web.CurrentUser.LoginName;

                    SPSecurity.CodeToRunElevated elevatedGetListItems =
                        new SPSecurity.CodeToRunElevated(delegate()
                        {
                            // The site and web are reopened by ID inside the elevated block, since
                            // SharePoint objects created before elevation keep the original user's
                            // rights.
                            using (SPSite siteElevated = new SPSite(web.Site.ID))
                                using (SPWeb subsite = siteElevated.OpenWeb(web.ID))
                                {
                                    foreach (SPWeb siteitem in subsite.Webs)
                                    {
                                        // Each enumerated subweb is disposed by the using,
                                        // including the one found when the loop breaks.
                                        using (siteitem)
                                        if (siteitem.DoesUserHavePermissions(login, SPBasePermissions.Open))
                                        {
                                            HasItems = true;
                                            break;
                                        }

                                    }
                                }
                        });

                    SPSecurity.RunWithElevatedPrivileges(elevatedGetListItems);
                }
            return HasItems;
        }
    }
}
