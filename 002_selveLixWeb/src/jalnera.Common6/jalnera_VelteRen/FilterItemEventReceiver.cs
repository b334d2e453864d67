using System;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;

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
