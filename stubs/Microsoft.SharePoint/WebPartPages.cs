// Stand-in for SharePoint's web part pages (Microsoft.SharePoint.WebPartPages): the web part base,
// its menu of verbs, and the zone's web part manager (Mono has no WebPartManager).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.SharePoint.WebPartPages
{
    public class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        public bool UseDefaultStyles { get; set; }

        // The menu of the web part's verbs; SharePoint's own items first
        public Menu WebPartMenu { get; private set; }

        public virtual void CreateWebPartMenu()
        {
            WebPartMenu = new Menu();
            WebPartMenu.MenuItems.Add(new MenuItem("Minimize", "") { ID = "MSOMenu_Minimize" });
            WebPartMenu.MenuItems.Add(new MenuItem("Close", "") { ID = "MSOMenu_Close" });
            WebPartMenu.MenuItems.Add(new MenuItem("Edit Web Part", "") { ID = "MSOMenu_Edit" });
        }
    }

    public class Menu
    {
        public MenuItemCollection MenuItems { get; } = new MenuItemCollection();
    }

    public class MenuItem
    {
        public MenuItem(string text, string clientEvent)
        {
            Text = text;
            ClientEvent = clientEvent;
            Visible = true;
        }

        public string ID { get; set; }
        public string Text { get; private set; }
        public string ClientEvent { get; private set; }
        public bool BeginSection { get; set; }
        public bool Visible { get; set; }
    }

    public class MenuItemCollection : List<MenuItem>
    {
        public MenuItem ItemFromID(string id) { return this.FirstOrDefault(i => i.ID == id); }
    }

    // Holds the page's web parts; deleting one raises WebPartDeleted
    public class SPWebPartManager : Control
    {
        public event WebPartEventHandler WebPartDeleted;

        public void DeleteWebPart(System.Web.UI.WebControls.WebParts.WebPart webPart)
        {
            Controls.Remove(webPart);
            if (WebPartDeleted != null) WebPartDeleted(this, new WebPartEventArgs(webPart));
        }
    }
}
