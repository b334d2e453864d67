/*
 * Turns a web's SharePoint navigation links into tree nodes for a request. It takes the quick
 * launch or top bar collection chosen by type, or a child collection handed back with the request,
 * passes each visible link to Config.CreateNode along with sitelist, then sorts sitelist and
 * raises SiteNodeEvent for each entry. AddSiteNavToTree reads selectedWeb and selectedSiteUrl,
 * which Init sets from CommonTools' cache. A node id is type plus the web id plus the navigation
 * node id, and GrabNode matches a request's ids against these to reach a nested collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Utilities;
using dalroTo;


namespace selveLix {
    class jalneraNavEnumerator : ISiteEnumerator {
        INodesConfig _config;
        public INodesConfig Config {
            set
            {
                _config = value;
            }
            get
            {
                return _config;
            }
        }

        Common _co;
        public Common CommonTools
        {
            set
            {
                _co = value;
            }
            get
            {
                return _co;
            }
        }

        Guid _siteid;
        public Guid SiteId
        {
            set
            {
                _siteid = value;
            }
            get
            {
                return _siteid;
            }
        }

        Guid _webid;
        public Guid WebId
        {
            set
            {
                _webid = value;
            }
            get
            {
                return _webid;
            }
        }

        string _type;
        public string type
        {
            set
            {
                _type = value;
            }
            get
            {
                return _type;
            }
        }

        int _sortindex;
        public int startsortindex
        {
            set
            {
                _sortindex = value;
            }
            get
            {
                return _sortindex;
            }
        }

        public SPWeb selectedWeb;
        public SPSite selectedSite;
        List<NodeResponse> sitelist;
        INodesRequest currentRequest;

        string selectedSiteUrl;

        int sortindex;

        public event EventHandler<SiteNodeEventArgs> SiteNodeEvent;

        public void Cleanup() { }

        /// <summary>
        /// Cache keys are the site id in 32-digit "N" form, and the site and web ids joined in that
        /// form.
        /// </summary>
        public void Init()
        {
            selectedSite = _co.GetCachedSite(SiteId.ToString("N"));
            selectedWeb = _co.GetCachedWeb(SiteId.ToString("N") + WebId.ToString("N"));
            selectedSiteUrl = selectedSite.MakeFullUrl("/");
        }

        public void GetNodes(INodesRequest Request)
        {
            try
            {
                // A single-pass block left by break; if no handler is attached to SiteNodeEvent,
                // the method does nothing.
                while (SiteNodeEvent != null)
                {
                    currentRequest = Request;

                    // A collection carried by the request, like the Children given in each
                    // NodeInit below, is listed without calling Init, so it needs selectedWeb and
                    // selectedSiteUrl from an earlier Init on this instance.
                    if (Request.ProviderInternalObject != null)
                    {
                        AddSiteNavToTree((SPNavigationNodeCollection)Request.ProviderInternalObject);
                        break;
                    }

                    Init();

                    // A type other than L or T leaves navNodes null; listing null throws, and the
                    // catch below records the message.
                    SPNavigationNodeCollection navNodes = null;

                    // Top Children
                    if (type == "L")
                        navNodes = selectedWeb.Navigation.QuickLaunch;
                    if (type == "T")
                        navNodes = selectedWeb.Navigation.TopNavigationBar;




                    // A first id starting with type was built by this class, so GrabNode descends
                    // to that node's children; any other first id lists the root collection.
                    if (currentRequest.Ids[0].StartsWith(type)) //top level get all nodes
                        AddSiteNavToTree(GrabNode(navNodes));
                    else //add the selected item and siblings
                        AddSiteNavToTree(navNodes);

                    break;
                }


            }
            catch (Exception e)
            {
                Request.EndRequestError = e.Message;
            }
        }


        /// <summary>
        /// Depth-first search where Ids[0] is the target and the other ids are its ancestors. A
        /// matching ancestor is entered without trying its siblings. With Ids [child, parent],
        /// parent matches at the top, recursion finds child and returns child.Children. With no
        /// match the result is null.
        /// </summary>
        SPNavigationNodeCollection GrabNode(SPNavigationNodeCollection col)
        {
            foreach (SPNavigationNode myNode in col)
            {
                string xid = type + selectedWeb.ID.ToString("N") + myNode.Id.ToString();

                if (currentRequest.Ids.Contains(xid))
                {
                    if (currentRequest.Ids[0] == xid)
                    {
                        return myNode.Children;
                    }

                    SPNavigationNodeCollection children = GrabNode(myNode.Children);

                    return children;
                }
            }
            return null;
        }

        // Add Site nodes to a tree
        void AddSiteNavToTree(SPNavigationNodeCollection col)
        {

            sitelist = new List<NodeResponse>();


            //ordered nodes 
            sortindex = 0;

            // A start index takes effect only for the next listing, because it is reset to zero
            // here.
            if (startsortindex != 0)
            {
                sortindex = startsortindex;
                startsortindex = 0;
            }

            foreach (SPNavigationNode navNode in col)
            {
                if (navNode.IsVisible)
                {
                    // A URL containing "://" is kept as it is; any other URL gets the site root
                    // prefixed, without its trailing slash. When SortAllAlpha is set, every node
                    // gets -1 instead of its position.
                    Config.CreateNode(new NodeInit
                    {
                        id = type + selectedWeb.ID.ToString("N") + navNode.Id.ToString(),
                        SiteId = Guid.Empty,
                        WebId = Guid.Empty,
                        title = navNode.Title,
                        url = (navNode.Url.Contains("://") ? "" : selectedSiteUrl.TrimEnd('/')) + navNode.Url, // external links stay as they are
                        icon = "/_layouts/15/jalneraNav/link.png",
                        CollectionUrl = "",
                        AppUrl = "",
                        HasChildren = navNode.Children.Count > 0,
                        tolist = sitelist,
                        Request = currentRequest,
                        ProviderInternalObject = navNode.Children,
                        sortindex = (CommonTools.configh.SortAllAlpha ? -1 : sortindex)
                    });
                }

                // Hidden nodes are counted too, so visible nodes can skip values: visible A,
                // hidden B and visible C, starting from 0, give A 0 and C 2.
                sortindex++;
            }


            // Sorts by NodeResponse's own comparison, and the handlers then receive the entries in
            // that order.
            sitelist.Sort();

            sitelist.ForEach(
                item => {
                    SiteNodeEvent(this, new SiteNodeEventArgs
                    {
                        NodeResponse = item,
                        Request = currentRequest
                    })
                    ;
                }
                );
        }


    }


}
