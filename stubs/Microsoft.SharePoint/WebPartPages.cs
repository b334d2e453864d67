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

        // Mono's WebPart does not implement its direction
        public override System.Web.UI.WebControls.ContentDirection Direction { get; set; }

        // The menu of the web part's verbs; SharePoint's own items first
        public Menu WebPartMenu { get; private set; }

        public virtual void CreateWebPartMenu()
        {
            WebPartMenu = new Menu();
            WebPartMenu.MenuItems.Add(new MenuItem("Edit Web Part", "javascript:void(0)") { ID = "MSOMenu_Edit" });
            SPWebPartManager manager = Parent as SPWebPartManager;
            if (manager != null)
                WebPartMenu.MenuItems.Add(new MenuItem("Delete", Page.ClientScript.GetPostBackClientHyperlink(manager, "delete:" + ID)) { ID = "MSOMenu_Delete" });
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

    // Holds the page's web parts and renders each in its chrome: title and menu of verbs.
    // The menu's Delete posts back and deletes the web part, which raises WebPartDeleted.
    public class SPWebPartManager : Control, IPostBackEventHandler
    {
        public event WebPartEventHandler WebPartDeleted;

        public void RaisePostBackEvent(string eventArgument)
        {
            WebPart webPart = Controls.OfType<WebPart>().FirstOrDefault(w => "delete:" + w.ID == eventArgument);
            if (webPart == null) return;
            Controls.Remove(webPart);
            if (WebPartDeleted != null) WebPartDeleted(this, new WebPartEventArgs(webPart));
        }

        protected override void Render(HtmlTextWriter writer)
        {
            foreach (Control control in Controls)
            {
                WebPart webPart = control as WebPart;
                if (webPart == null) { control.RenderControl(writer); continue; }
                webPart.CreateWebPartMenu();
                writer.Write("<div class=\"ms-webpart-chrome\"><div class=\"ms-webpart-chrome-title\">" + System.Web.HttpUtility.HtmlEncode(webPart.Title) + "</div><ul class=\"ms-wpmenu\">");
                foreach (MenuItem item in webPart.WebPartMenu.MenuItems.Where(i => i.Visible))
                    writer.Write("<li id=\"" + item.ID + "\"><a href=\"" + System.Web.HttpUtility.HtmlAttributeEncode(item.ClientEvent) + "\">" + System.Web.HttpUtility.HtmlEncode(item.Text) + "</a></li>");
                writer.Write("</ul>");
                webPart.RenderControl(writer);
                writer.Write("</div>");
            }
        }
    }
}
