using System;
using System.IO;
using System.Security.Principal;
using System.Web;
using Microsoft.SharePoint;

namespace Web.Tests
{
    // The web part's code on the SharePoint stand-in, loaded from TestFarm.xml, in a request of a user
    public abstract class WebTestBase
    {
        public const string SiteId = "11111111-0000-0000-0000-000000000001";
        public const string GlobalFilterSiteId = "11111111-0000-0000-0000-000000000002";

        protected WebTestBase()
        {
            // Set before the first request so anything reading the farm file finds it, resolved
            // from the base directory rather than the working directory.
            Environment.SetEnvironmentVariable("SHAREPOINT_FARM_FILE", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestFarm.xml"));
            Request("http://127.0.0.1:8080/default.aspx", "admin");
        }

        protected static void Request(string url, string user)
        {
            // Uri.Query keeps its leading '?', which HttpRequest's query string must not have.
            HttpContext.Current = new HttpContext(new HttpRequest("", url, new Uri(url).Query.TrimStart('?')), new HttpResponse(new StringWriter()))
            {
                // A null user becomes an empty name, with no roles.
                User = new GenericPrincipal(new GenericIdentity(user ?? ""), new string[0])
            };
        }

        // Outside a web host the serializers' configuration can't be read with a request set
        protected static void OutsideRequest(Action action)
        {
            HttpContext request = HttpContext.Current;
            HttpContext.Current = null;
            // Restored in finally, so a throwing action still leaves later code its request.
            try { action(); }
            finally { HttpContext.Current = request; }
        }

        protected static string NewWebPart() { return "g_" + Guid.NewGuid().ToString("N"); }

        // The hidden list item of a web part, changed as another party would
        protected static void ChangeStoredItem(string list, string webpart, string field, string value, string site = SiteId)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                SPWeb web = new SPSite(new Guid(site)).RootWeb;
                foreach (SPListItem item in web.Lists[list].Items)
                    if ((string)item["WebPart"] == webpart)
                    {
                        item[field] = value;
                        // SystemUpdate saves without changing the item's modified time or editor.
                        item.SystemUpdate();
                    }
            });
        }
    }
}
