// Stand-in for SharePoint's utilities (Microsoft.SharePoint.Utilities) that the web part calls.
using System.Web;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPHttpUtility
    {
        public static string EcmaScriptStringLiteralEncode(string value)
        {
            return HttpUtility.JavaScriptStringEncode(value);
        }
    }

    public static class SPUtility
    {
        // The url in the web application's default zone: here every web application has that zone only
        public static string MapWebURLToVirtualServerURL(SPWeb web, string url)
        {
            return url;
        }
    }
}
