using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;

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
