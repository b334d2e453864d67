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
    // The example host (example/run.sh): the product laid out as SharePoint deploys it, on http://127.0.0.1:8480/
    public class ExampleHost : IDisposable
    {
        public const string Url = "http://127.0.0.1:8480";
        static readonly string top = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
        readonly string site = Path.Combine(top, "example", "site");

        public ExampleHost()
        {
            Process.Start(new ProcessStartInfo("bash", "example/run.sh") { WorkingDirectory = top, UseShellExecute = false }).WaitForExit();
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
                return client.UploadString(Url + "/_vti_bin/jalneraNav/TreeViewService.svc/" + call, json);
            }
        }

        public static List<Jnode> Nodes(string user, string web, string call)
        {
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(Get(user, web, call))))
                return (List<Jnode>)new DataContractJsonSerializer(typeof(List<Jnode>)).ReadObject(ms);
        }
    }
}
