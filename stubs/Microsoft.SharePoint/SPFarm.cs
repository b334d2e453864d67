// Stand-in for SharePoint's farm (Microsoft.SharePoint.Administration.SPFarm and its servers).
// SharePoint is a host program and is not rebuilt: this keeps the farm in memory, loaded from the
// farm file named by the setting SharePointFarmFile (environment variable SHAREPOINT_FARM_FILE, else
// the appSettings key). With no farm file set, or none there, there is no farm: SPFarm.Local is null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    public enum SPServerRole { Invalid = 0, WebFrontEnd = 1, Application = 2, SingleServer = 3 }

    public class SPServer
    {
        public string Name { get; internal set; }
        public SPServerRole Role { get; internal set; }
    }

    public class SPServerCollection : List<SPServer> { }

    public enum SPUrlZone { Default = 0 }

    // A user of the farm file: login, password (HTTP Basic) and rights
    internal class SPFarmUser
    {
        public readonly string Login, Password;
        public readonly Microsoft.SharePoint.SPBasePermissions Rights;

        public SPFarmUser(XElement e)
        {
            Login = (string)e.Attribute("Login");
            Password = (string)e.Attribute("Password") ?? "";
            Rights = (Microsoft.SharePoint.SPBasePermissions)Enum.Parse(typeof(Microsoft.SharePoint.SPBasePermissions), (string)e.Attribute("Rights") ?? "0");
        }
    }

    public class SPWebService
    {
        internal SPWebService(SPFarm farm) { WebApplications = farm.WebApplicationsInternal; }
        public IEnumerable<SPWebApplication> WebApplications { get; private set; }
    }

    // The farm's content service: one, holding every web application
    public class SPWebServiceCollection : IEnumerable<SPWebService>
    {
        readonly SPWebService service;
        public SPWebServiceCollection(SPFarm farm) { service = new SPWebService(farm); }
        public IEnumerator<SPWebService> GetEnumerator() { yield return service; }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPWebApplication
    {
        internal readonly List<Microsoft.SharePoint.SiteData> SiteData = new List<Microsoft.SharePoint.SiteData>();

        internal SPWebApplication(XElement e)
        {
            Id = new Guid((string)e.Attribute("Id"));
            Url = (string)e.Attribute("Url");
            foreach (XElement p in e.Elements("Property"))
                Properties[(string)p.Attribute("Key")] = (string)p.Attribute("Value");
            foreach (XElement s in e.Elements("Site"))
                SiteData.Add(new Microsoft.SharePoint.SiteData(this, s));
        }

        public Guid Id { get; private set; }
        internal string Url { get; private set; }
        public Hashtable Properties { get; } = new Hashtable();
        public SPSiteCollection Sites { get { return new SPSiteCollection(this); } }
    }

    public class SPSiteCollection : IEnumerable<Microsoft.SharePoint.SPSite>
    {
        readonly SPWebApplication app;
        internal SPSiteCollection(SPWebApplication app) { this.app = app; }
        public IEnumerator<Microsoft.SharePoint.SPSite> GetEnumerator()
        {
            return app.SiteData.Select(d => new Microsoft.SharePoint.SPSite(d)).GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPFarm
    {
        static SPFarm loaded;

        public static string FarmFile
        {
            get { return Environment.GetEnvironmentVariable("SHAREPOINT_FARM_FILE") ?? ConfigurationManager.AppSettings["SharePointFarmFile"]; }
        }

        public static SPFarm Local
        {
            get
            {
                string file = FarmFile;
                if (String.IsNullOrEmpty(file) || !File.Exists(file)) return null;
                file = Path.GetFullPath(file);
                if (loaded == null || loaded.file != file) loaded = new SPFarm(file);
                return loaded;
            }
        }

        readonly string file;
        internal readonly XElement Root;

        SPFarm(string file)
        {
            this.file = file;
            Root = XElement.Load(file);
            Id = new Guid((string)Root.Attribute("Id"));
            foreach (XElement s in Root.Elements("Server"))
                Servers.Add(new SPServer { Name = (string)s.Attribute("Name"), Role = (SPServerRole)Enum.Parse(typeof(SPServerRole), (string)s.Attribute("Role")) });
            foreach (XElement p in Root.Elements("Property"))
                Properties[(string)p.Attribute("Key")] = (string)p.Attribute("Value");
            foreach (XElement u in Root.Elements("User"))
                Users[(string)u.Attribute("Login")] = new SPFarmUser(u);
            foreach (XElement a in Root.Elements("WebApplication"))
                WebApplicationsInternal.Add(new SPWebApplication(a));
        }

        internal readonly List<SPWebApplication> WebApplicationsInternal = new List<SPWebApplication>();
        internal readonly Dictionary<string, SPFarmUser> Users = new Dictionary<string, SPFarmUser>();

        public Guid Id { get; private set; }
        public SPServerCollection Servers { get; } = new SPServerCollection();
        public Hashtable Properties { get; } = new Hashtable();

        /// <summary>Writes the property bag back to the farm file.</summary>
        public void Update()
        {
            // Unlike SharePoint, which keeps the farm in its configuration database, this reloads
            // the farm file and replaces only its Property elements, so servers, users and web
            // applications are written back as they are on disk.
            XElement root = XElement.Load(file);
            root.Elements("Property").Remove();
            foreach (DictionaryEntry p in Properties)
                root.Add(new XElement("Property", new XAttribute("Key", p.Key), new XAttribute("Value", p.Value)));
            root.Save(file);
        }
    }
}
