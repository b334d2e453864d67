/*
 * Gives a product's licence state from the local farm's property bag. No farm, or no string under
 * the key, yields a made-up Evaluation licence. Otherwise the stored JSON becomes a LicenseObject
 * whose result comes from its key and its yyyy-MM-dd dates.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using Microsoft.SharePoint.Administration;

namespace dalroTo
{
    // Reads the licence that the License Manager stores in the farm's property bag under its product key
    class LicenseHandler
    {
        public static LicenseObject ValidateLicense(string key, string released)
        {
            SPFarm farm = SPFarm.Local;
            string stored = farm == null ? null : farm.Properties[key] as string;
            if (String.IsNullOrEmpty(stored))
                return new LicenseObject { productkey = key, result = "Evaluation" };

            LicenseObject license;
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(stored)))
                license = (LicenseObject)new DataContractJsonSerializer(typeof(LicenseObject)).ReadObject(ms);

            // The first failing check decides, so an until date one day before released gives Not
            // valid for this version even when expires lies ahead; a licence expiring today is
            // still Valid, as the test is strictly less.
            if (license.productkey != key) license.result = "Invalid";
            else if (Date(license.until) < Date(released)) license.result = "Not valid for this version";
            else if (Date(license.expires) < DateTime.Today) license.result = "Expired";
            else license.result = "Valid";
            return license;
        }

        static DateTime Date(string value)
        {
            return DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }
}
