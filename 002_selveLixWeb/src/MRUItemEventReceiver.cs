/*
 * When a list item is updated, refreshes the cached handlers of that site whose key begins with
 * the item's WebPart field.
 */
using Microsoft.SharePoint;

namespace dalroTo
{
    class MRUItemEventReceiver : Microsoft.SharePoint.SPItemEventReceiver
    {
        public override void ItemUpdated(SPItemEventProperties properties)
        {
            SPListItem item = properties.ListItem;
            MRUHandlerFactory.RefreshSiteWebPart(properties.SiteId.ToString(), (string)item["WebPart"]);

        }
    }
}
