/*
 * Checks that Static.ValidLicense is false when the farm property under Key is missing or holds a
 * licence that must not count. License builds the JSON kept in that property and varies only the
 * product name and the two end dates.
 */
using dalroTo;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Web.Tests
{
    public class LicenseTests : WebTestBase
    {
        const string Key = "SHAREPOINTNAVTOOLS";

        static string License(string product, string until, string expires)
        {
            return "{\"key\":\"12345678-ABCD-4EF0-9123-456789ABCDEF\",\"product\":\"" + product + "\",\"productkey\":\"" + Key + "\",\"type\":\"Farm\",\"environmentkey\":\"\",\"issued\":\"2014-01-01\",\"until\":\"" + until + "\",\"expires\":\"" + expires + "\"}";
        }

        // No licence, an expired one, one for an older release, one of another product
        [Theory]
        [InlineData(null)]
        [InlineData("jalnera Navigation|2016-12-31|2017-01-31")]
        [InlineData("jalnera Navigation|2015-01-01|2099-12-31")]
        [InlineData("Other Product|2016-12-31|2099-12-31")]
        public void TheWebPartRunsAsEvaluationWithoutAValidLicense(string stored)
        {
            SPFarm farm = SPFarm.Local;
            if (stored == null) farm.Properties.Remove(Key);
            else
            {
                // Each non-null case carries the product and the two dates separated by '|', in
                // the order License takes them.
                string[] parts = stored.Split('|');
                farm.Properties[Key] = License(parts[0], parts[1], parts[2]);
            }
            try
            {
                OutsideRequest(() => Assert.False(Static.ValidLicense));
            }
            finally
            {
                // The property is removed even when the assertion fails, so later tests start with
                // no licence stored.
                farm.Properties.Remove(Key);
            }
        }
    }
}
