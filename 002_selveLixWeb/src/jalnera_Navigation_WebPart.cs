/*
 * Hosts the tree navigation as a SharePoint web part. It hands control creation to
 * ChildControlsCreater and adds a settings entry to the web part menu. When this web part is
 * deleted, it clears the recent items, filters, sort order and configuration stored under its id.
 * That clean-up depends on OnInit finding the web part manager as the direct parent and on OnLoad
 * subscribing to its deletion event.
 */
using System;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Resources;

namespace dalroTo
{
    [Guid("e2c5a467-7e70-4718-9b06-26c16e2c7ef4")]
    public class jalnera_Navigation_WebPart : Microsoft.SharePoint.WebPartPages.WebPart
    {
        private SPWebPartManager wpm;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            base.UseDefaultStyles = false;
            EnableViewState = false;

            // Only a parent whose exact type is SPWebPartManager is kept; otherwise wpm stays null
            // and OnLoad adds no deletion handler.
            if (this.Parent.GetType() == typeof(SPWebPartManager))
            {
                wpm = (SPWebPartManager)this.Parent;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (wpm != null)
                wpm.WebPartDeleted += new WebPartEventHandler(ThisWebPartDeleted);
        }

        protected virtual void ThisWebPartDeleted(object sender, WebPartEventArgs e)
        {
            // The manager raises this event for every web part it deletes, so the id check limits
            // the clean-up to this one.
            if (e.WebPart.ID == this.ID)
            {
                Guid SiteGuid = SPControl.GetContextWeb(this.Context).Site.ID;
                ((MRUHandler)MRUHandlerFactory.GetMRUHandler(SiteGuid.ToString(), this.ID, "", 0, false)).ClearAll();

                SiteGuid = SPControl.GetContextWeb(this.Context).Site.ID;
                ((FilterHandler)FilterHandlerFactory.GetFilterHandler(SiteGuid.ToString(), this.ID, "", 0, false)).ClearAll();

                SiteGuid = SPControl.GetContextWeb(this.Context).Site.ID;
                ((SortHandler)SortHandlerFactory.GetSortHandler(SiteGuid.ToString(), this.ID, "", 0, false)).ClearAll();

                SiteGuid = SPControl.GetContextWeb(this.Context).Site.ID;
                ((ConfigHandler)ConfigHandlerFactory.GetConfigHandler(SiteGuid.ToString(), this.ID, "0")).ClearConfig();
            }
        }

        protected override void CreateChildControls()
        {
            bool licensenok;

            // The flag passed on is true only when the form is in display mode and
            // Static.ValidLicense holds.
            if (!(SPContext.Current.FormContext.FormMode == SPControlMode.Display && Static.ValidLicense))
                licensenok = false;
            else
                licensenok = true;

            ChildControlsCreater.CreateControlsNOUPDATEPANEL(this.Page, SPContext.Current.Web.Url, this.Controls, this.ID, licensenok);
        }

        public override void CreateWebPartMenu()
        {
            // get the resource manager
            var rm = new ResourceManager("dalroTo.Resource1", this.GetType().Assembly);
            string btnSettings = rm.GetString("btnSettings");

            base.CreateWebPartMenu();
            Menu webPartVerbsMenu = WebPartMenu;
            if (webPartVerbsMenu == null)
                return;
            MenuItem newWebPartMenuItem = new MenuItem(btnSettings, "javascript:$.jalnera2.Navigation.OpenSettingsDialog('" + SPContext.Current.Web.Url + "/_layouts/15/jalneraNav/TreeViewSettings.aspx?wpid=" + this.ID + "')");
            // The settings entry is inserted before the Edit item and starts a new section. When
            // no Edit item is found, it is not added.
            int itemIndex = WebPartMenu.MenuItems.IndexOf(WebPartMenu.MenuItems.ItemFromID("MSOMenu_Edit"));
            if (itemIndex > -1)
            {
                WebPartMenu.MenuItems.Insert(itemIndex, newWebPartMenuItem);
                newWebPartMenuItem.BeginSection = true;
                newWebPartMenuItem.Visible = true;
            }
        }
    }
}
