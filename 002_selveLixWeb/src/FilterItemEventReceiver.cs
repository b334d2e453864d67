/*
 * When a list item is updated, refreshes cached filter handlers whose key starts with the item's
 * site collection id followed by its WebPart field.
 */
using System;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace dalroTo
{
    
    class FilterItemEventReceiver : SPItemEventReceiver
    {
       public override void ItemUpdated(SPItemEventProperties properties)
           {
               SPListItem item = properties.ListItem;
               Guid WebId = properties.SiteId;
               FilterHandlerFactory.RefreshSiteWebPart(WebId.ToString(), (string)item["WebPart"]);

           }
    }


}
