/*
 * Keeps one ConfigHandler per site key and web part or shared context in a process-wide dictionary
 * guarded by a single lock. A lookup returns either the web part's own handler or, when that
 * handler names a context other than "0", the shared handler stored under "Global" plus that
 * context. When Static.MultipleWFE is set, cached handlers reread their configuration on every
 * lookup.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;

namespace dalroTo
{
    public class ConfigHandlerFactory
    {
        private static Dictionary<string, ConfigHandler> configs = new Dictionary<string, ConfigHandler>();
        private static object createLock = new object();

        public static object GetConfigHandler(string SiteID, string WebPartID)
        {
            return GetConfigHandler(SiteID, WebPartID, "");
        }

        /// <summary>
        /// forcereadcontext empty uses WebPartID and then follows the handler's Context; "0" uses
        /// WebPartID without following it; any other value goes straight to "Global" plus that
        /// value. For example, WebPartID 'abc' whose Context is '3' returns the handler for
        /// 'Global3'.
        /// </summary>
        public static object GetConfigHandler(string SiteID, string WebPartID, string forcereadcontext)
        {
            lock (createLock)                          // Only one thread in here at a time
            {
                string id = WebPartID;
                if (!String.IsNullOrEmpty(forcereadcontext))
                {
                    if (forcereadcontext != "0")
                    {
                        id = "Global" + forcereadcontext;
                    }
                }

                var index = GetHashString(SiteID, id);

                if (!configs.ContainsKey(index))
                    configs.Add(index, new ConfigHandler(SiteID, id));
                else if (Static.MultipleWFE)
                {
                    configs[index].ReadConfig();
                }

                var ch = configs[index];

                if (String.IsNullOrEmpty(forcereadcontext) && ch.Context != "0")
                {
                    id = "Global" + ch.Context;
                    index = GetHashString(SiteID, id);

                    if (!configs.ContainsKey(index))
                        configs.Add(index, new ConfigHandler(SiteID, id));
                    else if (Static.MultipleWFE)
                    {
                        configs[index].ReadConfig();
                    }

                    ch = configs[index];
                }

                return ch;
            }
        }

        public static void WriteConfig(string SiteID, string WebPartID, Object configobj, bool elevated)
        {
            var ch = (ConfigHandler)configobj;

            ch.WriteConfig(elevated);

            // The web part's own handler is fetched with "0" so the redirect is not followed; it
            // is then given the context and saved, which keeps the web part pointing at the shared
            // configuration.
            if (ch.Context != "0")
            {
                var gch = (ConfigHandler)ConfigHandlerFactory.GetConfigHandler(SiteID, WebPartID, "0");
                gch.Context = ch.Context;
                gch.WriteConfig(elevated);
            }

        }

        public static void ReloadConfig(string SiteID, string WebPartID)
        {
            // Uses WebPartID unchanged, so only an entry cached under that exact id is reread;
            // nothing new is created.
            var index = GetHashString(SiteID, WebPartID);

            lock (createLock)                          // Only one thread in here at a time
            {
                if (configs.ContainsKey(index))
                    configs[index].ReadConfig();
            }
        }

        /// <summary>
        /// The key is the site ID, or the global site ID when set, joined to the id with no
        /// separator: 'S1' and 'abc' give 'S1abc'.
        /// </summary>
        private static string GetHashString(string SiteID, string WebPart)
        {
            var hashstring = SiteID;

            if (!String.IsNullOrEmpty(Static.GlobalConfigSiteID))
            {
                hashstring = Static.GlobalConfigSiteID;
            }


            return hashstring + WebPart;
        }

    }
}
