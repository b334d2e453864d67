/*
 * Starts the example host once for every test class in the "Example host" collection, and kills
 * its processes when the collection is done. The constructor runs example/run.sh and then polls
 * the tree service until it answers. Dispose kills the process ids that the run left in the site
 * folder's pids file. Static helpers make HTTP calls as a user with Basic authentication, where
 * each user's password is the user name. Get and Post call the tree service, Page fetches a page,
 * PostBack replays a page's form, and Nodes parses a tree-service answer into Jnode objects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using selveLix;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]


namespace Web.Tests
{
    /// <summary>
    /// Test classes join this shared host by giving the same name in their Collection attribute.
    /// </summary>
    [CollectionDefinition("Example host")]
    public class ExampleHostCollection : ICollectionFixture<ExampleHost> { }

    // The example host (example/run.sh): the product laid out as SharePoint deploys it, on http://127.0.0.1:8480/
    public class ExampleHost : IDisposable
    {
        public const string Url = "http://127.0.0.1:8480";
        /// <summary>
        /// The repository top, four folders above the test binaries.
        /// </summary>
        static readonly string top = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
        readonly string site = Path.Combine(top, "example", "site");

        public ExampleHost()
        {
            // This waits only for run.sh; the servers it starts keep running, so readiness is
            // checked below.
            Process.Start(new ProcessStartInfo("bash", "example/run.sh") { WorkingDirectory = top, UseShellExecute = false }).WaitForExit();
            // Up to 60 tries, 500 ms apart, about 30 seconds. It returns on the first answer, and
            // after the last failure it returns anyway.
            for (int i = 0; i < 60; i++)
            {
                try { Get("admin", "/", "GetConfig?id=ready"); return; }
                catch (WebException) { Thread.Sleep(500); }
            }
        }

        public void Dispose()
        {
            Process.Start(new ProcessStartInfo("bash", "-c \"kill $(cat pids)\"") { WorkingDirectory = site, UseShellExecute = false }).WaitForExit();
        }

        static WebClient Client(string user)
        {
            WebClient client = new WebClient { Encoding = Encoding.UTF8 };
            // The credentials are base64 of "user:user"; a null user sends no header and is
            // treated as anonymous.
            if (user != null) client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + user));
            return client;
        }

        // A call of the tree service below a web, as a user of the example farm (null: anonymous)
        public static string Get(string user, string web, string call)
        {
            using (WebClient client = Client(user))
                return client.DownloadString(Url + web.TrimEnd('/') + "/_vti_bin/jalneraNav/TreeViewService.svc/" + call);
        }

        public static string Post(string user, string call, string json)
        {
            using (WebClient client = Client(user))
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                // Posts always go to the service on the root web.
                return client.UploadString(Url + "/_vti_bin/jalneraNav/TreeViewService.svc/" + call, json);
            }
        }

        // A page of the example, as a user
        public static string Page(string user, string path)
        {
            using (WebClient client = Client(user))
                return client.DownloadString(Url + path);
        }

        // A postback of a page's form with its fields as the page gave them, some changed; async for an update panel
        public static string PostBack(string user, string path, string target, string argument, params string[] changes)
        {
            var fields = new System.Collections.Specialized.NameValueCollection();
            string html = Page(user, path);
            // Text and hidden inputs are read only when type comes before name and name before
            // value. Values are HTML-decoded back to what a browser would send.
            foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(html, "<input[^>]*type=\"(hidden|text)\"[^>]*name=\"([^\"]*)\"[^>]*value=\"([^\"]*)\""))
                fields[m.Groups[2].Value] = WebUtility.HtmlDecode(m.Groups[3].Value);
            foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(html, "<select name=\"([^\"]*)\"[^>]*>(.*?)</select>", System.Text.RegularExpressions.RegexOptions.Singleline))
            {
                var selected = System.Text.RegularExpressions.Regex.Match(m.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
                var first = System.Text.RegularExpressions.Regex.Match(m.Groups[2].Value, "<option[^>]* value=\"([^\"]*)\"");
                // Like a browser, a select sends its selected option, or its first option when
                // none is marked.
                fields[m.Groups[1].Value] = WebUtility.HtmlDecode(selected.Success ? selected.Groups[1].Value : first.Groups[1].Value);
            }
            // Only checked checkboxes are sent, with the browser's default value "on".
            foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(html, "<input[^>]*type=\"checkbox\"[^>]*name=\"([^\"]*)\"[^>]*checked=\"checked\""))
                fields[m.Groups[1].Value] = "on";
            foreach (string change in changes)
            {
                // Each change is "name=value", split at the first '=' so values may contain '='.
                // An empty value removes the field; for example, "cb=" unchecks a checkbox.
                string[] pair = change.Split(new[] { '=' }, 2);
                if (pair[1] == "") fields.Remove(pair[0]); else fields[pair[0]] = pair[1];
            }
            fields["__EVENTTARGET"] = target;
            fields["__EVENTARGUMENT"] = argument;
            using (WebClient client = Client(user))
            {
                // For an update panel, the ScriptManager field "target|target", __ASYNCPOST and
                // the X-MicrosoftAjax header make ASP.NET AJAX answer with a partial delta instead
                // of a full page.
                if (target.EndsWith("UpdatePanel1"))
                {
                    fields["ScriptManager1"] = target + "|" + target;
                    fields["__ASYNCPOST"] = "true";
                    client.Headers["X-MicrosoftAjax"] = "Delta=true";
                }
                return Encoding.UTF8.GetString(client.UploadValues(Url + path, fields));
            }
        }

        public static List<Jnode> Nodes(string user, string web, string call)
        {
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(Get(user, web, call))))
                return (List<Jnode>)new DataContractJsonSerializer(typeof(List<Jnode>)).ReadObject(ms);
        }
    }
}
