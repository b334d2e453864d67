/*
 * When a list item is updated, refreshes the cached sort handlers for its site and for the web
 * part id stored in its "WebPart" field.
 */
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace dalroTo
{    
    class SortItemEventReceiver : SPItemEventReceiver
    {
       public override void ItemUpdated(SPItemEventProperties properties)
       {
           var i = properties.ListItem;

           SortHandlerFactory.RefreshSiteWebPart(properties.SiteId.ToString(), (string)i["WebPart"]);
       }
    }
}
