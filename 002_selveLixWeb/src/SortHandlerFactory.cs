/*
 * Keeps one shared SortHandler per sort scope for the whole application and hands it out by a key
 * built from site, web part, user, save mode and read-only flag. Lookups and inserts happen under
 * a single lock.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;

namespace dalroTo
{
    public class SortHandlerFactory
    {
        private static Dictionary<string, SortHandler> sorts = new Dictionary<string, SortHandler>();
        private static readonly object createLock = new object();

        public static object GetSortHandler(string SiteID, string WebPart, string User, int SSave, bool Sreadonly)
        {
            string hashstring = GetHashString(SiteID, WebPart, User, SSave, Sreadonly);
            lock (createLock)
            {
                if (!sorts.ContainsKey(hashstring))
                {
                    sorts.Add(hashstring, new SortHandler(SiteID, WebPart, User, SSave, Sreadonly));
                }
                else
                {
                    // When Static.MultipleWFE is set, a cached handler is refreshed on every
                    // lookup instead of being returned as it stands.
                    if (Static.MultipleWFE)
                    {
                        sorts[hashstring].Refresh();
                    }
                }
                return sorts[hashstring];
            }
        }

        // The handlers are refreshed outside the lock: a refresh waits for a handler that is storing its list
        public static void RefreshAll()
        {
            List<KeyValuePair<string, SortHandler>> handlers;
            lock (createLock) { handlers = new List<KeyValuePair<string, SortHandler>>(sorts); }
            foreach (KeyValuePair<string, SortHandler> sorth in handlers)
            {
                sorth.Value.Refresh();
            }
        }

        public static void RefreshSiteWebPart(string SiteID, string WebPart)
        {            
            List<KeyValuePair<string, SortHandler>> handlers;
            lock (createLock) { handlers = new List<KeyValuePair<string, SortHandler>>(sorts); }
            foreach (KeyValuePair<string, SortHandler> sorth in handlers)
            {                
                // Matches keys built with this site and web part id for any user and either
                // read-only flag. Keys shared across web parts carry "AllWebParts" and are not
                // matched.
                if (sorth.Key.StartsWith(SiteID + WebPart))
                    sorth.Value.Refresh();
            }
        }

        private static string GetHashString(string SiteID, string WebPart, string User, int SSave, bool Sreadonly)
        {            
            // SSave sets how widely one sort order is shared: 1 across users, 2 across web parts,
            // 3 across both, and 4 writes NONE for both; other values keep it per web part and
            // user. For site "S", part "W", user "U", SSave 3 and read-only false, the key is
            // "SAllWebPartsAllUsersFalse".
            if (!String.IsNullOrEmpty(Static.GlobalSortSiteID)) SiteID = Static.GlobalSortSiteID;

            var tempwp = WebPart;

            if (SSave == 2 || SSave == 3) tempwp = "AllWebParts";
            if (SSave == 4) tempwp = "NONE";

            var tempusr = User;

            if (SSave == 1 || SSave == 3) tempusr = "AllUsers";
            if (SSave == 4) tempusr = "NONE";

            return SiteID + tempwp + tempusr + Sreadonly.ToString();
        }
    }
}
