/*
 * Reads the licences kept as JSON in the farm's property bag into a list sorted by product, and
 * wraps each one in a ProductEntry whose read-only properties show its fields in a License and a
 * Dates group. The constructor fills both lists at once. RemoveLicenseObject changes the farm but
 * not these cached lists, so UpdateLicenseObjects must run again after a removal, and until then
 * indexes still count in the old list.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using License_Manager;
using Microsoft.SharePoint.Administration;

namespace veldeZa.Utilities
{
    // A stored licence as the property grid shows it
    public class ProductEntry
    {
        readonly LicenseObject license;
        public ProductEntry(LicenseObject license) { this.license = license; }

        [Category("License")] public string Product { get { return license.product; } }
        [Category("License")] public string ProductKey { get { return license.productkey; } }
        [Category("License")] public string Key { get { return license.key; } }
        [Category("License")] public string Type { get { return license.type; } }
        [Category("License")] public string EnvironmentKey { get { return license.environmentkey; } }
        [Category("Dates")] public string Issued { get { return license.issued; } }
        [Category("Dates")] public string Until { get { return license.until; } }
        [Category("Dates")] public string Expires { get { return license.expires; } }
    }

    // The licences stored in the farm's property bag, each under its product key
    public class LicenseList
    {
        List<LicenseObject> licenses;
        List<ProductEntry> entries;

        public LicenseList() { UpdateLicenseObjects(); }

        public List<LicenseObject> GetLicenseObjects() { return licenses; }

        public List<ProductEntry> GetProductEntries() { return entries; }

        public void UpdateLicenseObjects()
        {
            licenses = new List<LicenseObject>();
            foreach (DictionaryEntry p in SPFarm.Local.Properties)
            {
                LicenseObject license;
                // A property value that is not a string becomes an empty string. That fails to
                // parse like any other non-licence property, and the entry is skipped.
                try { license = Serialization.GetLicenseObject(p.Value as string ?? ""); }
                catch { continue; } // not a licence
                // A licence is kept only when it is stored under its own product key, so a copy
                // saved under another key is not listed.
                if (license.productkey != (string)p.Key) continue;
                licenses.Add(license);
            }
            // Sorting by product fixes the order that both GetProductEntries and the index passed
            // to RemoveLicenseObject refer to.
            licenses.Sort((a, b) => string.Compare(a.product, b.product));
            entries = licenses.ConvertAll(l => new ProductEntry(l));
        }

        public void RemoveLicenseObject(int index)
        {
            // The index counts in the sorted list of the last update.
            LicenseConfig.RemoveKey(licenses[index].productkey);
        }
    }
}
