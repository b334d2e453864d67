/*
 * Keeps one shared FilterHandler for each key built from site, web part, user, save mode and
 * read-only flag, and creates it on first request under a lock. When Static.MultipleWFE is set, a
 * repeat request refreshes the stored handler before returning it. Handlers can also be refreshed
 * all at once or only for one site and web part.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;

namespace dalroTo
{
    public class FilterHandlerFactory
    {
        public static object GetFilterHandler(string SiteID, string WebPart, string User, int SSave, bool Sreadonly)
        {
            String hashstring = GetHashString(SiteID, WebPart, User, SSave, Sreadonly);
            lock (createLock)
            {
                // The check and the insert run under the same lock, so concurrent callers with the
                // same key get the same handler instance.
                if (!filters.ContainsKey(hashstring))
                {
                    filters.Add(hashstring, new FilterHandler(SiteID, WebPart,  User, SSave, Sreadonly));
                }
                else if (Static.MultipleWFE)
                {
                    filters[hashstring].Refresh();
                }

                return filters[hashstring];
            }
        }

        // The handlers are refreshed outside the lock: a refresh waits for a handler that is storing its list
        public static void RefreshAll()
        {
            List<KeyValuePair<string, FilterHandler>> handlers;
            lock (createLock) { handlers = new List<KeyValuePair<string, FilterHandler>>(filters); }
            foreach (KeyValuePair<string, FilterHandler> p in handlers)
            {
                p.Value.Refresh();

            }
        }
        public static void RefreshSiteWebPart(string SiteID, string WebPart)
        {
            List<KeyValuePair<string, FilterHandler>> handlers;
            lock (createLock) { handlers = new List<KeyValuePair<string, FilterHandler>>(filters); }
            foreach (KeyValuePair<string, FilterHandler> p in handlers)
            {
                // Keys begin with site id followed by web part, so a prefix match selects every
                // user and read-only variant for that pair.
                if (p.Key.StartsWith(SiteID + WebPart))
                {
                    p.Value.Refresh();
                }
            }
        
        }

        /// <summary>
        /// Builds the key by plain concatenation. SSave widens sharing: 1 replaces the user with
        /// AllUsers, 2 replaces the web part with AllWebParts, 3 does both, 4 sets both to NONE,
        /// and any other value keeps both. A non-empty Static.GlobalFilterSiteID replaces the site
        /// id. Example: site S, part P, SSave 1, read-only false gives S + P + AllUsers + False.
        /// </summary>
        private static string GetHashString(string SiteID, string WebPart, string User, int SSave, bool Sreadonly)
        {
            string Site;
            if (!string.IsNullOrEmpty(Static.GlobalFilterSiteID))
            {
                Site = Static.GlobalFilterSiteID;
            }
            else
            {
                Site = SiteID;
            }

            string WPart = WebPart;
            if (SSave == 2 || SSave == 3)
            {
                WPart = "AllWebParts";
            }
            if (SSave == 4)
            {
                WPart = "NONE";
            }
            
            string UserW = User;
            if (SSave == 1 || SSave == 3)
            {
                UserW = "AllUsers";

            }
            if (SSave == 4)
            {
                UserW = "NONE";
            }

            return Site + WPart + UserW + Sreadonly.ToString();

        }

        private static Dictionary<string, FilterHandler> filters = new Dictionary<string, FilterHandler>();
        private static object createLock = new object();
    }
}
