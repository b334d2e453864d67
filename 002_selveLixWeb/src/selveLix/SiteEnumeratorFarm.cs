/*
 * Lists the site collections of the local SharePoint farm and reports, one event at a time, those
 * whose root web the current user holds a permission mask on. GetNodes walks every web service,
 * web application and site collection, and reopens each site in the current request's zone. It
 * hands each permitted root web to Config.CreateNode together with the shared FoundSites list. It
 * then sorts that list and raises SiteNodeEvent only for entries inside the request's
 * StartIndex/MaxItems window. TestSiteHasSubsites supplies each node's HasChildren flag, running
 * elevated when the "SitesOnly" config key is present.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System;
using System.Collections.Generic;

namespace selveLix
{
    public class SiteEnumeratorFarm : ISiteEnumerator
    {
        public INodesConfig Config { get; set; }

        public event System.EventHandler<SiteNodeEventArgs> SiteNodeEvent;

        public void Cleanup()
        {
        }

        public void GetNodes(INodesRequest Request)
        {
            try
            {
                // Copying the delegate means subscribers removed during the loop cannot null it
                // between the check and each invocation; with no subscriber nothing is enumerated
                // at all.
                var handler = SiteNodeEvent;
                if (handler != null)
                {
                    // When the request already carries more ids than EmbeddedData.GetInt(1), no
                    // sites are listed; only the end-of-request flag is set.
                    if (Request.Ids.Count > EmbeddedData.GetInt(1))
                    {
                        Request.EndRequestIsSPSiteID = EmbeddedData.GetInt(0) != 0;
                    }
                    else
                    {
                        var farmwebs = new SPWebServiceCollection(SPFarm.Local);
                        var FoundSites = new List<NodeResponse>();
                        foreach (var farmweb in farmwebs)
                        {
                            foreach (var farmwebapp in farmweb.WebApplications)
                            {
                                var Sites = farmwebapp.Sites;
                                foreach (SPSite site in Sites)
                                using (site)
                                {
                                    // Reopening by ID in the zone of SPContext.Current.Site makes
                                    // Url and AppUrl match the zone of the current request; it
                                    // requires a current SharePoint context.
                                    using (var elevsite = new SPSite(site.ID, SPContext.Current.Site.Zone))
                                    {
                                        using (var elevweb = elevsite.RootWeb)
                                        {
                                            // The permission mask is read from
                                            // EmbeddedData.GetInt(2) and checked for the current
                                            // user on the root web only.
                                            if (elevweb.DoesUserHavePermissions((SPBasePermissions)(long)EmbeddedData.GetInt(2)))
                                            {
                                                // FoundSites is passed as tolist, so the nodes that
                                                // reach the paging step are whatever CreateNode puts
                                                // in that list.
                                                Config.CreateNode(new NodeInit
                                                {
                                                    id = "",
                                                    SiteId = elevsite.ID,
                                                    WebId = elevweb.ID,
                                                    title = elevweb.Title,
                                                    description = elevweb.Description,
                                                    url = elevweb.Url,
                                                    icon = "",
                                                    CollectionUrl = elevweb.Url,
                                                    AppUrl = Microsoft.SharePoint.Utilities.SPUtility.MapWebURLToVirtualServerURL(elevweb, elevweb.Url),
                                                    HasChildren = TestSiteHasSubsites(elevweb),
                                                    tolist = FoundSites,
                                                    Request = Request,
                                                    ProviderInternalObject = null,
                                                    sortindex = -1,
                                                });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // List.Sort uses NodeResponse's default comparer, so the page window is
                        // applied to sorted order, not farm enumeration order.
                        FoundSites.Sort();

                        int Pos = EmbeddedData.GetInt(1);
                        int lower = Request.StartIndex;
                        // For example, with StartIndex 10 and MaxItems 5, upper is 15 minus
                        // EmbeddedData.GetInt(0); the bounds are inclusive on both ends.
                        int upper = lower + Request.MaxItems - EmbeddedData.GetInt(0);
                        if (upper < lower)
                        {
                            // A MaxItems small enough to put upper below lower, such as a negative
                            // one, widens the window to the end of the list.
                            upper = FoundSites.Count - EmbeddedData.GetInt(0);
                        }
                        FoundSites.ForEach(item =>
                        {
                            if (Pos >= lower && Pos <= upper)
                            {
                                handler(this, new SiteNodeEventArgs
                                {
                                    NodeResponse = item,
                                    Request = Request,
                                });
                            }
                            // Pos advances for every item, in or out of the window, so it tracks
                            // the item's position in the sorted list.
                            Pos += EmbeddedData.GetInt(0);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one thrown by a handler, ends enumeration; events already
                // raised stay raised and only the message is reported.
                Request.EndRequestError = ex.Message;
            }
        }

        private bool TestSiteHasSubsites(SPWeb web)
        {
            SPSecurity.CodeToRunElevated elevsec = null;
            // Without the "SitesOnly" key, the method returns this default and opens no subwebs.
            bool HasItems = EmbeddedData.GetInt(0) != 0;
            var properties = Config.ConfigProperties;
            if (properties != null && Config.ConfigProperties.ContainsKey("SitesOnly"))
            {
                HasItems = EmbeddedData.GetInt(1) != 0;
                // The elevated webs are checked for the rights of the current user, not of the system account
                string login = web.CurrentUser.LoginName;
                if (elevsec == null)
                {
                    // HasItems is captured by the closure, so the assignment made inside the
                    // elevated delegate is what the method returns.
                    elevsec = new SPSecurity.CodeToRunElevated(() =>
                    {
                        using (SPSite elevsite = new SPSite(web.Site.ID))
                        {
                            using (SPWeb elevweb = elevsite.OpenWeb(web.ID))
                            {
                                foreach (SPWeb subweb in elevweb.Webs)
                                {
                                    // Each subweb from the Webs collection is disposed after its
                                    // check; the break stops at the first subweb where the user
                                    // holds the mask.
                                    using (subweb)
                                    if (subweb.DoesUserHavePermissions(login, (SPBasePermissions)(long)EmbeddedData.GetInt(2)))
                                    {
                                        HasItems = EmbeddedData.GetInt(0) != 0;
                                        break;
                                    }
                                }
                            }
                        }
                    });
                }
                // The delegate runs under elevated privileges, so subwebs the user cannot browse
                // are still opened, while the check still uses the captured login.
                SPSecurity.RunWithElevatedPrivileges(elevsec);
            }
            return HasItems;
        }
    }
}
