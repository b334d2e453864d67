/*
 * Turns each provider node description into a NodeResponse for the tree, or drops it. A node
 * passes through the filter list, an optional site collection prefix on its title, and URL and
 * title exclusion rules. It then gets its icon, sort position and expandability from the
 * configuration and the request depth, and is appended to the request's output list. The rules
 * read their settings from CommonSettings; ConfigProperties only decides the postback flag.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace selveLix
{
    class NodesConfig : INodesConfig
    {
        public Dictionary<string, string> ConfigProperties  { get; set; }
        public dalroTo.Common CommonSettings { get; set; }

        public void CreateNode(NodeInit init)
        {

            CreateNodeInternal(init, CommonSettings, ConfigProperties);
        }

        static private void CreateNodeInternal(NodeInit init, dalroTo.Common co, Dictionary<string, string> ConfigProperties)
        {
            var id = init.id;

            //web - add Site ID & Web ID
            if (init.SiteId != Guid.Empty && init.WebId != Guid.Empty)
            {
                // Web nodes get an id of 'S', then the site and web GUIDs as 32 hex digits each,
                // then the provider id; the later icon check relies on this leading 'S'.
                id = "S" + init.SiteId.ToString("N") + init.WebId.ToString("N") + init.id;
            }

            var activenode = false;

            // A node in the filter list is either marked selected, when filterselect is true, or
            // dropped.
            if (co.filterh.IsNodeInFilterList(id))
            {
                if (co.filterselect == true)
                {
                    activenode = true;
                }
                else
                {
                    return;
                }
            }

            if (!String.IsNullOrEmpty(init.CollectionUrl))
            {
                if (co.configh.ShowCollectionURL)
                {
                    // In modes 1 and 2 the title is prefixed with the app or collection URL
                    // without its scheme: host 'srv', path '/sites/a' and title 'Docs' become
                    // 'srv/sites/a - Docs'.
                    if (co.configh.Mode == "1" || co.configh.Mode == "2")
                    {
                        var CollectionUrl = "";

                        if (co.configh.ShowCollectionURLApp)
                        {
                            var index = init.AppUrl.IndexOf("://");
                            CollectionUrl = init.AppUrl.Substring(index + 3);
                        }
                        else
                        {
                            var index = init.CollectionUrl.IndexOf("://");
                            CollectionUrl = init.CollectionUrl.Substring(index + 3);
                        }
                        init.title = CollectionUrl + " - " + init.title;

                    }

                }
            }

            //Exclude Check url
            if (co.configh.ExcludeFilterURL.Length > 0 && co.configh.ExcludeFilterURL.Substring(0, 1) != " ")
            {
                var url = "";
                // If reading the url throws, the empty string is kept and the exclusion checks run
                // against it.
                try
                {
                    url = init.url;
                }
                catch
                {
                }

                // A value starting with '[Regex]' holds a pattern after those 7 characters; a
                // pattern that fails to parse is caught and the node is kept. Otherwise a plain
                // substring match drops the node.
                if (co.configh.ExcludeFilterURL.IndexOf("[Regex]") == 0)
                {
                    try
                    {
                        var pattern = co.configh.ExcludeFilterURL.Substring(7);
                        var Regex = new System.Text.RegularExpressions.Regex(pattern, RegexOptions.Multiline);
                        if (Regex.IsMatch(url))
                        {
                            return;
                        }
                    }
                    catch { }

                }
                else
                {
                    //Containstringcheck
                    if (url.IndexOf(co.configh.ExcludeFilterURL) > -1)
                    {
                        return;
                    }
                }
            }

            //Exclude Check
            if (co.configh.ExcludeFilter.Length > 0 && co.configh.ExcludeFilter.Substring(0, 1) != " ")
            {
                if (co.configh.ExcludeFilter.IndexOf("[Regex]") == 0)
                {
                    try
                    {
                        var pattern = co.configh.ExcludeFilter.Substring(7);
                        var Regex = new System.Text.RegularExpressions.Regex(pattern, RegexOptions.Multiline);
                        if (Regex.IsMatch(init.title))
                        {
                            return;
                        }
                    }
                    catch { }

                }
                else
                {
                    //Containstringcheck
                    if (init.title.IndexOf(co.configh.ExcludeFilter) > -1)
                    {
                        return;
                    }
                }
            }


            var icon = init.icon;

            if (String.IsNullOrEmpty(icon))
            {
                icon = "/_layouts/15/images/sharepointfoundation16.png";
            }


            // Only the part under the standard images folder is kept, so
            // '/_layouts/15/images/x.png' becomes 'x.png'; icons stored elsewhere keep their full
            // path.
            icon = icon.Replace("/_layouts/15/images/", "");


            // ShowIconsLevelDownUp 0 hides icons above the level and 1 hides them below it: with
            // level 2 and mode 0, depth 1 gets no icon and depth 3 keeps it.
            if ((!co.configh.ShowIcons) ||
              (((co.configh.ShowIconsLevelDownUp == 0) && (co.configh.ShowIconsLevel > init.Request.TreeDepth)) ||
              ((co.configh.ShowIconsLevelDownUp == 1) && (co.configh.ShowIconsLevel < init.Request.TreeDepth))))
            {
                icon = "";
            }


            // Ids beginning with 'S' or 'W' count as web nodes; all others count as documents.
            if (id.StartsWith("S") || id.StartsWith("W"))
            {
                if (!co.configh.ShowIconsWeb)
                {
                    //Web
                    icon = "";
                }

            }
            else
            {
                if (!co.configh.ShowIconsDoc)
                {
                    icon = "";
                }
            }



            // Nodes found in the request's SortIndexList sort by their position there. Other nodes
            // use the provider index shifted by the list size so they follow the listed ones: a
            // list of 3 and provider index 2 give 5. With neither, int.MaxValue sorts the node
            // last.
            var sortindex = int.MaxValue;

            var list = init.Request.SortIndexList;
            var size = 0;
            if (list != null)
            {
                size = list.Count;
                sortindex = list.IndexOf(id);

                if (sortindex == -1 )
                {
                    sortindex = int.MaxValue;
                }

            }

            if ((sortindex == int.MaxValue))
            {
                if (init.sortindex != -1)
                {
                    sortindex = init.sortindex + size;
                }
            }

            var HasChildren = init.HasChildren;

            // -1 means no limit; at the limit depth the node is reported without children, so the
            // tree does not expand further.
            if (co.configh.MaxDataBindDepth > -1 && co.configh.MaxDataBindDepth == init.Request.TreeDepth)
                HasChildren = false;


            var postback = 0;
            // Only the presence of the SetPostback key matters, not its value.
            if (ConfigProperties != null && ConfigProperties.ContainsKey("SetPostback"))
            {
                postback = 1;
            }
            // state 1 marks an expandable node; the description is blanked unless ShowDescription
            // is on.
            var hresponse = new NodeResponse
            {
                SiteId = init.SiteId,
                WebId = init.WebId,
                ProviderInternalObject = init.ProviderInternalObject,

                sortindex = sortindex,
                Node = new Jnode
                {
                    state = HasChildren ? 1 : 0,
                    id = id,
                    title = init.title,
                    description = co.configh.ShowDescription ? init.description : "",
                    icon = icon,
                    href = init.url,
                    postback = postback
                }
            };

            if (activenode)
            {
                hresponse.Node.selected = 1;
            }

            // Only nodes that passed every filter reach the shared output list.
            init.tolist.Add(hresponse);
        }


    }
}
