// Stand-in for the licence server that LicenseClient posts to (outside code, not to be had here).
// It reads each request and always refuses: it never hands out a licence.
// Usage: LicenseServer.exe [prefix]   (default http://127.0.0.1:8095/)
using System;
using System.IO;
using System.Net;
using System.Text;

class LicenseServer
{
    static void Main(string[] args)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://127.0.0.1:8095/");
        listener.Start();
        Console.WriteLine("Licence server stand-in listening on " + string.Join(" ", listener.Prefixes));
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            string request = new StreamReader(context.Request.InputStream).ReadToEnd();
            Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + request);
            byte[] answer = Encoding.UTF8.GetBytes("{\"message\":\"refused\",\"objectstring\":null}");
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = answer.Length;
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }
    }
}
