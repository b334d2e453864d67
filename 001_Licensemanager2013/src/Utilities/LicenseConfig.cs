using System;
using System.Collections.Generic;
using System.Linq;
using License_Manager;
using Microsoft.SharePoint.Administration;

namespace veldeZa.Utilities
{
    public class ServerInfo
    {
        public string Name { get; set; }
        public string Role { get; set; }
    }

    // The local SharePoint farm: its servers, and the licences kept in its property bag under their product key
    public static class LicenseConfig
    {
        public static List<ServerInfo> Servers { get; private set; } = new List<ServerInfo>();
        public static bool Available { get; private set; }
        // A farm of its own servers, not a single-server installation
        public static bool IsEnterprise { get; private set; }
        // The environment key: the farm's id
        public static string KeyServer { get; private set; }

        public static void Init()
        {
            Available = false;
            Servers = new List<ServerInfo>();
            KeyServer = null;
            SPFarm farm = SPFarm.Local;
            if (farm == null) throw new InvalidOperationException("No SharePoint farm");
            foreach (SPServer s in farm.Servers) Servers.Add(new ServerInfo { Name = s.Name, Role = s.Role.ToString() });
            IsEnterprise = !farm.Servers.Any(s => s.Role == SPServerRole.SingleServer);
            KeyServer = farm.Id.ToString();
            Available = true;
        }

        public static void AddKey(string productkey, LicenseObject license)
        {
            SPFarm farm = SPFarm.Local;
            farm.Properties[productkey] = Serialization.GetString(license);
            farm.Update();
        }

        internal static void RemoveKey(string productkey)
        {
            SPFarm farm = SPFarm.Local;
            farm.Properties.Remove(productkey);
            farm.Update();
        }
    }
}
