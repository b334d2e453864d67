/*
 * Builds the button bar shown above a tree instance. Configuration is looked up in Page_Init from
 * the site id and the context id set through SetContext, so SetContext must run before the control
 * initializes. Page_Load adds the toolbar stylesheet, fills Panel1 with buttons chosen by the
 * user's level, then appends classes that hide the bar or mark administrators. Each button is a
 * CustomLinkButton rendered as nested divs whose onclick calls the client navigation script with
 * this context id.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint;
using System.Security.Principal;
using System.Security.Permissions;
using System.ServiceModel;
using selveLix;
using dalroTo;

namespace dalroTo.ControlTemplates
{
    public class TreeViewToolbar : UserControl
    {
        protected Panel Panel1;
        private string _wpContext;
        Res res;
        ConfigHandler configh;

        protected void Page_Init(object sender, EventArgs e)
        {
            res = new Res();
            configh = (ConfigHandler)ConfigHandlerFactory.GetConfigHandler(SPControl.GetContextWeb(Context).Site.ID.ToString(), GetContext());
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            RegisterScripts();
            CreateToolbar();
            // Classes are appended with a leading space so Panel1's existing classes are kept. "
            // admin" is added for users holding ManagePermissions even when the bar is hidden.
            if (configh.HideToolbar || configh.PopupToolbar)
                this.Panel1.CssClass += " hidden";

            if (SPControl.GetContextWeb(Context).DoesUserHavePermissions(SPBasePermissions.ManagePermissions)) this.Panel1.CssClass += " admin";
        }

        private void CreateToolbar()
        {            
            // Lower levels pass more checks: each group below is shown when UserLevel is at or
            // below its limit. Level 2 gets no filter buttons with AllowFilter 1 but gets them
            // with AllowFilter 3.
            int UserLevel = Static.GetUserLevel(Context);

            Panel1.Controls.Add(new LiteralControl("<div class=\"jalneraNavTVTB-left\">&#160;</div>"));

            // refresh button
            Panel1.Controls.Add(CreateButton(res.RS("btnRefresh"), "jalneraNavTVTBBtn-updatepanel", "javascript:$.jalnera2.Navigation.RefreshButton('" + GetContext() + "', event)", "javascript:$.jalnera2.Navigation.Refresh('" + GetContext() + "')"));

            // filter
            if (UserLevel <= configh.AllowFilter)
            {
                // Each optional group is preceded by its own separator, so a separator appears
                // only when the group after it is shown.
                Panel1.Controls.Add(CreateSeparator());

                Panel1.Controls.Add(CreateButton(res.RS("btnFilter"), "jalneraNavTVTBBtn-filter", "javascript:$.jalnera2.Navigation.ToggleButton(this,'" + GetContext() + "','button1');$.jalnera2.Navigation.Recreate('" + GetContext() + "');"));
                Panel1.Controls.Add(CreateButton(res.RS("btnClearFilter"), "jalneraNavTVTBBtn-clearfilter", "$.jalnera2.Navigation.ClearFilter('" + GetContext() + "');"));
            }

            // sort
            if (UserLevel <= configh.AllowSort)
            {
                Panel1.Controls.Add(CreateSeparator());
                Panel1.Controls.Add(CreateButton(res.RS("btnClearSort"), "jalneraNavTVTBBtn-clearsort", "$.jalnera2.Navigation.ClearSort('" + GetContext() + "');"));
            }

            // settings
            if (UserLevel <= configh.AllowConfig)
            {
                Panel1.Controls.Add(CreateSeparator());
                // Opens the settings page for this web part id in a dialog, the same target as the
                // settings item the web part adds to its menu.
                Panel1.Controls.Add(CreateButton(res.RS("btnSettings"), "jalneraNavTVTBBtn-settings", "javascript:$.jalnera2.Navigation.OpenSettingsDialog('" + SPContext.Current.Web.Url + "/_layouts/15/jalneraNav/TreeViewSettings.aspx?wpid=" + GetContext() + "')"));                    
            }

            Panel1.Controls.Add(new LiteralControl("<div class=\"jalneraNavTVTB-right\">&#160;</div>"));
        }

        private CustomLinkButton CreateButton(string tooltip, string cssclass, string link)
        {
            return CreateButton(tooltip, cssclass, link, "");
        }

        private CustomLinkButton CreateButton(string tooltip, string cssclass, string link, string dblclickaction)
        {
            CustomLinkButton cb = new CustomLinkButton() { ToolTip = tooltip, CssClass = cssclass, Link = link, DblClickAction = dblclickaction };

            return cb;
        }

        private CustomLinkButton CreateSeparator()
        {
            // Separator set to true makes RenderBeginTag write the plain separator wrapper, with
            // no title or click handler.
            CustomLinkButton cb = new CustomLinkButton() { CssClass = "jalneraNavTVTBBtnSeparator", Separator = true };

            return cb;
        }

        private void RegisterScripts()
        {
            if (!Page.ClientScript.IsClientScriptBlockRegistered("TreeViewToolbarCSS")) Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "TreeViewToolbarCSS", "<link rel=\"stylesheet\" type=\"text/css\" href=\"" + SPContext.Current.Web.Url + "/_layouts/15/jalneraNav/TreeViewToolbar.css?v="+Static.scriptversion+"\"/>", false);
        }

        public string GetContext()
        {            
            return _wpContext;
        }

        public void SetContext(string wpid)
        {            
            _wpContext = wpid;

            return;
        }

    }

    public class CustomLinkButton:SPLinkButton
    {
        public string Link;
		public string DblClickAction;
        public bool Separator;

        /// <summary>
        /// Left empty so the base link tag is written without attributes; the look and the click
        /// handling sit on the wrapping div from RenderBeginTag.
        /// </summary>
        protected override void AddAttributesToRender(HtmlTextWriter writer){}

		public override void RenderBeginTag(HtmlTextWriter output)
		{
            if (Separator) {
                output.Write("<div class=\"jalneraNavTVTBBtn jalneraNavTVTBBtnSeparator\"><div>");
                base.RenderBeginTag(output);
            } else {
                // The hover classes are toggled with jQuery's $, so the page needs jQuery loaded,
                // which the tree control adds unless Static.DisableJQuery is "true".
                output.Write("<div title=\""+ this.ToolTip +"\" onclick=\"" + this.Link + "\" class=\"jalneraNavTVTBBtn " + this.CssClass + " ms-buttoninactivehover\" onmouseover=\"$(this).addClass('ms-buttonactivehover');\" onmouseout=\"$(this).removeClass('ms-buttonactivehover');\"><div>");
                base.RenderBeginTag(output);
            }
		}

		public override void RenderEndTag(HtmlTextWriter output)
		{
			base.RenderEndTag(output);
            // Closes the two divs opened in RenderBeginTag. Both methods must keep the same
            // nesting or the toolbar markup becomes unbalanced.
            output.Write("</div></div>");
        }
	}
}
