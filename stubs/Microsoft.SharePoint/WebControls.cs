// Stand-in for SharePoint's web controls (Microsoft.SharePoint.WebControls) that the web part uses:
// the request's context, the hierarchy data source and tree view, and the page base of _layouts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint
{
    // The site and web of the current request, found from its url
    public class SPContext
    {
        public static SPContext Current
        {
            get
            {
                HttpContext http = HttpContext.Current;
                if (http == null) return null;
                SPContext context = http.Items["SPContext"] as SPContext;
                if (context == null)
                {
                    Uri url = http.Request.Url;
                    string path = Uri.UnescapeDataString(url.AbsolutePath);
                    int system = path.IndexOf("/_", StringComparison.Ordinal);
                    if (system > -1) path = path.Substring(0, system);
                    SiteData site = SPSite.FindByUrl(url.GetLeftPart(UriPartial.Authority) + path);
                    if (site == null) return null;
                    SPSite spsite = new SPSite(site);
                    http.Items["SPContext"] = context = new SPContext { Site = spsite, Web = spsite.WebAt(path) };
                }
                return context;
            }
        }

        public SPSite Site { get; private set; }
        public SPWeb Web { get; private set; }
        public SPFormContext FormContext { get; } = new SPFormContext();
    }

    public class SPFormContext
    {
        /// <summary>
        /// Always Display in this stub; SharePoint gives the mode of the current form, such as Edit
        /// or New.
        /// </summary>
        public SPControlMode FormMode { get { return SPControlMode.Display; } }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    public enum SPControlMode { Display = 1 }

    public class SPControl
    {
        /// <summary>
        /// The context argument is ignored in this stub, which uses the current request's context
        /// instead; SharePoint reads the context passed in.
        /// </summary>
        public static SPWeb GetContextWeb(HttpContext context) { return SPContext.Current.Web; }
        public static SPSite GetContextSite(HttpContext context) { return SPContext.Current.Site; }
    }

    // The data a SPHierarchyDataSourceControl hands out for a web, list or folder
    public interface ISPHierarchyData
    {
        string EncodedName { get; }
        string ServerRelativeUrl { get; }
        string ImageUrl { get; }
    }

    // A web's sub-webs and lists, and a list's or folder's sub-folders, one level at a time.
    // Paths: "sp:WebNode:<web id>" and "sp:FolderNode:W<web id>:<folder id>".
    public class SPHierarchyDataSourceControl : HierarchicalDataSourceControl
    {
        public SPHierarchyDataSourceControl() { }
        public SPHierarchyDataSourceControl(SPWeb web) { Web = web; }

        public SPWeb Web { get; set; }
        public string RootWebId { get; set; }
        public string RootListId { get; set; }
        /// <summary>
        /// RootWebId, RootContextObject and IncludeDiscussionFolders are stored, but nothing in
        /// this stub reads them; SharePoint's control uses them to choose the root and the folders
        /// shown.
        /// </summary>
        public object RootContextObject { get; set; }
        public bool IncludeDiscussionFolders { get; set; }
        public bool ShowDocLibChildren { get; set; }
        public bool ShowFolderChildren { get; set; }
        public bool ShowListChildren { get; set; }
        public bool ShowWebChildren { get; set; }

        protected override HierarchicalDataSourceView GetHierarchicalView(string viewPath)
        {
            // The view path is ignored in this stub, so every view starts again at the root;
            // SharePoint's control returns the children of the node at that path.
            return new View(this);
        }

        class View : HierarchicalDataSourceView
        {
            readonly SPHierarchyDataSourceControl ds;
            public View(SPHierarchyDataSourceControl ds) { this.ds = ds; }

            public override IHierarchicalEnumerable Select()
            {
                if (!String.IsNullOrEmpty(ds.RootListId) && new Guid(ds.RootListId) != Guid.Empty)
                    return new Node(ds, ds.Web, ds.Web.Lists[new Guid(ds.RootListId)].RootFolder).GetChildren();
                return new Node(ds, ds.Web, null).GetChildren();
            }
        }

        internal bool Shows(SPList list)
        {
            return list.BaseTemplate == SPListTemplateType.DocumentLibrary ? ShowDocLibChildren : ShowListChildren;
        }

        internal class Node : IHierarchyData, ISPHierarchyData
        {
            readonly SPHierarchyDataSourceControl ds;
            readonly SPWeb web;
            readonly SPFolder folder;

            public Node(SPHierarchyDataSourceControl ds, SPWeb web, SPFolder folder)
            {
                this.ds = ds;
                this.web = web;
                this.folder = folder;
            }

            IEnumerable<Node> Children()
            {
                if (folder == null)
                {
                    if (ds.ShowWebChildren)
                        foreach (SPWeb w in web.Webs) yield return new Node(ds, w, null);
                    foreach (SPList l in web.Lists)
                        if (!l.Hidden && ds.Shows(l)) yield return new Node(ds, web, l.RootFolder);
                }
                else if (ds.ShowFolderChildren)
                    foreach (SPFolder f in folder.SubFolders)
                        yield return new Node(ds, web, f);
            }

            public IHierarchicalEnumerable GetChildren() { return new Enumerable(Children().ToList()); }
            public IHierarchyData GetParent() { return null; }
            // A list's or folder's count of its contents: sub-folders, files and items
            public bool HasChildren { get { return folder == null ? Children().Any() : ds.ShowFolderChildren && folder.ItemCount > 0; } }
            public object Item { get { return this; } }
            public string Path { get { return folder == null ? "sp:WebNode:" + web.ID : "sp:FolderNode:W" + web.ID + ":" + folder.UniqueId; } }
            public string Type { get { return folder == null ? "SPWeb" : "SPFolder"; } }

            public string Name { get { return folder == null ? web.Title : folder.Item == null ? web.Lists[folder.ParentListId].Title : folder.Name; } }
            public string EncodedName { get { return HttpUtility.HtmlEncode(Name); } }
            public string ServerRelativeUrl { get { return folder == null ? web.ServerRelativeUrl : folder.ServerRelativeUrl; } }
            public string NavigateUrl { get { return ServerRelativeUrl; } }

            public string ImageUrl
            {
                get
                {
                    if (folder == null) return "/_layouts/15/images/SharePointFoundation16.png";
                    return folder.Item == null ? web.Lists[folder.ParentListId].ImageUrl : "/_layouts/15/images/folder.gif";
                }
            }

            public override string ToString() { return Name; }
        }

        class Enumerable : List<Node>, IHierarchicalEnumerable
        {
            public Enumerable(List<Node> nodes) : base(nodes) { }
            public IHierarchyData GetHierarchyData(object enumeratedItem) { return (IHierarchyData)enumeratedItem; }
        }
    }

    // A tree view that binds one level of its hierarchical data source
    public class SPTreeView : TreeView
    {
        public SPTreeView() { MaxDataBindDepth = 0; }
        public bool UseInternalDataBindings { get; set; }
    }

    public class SPLinkButton : HyperLink { }

    public class InputFormTextBox : TextBox { }

    // Style sheets of _layouts that a control asks for; CssLink writes their links
    public static class CssRegistration
    {
        public static void Register(string name) { Registered.Add(name); }

        internal static List<string> Registered
        {
            get
            {
                List<string> names = HttpContext.Current.Items["CssRegistration"] as List<string>;
                if (names == null) HttpContext.Current.Items["CssRegistration"] = names = new List<string> { "corev15.css" };
                return names;
            }
        }
    }

    public class CssLink : Control
    {
        protected override void Render(HtmlTextWriter writer)
        {
            foreach (string name in CssRegistration.Registered.Distinct())
                writer.Write("<link rel=\"stylesheet\" type=\"text/css\" href=\"/_layouts/15/1033/styles/" + name + "\"/>");
        }
    }

    // The server ribbon of a page; a plain page has none
    public class SPRibbon : WebControl
    {
        public static SPRibbon GetCurrent(Page page) { return page.Items["SPRibbon"] as SPRibbon; }

        public bool CommandUIVisible { get; set; }
        public bool Minimized { get; set; }
        public string InitialTabId { get; set; }
        /// <summary>
        /// Does nothing in this stub; SharePoint makes the tab with that id available on the
        /// ribbon.
        /// </summary>
        public void MakeTabAvailable(string tabId) { }
    }

    // The base of _layouts pages that need no rights of their own (the request module admits no anonymous user)
    public class UnsecuredLayoutsPageBase : Page
    {
        protected virtual bool AllowAnonymousAccess { get { return false; } }
    }
}
