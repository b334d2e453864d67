/*
 * Checks a license key under elevated SharePoint privileges and turns the validator's string
 * result into a boolean; LicenseObject is the plain shape of that result.
 */
using System.Web;
using System.Runtime.Serialization.Json;
using Microsoft.SharePoint;


namespace dalroTo
{
    public class Lic
    {
        public static bool LicValid(string key, string released)
        {
            var ret = false;

            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                var lo = LicenseHandler.ValidateLicense(key, released);
                // The check passes only when both the product name and the result match exactly;
                // any other combination leaves false.
                if ((lo.product == "jalnera Navigation") && (lo.result == "Valid"))
                {
                    ret = true;
                }
            });
            return ret;

        }

    }

    public class LicenseObject
    {
        public string key { set; get; }
        public string product { set; get; }
        public string productkey { set; get; }
        public string type { set; get; }
        public string environmentkey { set; get; }
        public string issued { set; get; }
        public string until { set; get; }
        public string expires { set; get; }
        public string result { set; get; }
    }
}
