/*
 * Checks that Static reads the farm and web application properties set for the tests, and that
 * filter items are written to the global filter site rather than to SiteId.
 */
using System;
using dalroTo;
using Microsoft.SharePoint;
using Xunit;

namespace Web.Tests
{
    // Farm and web application properties of TestFarm.xml
    public class PropertyTests : WebTestBase
    {
        [Fact]
        public void FarmAndWebApplicationPropertiesAreRead()
        {
            Assert.Equal("true", Static.DisableJQuery);
            Assert.Equal("true", Static.DisableJQueryUI);
            Assert.Equal("", Static.AllowElevatedConfigWrite);
        }

        [Fact]
        public void AGlobalSiteKeepsTheFilterOfEverySiteCollection()
        {
            Assert.Equal(GlobalFilterSiteId, Static.GlobalFilterSiteID);
            string wp = NewWebPart();
            ((FilterHandler)FilterHandlerFactory.GetFilterHandler(SiteId, wp, "alice", 0, false)).AddToFilterList("W1");
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                Assert.Contains(wp, Stored(new SPSite(new Guid(GlobalFilterSiteId)).RootWeb.Lists["dalroTo_Filter"]));
            });
        }

        static string Stored(SPList list)
        {
            // Joins the WebPart value of every item with ';', so Contains finds the id whatever
            // its position.
            string webparts = "";
            foreach (SPListItem item in list.Items) webparts += item["WebPart"] + ";";
            return webparts;
        }
    }
}
