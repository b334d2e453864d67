/*
 * Rereads the cached configuration for the site and for the web part named in an added list item's
 * WebPart field.
 */
using System;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;



namespace dalroTo
{
    class ConfigItemEventReceiver : SPItemEventReceiver
    {
        public override void ItemAdded(SPItemEventProperties properties)
        {
            //ReloadConfig


            SPListItem ListItem = properties.ListItem;
            var siteid = properties.SiteId;

            ConfigHandlerFactory.ReloadConfig(siteid.ToString(), (String)ListItem["WebPart"]);

        }

    }

}
