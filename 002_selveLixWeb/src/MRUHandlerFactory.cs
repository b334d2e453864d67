/*
 * Hands out one shared MRUHandler per normalized key from a static dictionary, so callers whose
 * settings map to the same key share one handler. Every read and write of the dictionary happens
 * under createLock. GetMRUHandler creates a missing handler, or refreshes the cached one when
 * Static.MultipleWFE is set, before returning it. RefreshAll and RefreshSiteWebPart copy the
 * entries under the lock and refresh them after releasing it.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace dalroTo
{
    public class MRUHandlerFactory
    {
        static Dictionary<string, MRUHandler> mrus = new Dictionary<string, MRUHandler>();
        private static Object createLock = new Object();
        /// <summary>
        /// The result is typed Object, so callers must cast it to MRUHandler. Construction and the
        /// MultipleWFE refresh both run while the lock is held, so they block every other lookup.
        /// </summary>
        public static Object GetMRUHandler(string SiteID, string WebPart, string User, int SSave, bool Sreadonly) 
        {
            string key = GetHashString(SiteID, WebPart, User, SSave, Sreadonly);
            bool lockTaken = false;
            try
            {
                Monitor.Enter(createLock, ref lockTaken);
                    if (!mrus.ContainsKey(key))
                    {
                        mrus.Add(key, new MRUHandler(SiteID, WebPart, User, SSave, Sreadonly));
                    }
                    else
                    {
                        if (Static.MultipleWFE)
                            mrus[key].Refresh();
                    }
                    return mrus[key];
            }finally
            {
                if (lockTaken)
                    Monitor.Exit(createLock);
            }
        }
        // The handlers are refreshed outside the lock: a refresh waits for a handler that is storing its list
        public static void RefreshAll()
        {
           List<KeyValuePair<string, MRUHandler>> handlers;
           lock (createLock) { handlers = new List<KeyValuePair<string, MRUHandler>>(mrus); }
           foreach (KeyValuePair<string, MRUHandler> mrupair in handlers)
            {
                mrupair.Value.Refresh();
            }
        }
        public static void RefreshSiteWebPart(string SiteID, string WebPart)
        {
            List<KeyValuePair<string, MRUHandler>> handlers;
            lock (createLock) { handlers = new List<KeyValuePair<string, MRUHandler>>(mrus); }
            foreach (KeyValuePair<string, MRUHandler> mrupair in handlers)
            {
                // Matches the raw arguments as a key prefix, without the substitutions that
                // GetHashString makes.
                if (mrupair.Key.StartsWith(SiteID + WebPart))
                    mrupair.Value.Refresh();
            }
        }
        /// <summary>
        /// Example: SSave 3 with user "bob" and read-only false gives SiteID + "AllWebParts" +
        /// "AllUsers" + "False". SSave 0 keeps all three values, and SSave 4 gives SiteID + "NONE"
        /// + "NONE" + the flag.
        /// </summary>
        private static string GetHashString(string SiteID, string WebPart, string User, int SSave, bool Sreadonly)
        {
            if (!string.IsNullOrEmpty(Static.GlobalMRUSiteID))
                SiteID = Static.GlobalMRUSiteID;

            if (SSave == 2 || SSave == 3)
                WebPart = "AllWebParts";
            if (SSave == 4)
                WebPart = "NONE";

            if (SSave == 1 || SSave == 3)
                User = "AllUsers";

            if (SSave == 4)
                User = "NONE";
            return SiteID + WebPart + User + Sreadonly.ToString();
        }
    }
}
