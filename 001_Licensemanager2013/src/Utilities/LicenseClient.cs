/*
 * Sends a serialized MessageOutObject as a JSON POST to ServerAddress plus ServicePath and turns
 * the whole response body into a MessageInObject. Any network or parse failure is rethrown, and
 * Form1 shows its message in the status box.
 */
using System.Net;
using License_Manager;

class LicenseClient
{
    /// <summary>
    /// Read from the LicenseServer app setting, with a built-in address used when that setting is
    /// missing.
    /// </summary>
    public static string ServerAddress = System.Configuration.ConfigurationManager.AppSettings["LicenseServer"] ?? @"http://license-manager.example";

    public static string ServicePath = "/services/client/getkey";
    public static string PurchaseAddress = @"/client/license/";

    public static MessageInObject SendLicenseRequest(MessageOutObject m)
    {
        byte[] myobj = Serialization.GetBuffer(m);
        try
        {

            HttpWebRequest myRequest = (HttpWebRequest)WebRequest.Create(ServerAddress + ServicePath);
            myRequest.Method = "POST";
            myRequest.ContentType = "application/json";
            myRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1) Client/1.0";
            // Must equal the buffer length written to the request stream below.
            myRequest.ContentLength = myobj.Length;
            // Milliseconds, so 30000 is a 30-second limit.
            myRequest.Timeout = 30000;
            using (System.IO.Stream stream = myRequest.GetRequestStream())
                stream.Write(myobj, 0, myobj.Length);

            // Get response
            using (HttpWebResponse myResponse = (HttpWebResponse)myRequest.GetResponse())
            using (System.IO.Stream responseStream = myResponse.GetResponseStream())
            using (System.IO.StreamReader myreader = new System.IO.StreamReader(responseStream))
            {
                string myresponse = myreader.ReadToEnd();

                return Serialization.GetMessageInObject(myresponse);
            }
        }
        catch { throw; }
    }
}
