// Stand-in for SharePoint's site collections and webs (Microsoft.SharePoint.SPSite, SPWeb).
// The webs, lists and navigation are built once from the farm file and kept in memory;
// every SPSite opened on the same site collection shares them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;

namespace Microsoft.SharePoint
{
    internal class SiteData
    {
        public Guid Id;
        public string ServerRelativeUrl;
        public SPWebApplication WebApplication;
        public SPWeb RootWeb;
        public readonly List<SPWeb> AllWebs = new List<SPWeb>();

        public SiteData(SPWebApplication app, XElement e)
        {
            WebApplication = app;
            Id = new Guid((string)e.Attribute("Id"));
            ServerRelativeUrl = (string)e.Attribute("Url") ?? "/";
            RootWeb = new SPWeb(this, null, e.Element("Web"));
        }

        public string FullUrl(string serverRelativeUrl)
        {
            return WebApplication.Url.TrimEnd('/') + serverRelativeUrl.TrimEnd('/');
        }
    }

    public class SPSite : IDisposable
    {
        internal readonly SiteData data;

        internal SPSite(SiteData data) { this.data = data; }

        public SPSite(Guid id) : this(Find(s => s.Id == id) ?? throw new System.IO.FileNotFoundException("No site collection " + id)) { }

        /// <summary>
        /// The zone argument is ignored here and the site opens as if in the default zone, unlike
        /// SharePoint, which opens the site collection in the zone given.
        /// </summary>
        public SPSite(Guid id, SPUrlZone zone) : this(id) { }

        public SPSite(string url) : this(FindByUrl(url) ?? throw new System.IO.FileNotFoundException("No site collection at " + url)) { }

        static IEnumerable<SiteData> AllSites()
        {
            SPFarm farm = SPFarm.Local;
            if (farm == null) return Enumerable.Empty<SiteData>();
            return farm.WebApplicationsInternal.SelectMany(a => a.SiteData);
        }

        static SiteData Find(Func<SiteData, bool> match) { return AllSites().FirstOrDefault(match); }

        internal static SiteData FindByUrl(string url)
        {
            Uri uri = new Uri(url);
            string path = Uri.UnescapeDataString(uri.AbsolutePath);
            return AllSites()
                .Where(s => new Uri(s.WebApplication.Url).Authority == uri.Authority && IsUnder(path, s.ServerRelativeUrl))
                .OrderByDescending(s => s.ServerRelativeUrl.Length).FirstOrDefault();
        }

        internal static bool IsUnder(string path, string serverRelativeUrl)
        {
            string root = serverRelativeUrl.TrimEnd('/');
            return path.Equals(root, StringComparison.OrdinalIgnoreCase) || path.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase) || root == "";
        }

        public Guid ID { get { return data.Id; } }
        public string Url { get { return data.FullUrl(data.ServerRelativeUrl); } }
        public string ServerRelativeUrl { get { return data.ServerRelativeUrl; } }
        public SPWeb RootWeb { get { return data.RootWeb; } }
        public SPWebApplication WebApplication { get { return data.WebApplication; } }
        /// <summary>
        /// Always the default zone in this stub, unlike SharePoint, which gives the zone the site
        /// was opened in.
        /// </summary>
        public SPUrlZone Zone { get { return SPUrlZone.Default; } }

        public string MakeFullUrl(string serverRelativeUrl) { return data.FullUrl(serverRelativeUrl); }

        public SPWeb OpenWeb(Guid id)
        {
            return data.AllWebs.FirstOrDefault(w => w.ID == id) ?? throw new System.IO.FileNotFoundException("No web " + id);
        }

        // A server-relative or site-relative url: the web at exactly that place
        public SPWeb OpenWeb(string url)
        {
            string path = url.StartsWith("/") ? url : data.ServerRelativeUrl.TrimEnd('/') + "/" + url;
            path = path.TrimEnd('/');
            return data.AllWebs.FirstOrDefault(w => w.ServerRelativeUrl.TrimEnd('/').Equals(path, StringComparison.OrdinalIgnoreCase))
                ?? throw new System.IO.FileNotFoundException("No web at " + url);
        }

        // The deepest web that contains the server-relative path
        internal SPWeb WebAt(string path)
        {
            return data.AllWebs.Where(w => IsUnder(path, w.ServerRelativeUrl)).OrderByDescending(w => w.ServerRelativeUrl.Length).First();
        }

        /// <summary>
        /// Does nothing in this stub, unlike SharePoint, which releases the site's resources; here
        /// every SPSite shares one SiteData, so there is nothing to release.
        /// </summary>
        public void Dispose() { }
    }

    public class SPWeb : IDisposable
    {
        readonly SiteData site;

        internal SPWeb(SiteData site, SPWeb parent, XElement e)
        {
            this.site = site;
            ParentWeb = parent;
            site.AllWebs.Add(this);
            ID = new Guid((string)e.Attribute("Id"));
            Title = (string)e.Attribute("Title") ?? "";
            Description = (string)e.Attribute("Description") ?? "";
            string url = (string)e.Attribute("Url") ?? "";
            ServerRelativeUrl = parent == null ? site.ServerRelativeUrl : parent.ServerRelativeUrl.TrimEnd('/') + "/" + url;
            Lists = new SPListCollection(this);
            foreach (XElement l in e.Elements("List")) Lists.Add(new SPList(this, l));
            Navigation = new SPNavigation(this, e);
            Webs = new SPWebCollection();
            foreach (XElement w in e.Elements("Web")) Webs.Add(new SPWeb(site, this, w));
        }

        public Guid ID { get; private set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ServerRelativeUrl { get; private set; }
        public string Url { get { return site.FullUrl(ServerRelativeUrl); } }
        public SPSite Site { get { return new SPSite(site); } }
        public SPWeb ParentWeb { get; private set; }
        public SPWebCollection Webs { get; private set; }
        public SPListCollection Lists { get; private set; }
        public SPNavigation Navigation { get; private set; }
        /// <summary>
        /// Fixed to en-US in this stub, unlike SharePoint, which gives the web's own regional
        /// setting.
        /// </summary>
        public CultureInfo Locale { get { return CultureInfo.GetCultureInfo("en-US"); } }
        public bool AllowUnsafeUpdates { get; set; }

        public bool DoesUserHavePermissions(SPBasePermissions permissions)
        {
            return (SPUserRights.Current & permissions) == permissions;
        }

        public bool DoesUserHavePermissions(string login, SPBasePermissions permissions)
        {
            return (SPUserRights.Of(login) & permissions) == permissions;
        }

        // The request's user: the webs here are shared, not opened for a user
        public SPUser CurrentUser { get { return new SPUser { LoginName = SPUserRights.CurrentLogin }; } }

        // The list that holds the url: its root folder, a folder or a form of it
        public SPList GetList(string url)
        {
            string path = url.Contains("://") ? Uri.UnescapeDataString(new Uri(url).AbsolutePath) : url;
            foreach (SPWeb web in site.AllWebs)
                foreach (SPList list in web.Lists)
                    if (SPSite.IsUnder(path, list.RootFolder.ServerRelativeUrl)) return list;
            throw new System.IO.FileNotFoundException("No list at " + url);
        }

        public SPFolder GetFolder(string url)
        {
            string path = url.StartsWith("/") ? url : ServerRelativeUrl.TrimEnd('/') + "/" + url;
            return AllFolders().FirstOrDefault(f => f.ServerRelativeUrl.Equals(path.TrimEnd('/'), StringComparison.OrdinalIgnoreCase)) ?? new SPFolder(null, null, path);
        }

        public SPFolder GetFolder(Guid uniqueId)
        {
            return AllFolders().FirstOrDefault(f => f.UniqueId == uniqueId) ?? throw new System.IO.FileNotFoundException("No folder " + uniqueId);
        }

        IEnumerable<SPFolder> AllFolders()
        {
            return Lists.Cast<SPList>().SelectMany(l => l.RootFolder.SelfAndBelow());
        }

        /// <summary>
        /// Does nothing in this stub, unlike SharePoint, which releases the web's resources.
        /// </summary>
        public void Dispose() { }
    }

    public class SPWebCollection : IEnumerable
    {
        readonly List<SPWeb> webs = new List<SPWeb>();
        internal void Add(SPWeb web) { webs.Add(web); }
        public IEnumerator GetEnumerator() { return webs.GetEnumerator(); }
    }

    // Stable ids for the parts of the farm file that name none
    internal static class StableId
    {
        public static Guid Of(XElement e, string path)
        {
            string id = (string)e.Attribute("Id");
            return id != null ? new Guid(id) : Of(path);
        }

        public static Guid Of(string path)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return new Guid(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(path)));
        }
    }
}
