using System;
using System.Collections.Generic;
using Microsoft.SharePoint;

namespace dalroTo
{
    public class SortHandlerFactory
    {
        private static Dictionary<string, SortHandler> mrus = new Dictionary<string, SortHandler>();
        private static readonly object createLock = new object();

        public static object GetSortHandler(string SiteID, string WebPart, string User, int SSave, bool Sreadonly)
        {
            string hashstring = GetHashString(SiteID, WebPart, User, SSave, Sreadonly);
            lock (createLock)
            {
                if (!mrus.ContainsKey(hashstring))
                {
                    mrus.Add(hashstring, new SortHandler(SiteID, WebPart, User, SSave, Sreadonly));
                }
                else
                {
                    if (Static.MultipleWFE)
                    {
                        mrus[hashstring].Refresh();
                    }
                }
                return mrus[hashstring];
            }
        }

        // The handlers are refreshed outside the lock: a refresh waits for a handler that is storing its list
        public static void RefreshAll()
        {
            List<KeyValuePair<string, SortHandler>> handlers;
            lock (createLock) { handlers = new List<KeyValuePair<string, SortHandler>>(mrus); }
            foreach (KeyValuePair<string, SortHandler> mruh in handlers)
            {
                mruh.Value.Refresh();
            }
        }

        public static void RefreshSiteWebPart(string SiteID, string WebPart)
        {            
            List<KeyValuePair<string, SortHandler>> handlers;
            lock (createLock) { handlers = new List<KeyValuePair<string, SortHandler>>(mrus); }
            foreach (KeyValuePair<string, SortHandler> mruh in handlers)
            {                
                if (mruh.Key.StartsWith(SiteID + WebPart))
                    mruh.Value.Refresh();
            }
        }

        private static string GetHashString(string SiteID, string WebPart, string User, int SSave, bool Sreadonly)
        {            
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
