/*
 * Renders one tree navigation instance on a SharePoint page. On load it looks up the instance's
 * configuration by site id and context id, adds the script and style files the tree needs, scopes
 * the configured custom CSS to this instance, and queues a client call that builds the tree. The
 * context and update panel ids come from SetContext, so that call has to happen before Page_Load;
 * otherwise the lookup and every generated id use a null context. GetInitData, GetConfigJSON and
 * GetOverrideLeftNavReg supply the JSON and script text that the markup embeds.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using System.ServiceModel;
using System.Text.RegularExpressions;
using selveLix;
using dalroTo;

namespace dalroTo.ControlTemplates
{
    public class TreeViewControl200 : UserControl
    {
        Res res;
        ConfigHandler configh;

        /// <summary>
        /// Id of the hosting web part. It keys the configuration and is appended to ids and
        /// selectors, so several trees on one page stay apart.
        /// </summary>
        private string _wpContext;
        private string _UpdatePanelID;

        protected Literal Styles;

        protected void Page_Init(object sender, EventArgs e)
        {
            res = new Res();            
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // configh is first set here, so RegisterScripts and every later method that reads it
            // depend on Page_Load having run.
            configh = (ConfigHandler)ConfigHandlerFactory.GetConfigHandler(SPContext.Current.Web.Site.ID.ToString(), GetContext());

            RegisterScripts();
        }

        private void RegisterScripts()
        {
            string scriptString;

            if (!Page.ClientScript.IsClientScriptBlockRegistered("TreeViewjQueryUICSS"))
            {
                if (Static.DisableJQueryUI != "true")
                {
                    Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "TreeViewjQueryUICSS", "<link rel=\"stylesheet\" type=\"text/css\" href=\"" + GetWebUrl() + "/_layouts/15/jalneraNav/css/ui-lightness/jquery-ui-1.8.17.custom.css\"/>", false);
                }
            }

            // Include keys are checked so that a second tree on the same page does not add the
            // same file again. A jQuery include is skipped only when its Static flag is exactly
            // the string "true".
            if (Static.DisableJQuery != "true")
                if (!Page.ClientScript.IsClientScriptIncludeRegistered("TreeViewjQuery")) Page.ClientScript.RegisterClientScriptInclude("TreeViewjQuery", GetWebUrl() + "/_layouts/15/jalneraNav/jquery-1.7.1.min.js");

            if (Static.DisableJQueryUI != "true")
                if (!Page.ClientScript.IsClientScriptIncludeRegistered("TreeViewjQueryUI")) Page.ClientScript.RegisterClientScriptInclude("TreeViewjQueryUI", GetWebUrl() + "/_layouts/15/jalneraNav/jquery-ui-1.8.10.custom.min.js");

            // The ?v= query string carries Static.scriptversion, so a new value gives a new URL
            // and browsers fetch the file again rather than reuse a cached copy.
            if (!Page.ClientScript.IsClientScriptIncludeRegistered("selveLixMain")) Page.ClientScript.RegisterClientScriptInclude("selveLixMain", GetWebUrl() + "/_layouts/15/jalneraNav/TreeViewMain.js?v=" + Static.scriptversion);
            if (!Page.ClientScript.IsClientScriptIncludeRegistered("selveLixjQuerymxnav")) Page.ClientScript.RegisterClientScriptInclude("selveLixjQuerymxnav", GetWebUrl() + "/_layouts/15/jalneraNav/jquery.jstree.js?v=" + Static.scriptversion);

            // RenderMode picks one stylesheet: 1 the tree style, 2 the horizontal menu, 3 the
            // vertical menu. Any other value adds none of the three.
            if (configh.RenderMode == 1 && !Page.ClientScript.IsClientScriptBlockRegistered("selveLixMainCSS")) Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "selveLixMainCSS", "<link rel=\"stylesheet\" type=\"text/css\" href=\"" + GetWebUrl() + "/_layouts/15/jalneraNav/TreeViewMain.css?v=" + Static.scriptversion + "\"/>", false);
            if (configh.RenderMode == 2 && !Page.ClientScript.IsClientScriptBlockRegistered("selveLixMenuHorizontalCSS")) Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "selveLixMenuHorizontalCSS", "<link rel=\"stylesheet\" type=\"text/css\" href=\"" + GetWebUrl() + "/_layouts/15/jalneraNav/MenuHorizontal.css?v=" + Static.scriptversion + "\"/>", false);
            if (configh.RenderMode == 3 && !Page.ClientScript.IsClientScriptBlockRegistered("selveLixMenuVerticalCSS")) Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "selveLixMenuVerticalCSS", "<link rel=\"stylesheet\" type=\"text/css\" href=\"" + GetWebUrl() + "/_layouts/15/jalneraNav/MenuVertical.css?v=" + Static.scriptversion + "\"/>", false);

            if (configh.StylesOuterArea.Length > 0)
            {
                scriptString = configh.StylesOuterArea;                
                scriptString = Regex.Replace(scriptString, @"/\*.+?\*/", "", RegexOptions.Singleline); //remove /* comments */
                scriptString = scriptString.Replace(Environment.NewLine, "");                
                // Prefixes the tree's selectors with this instance's id. With context "wp1",
                // ".jalneraNavTV a{}" becomes "#TVMainwp1 .jalneraNavTV a{}", so the rule reaches
                // only this tree.
                scriptString = scriptString.Replace("#TVMain", "#TVMain" + GetContext()).Replace(".jalneraNavTV", "#TVMain" + GetContext()+" .jalneraNavTV").Replace(".jalneraNavM", "#TVMain" + GetContext() + " .jalneraNavM").Replace(".jalneraNavF", "#TVMain" + GetContext() + " .jalneraNavF");
                scriptString = scriptString.Trim();                
                // Text left empty after stripping comments and whitespace gets no style element
                // around it.
                if (!string.IsNullOrEmpty(scriptString))
                    scriptString = "<style type=\"text/css\">" + scriptString + "</style>";

                Styles.Text = scriptString;
            }

            string tvcreatestring = "$.jalnera2.Navigation.TVCreate('" + GetContext() + "');";
            // A fresh GUID key means ScriptManager never sees this as a duplicate, so each
            // instance queues its own TVCreate call with its own context id.
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), Guid.NewGuid().ToString(), tvcreatestring, true);
        }

        /// <summary>
        /// Builds the client start-up object as JSON text and HTML-encodes it for embedding in
        /// markup. AllowSort is true when the user's level is at or below the configured limit:
        /// with limit 2, level 1 gives true and level 3 gives false.
        /// </summary>
        public string GetInitData()
        {
            string initdata = Server.HtmlEncode(
              @"
{
    ""wpid"": """ + GetContext() + @""",
    ""updatepanelid"": """ + _UpdatePanelID + @""",
    ""WebUrl"": """ + GetWebUrl() + @""",
    ""config"": " + GetConfigJSON() + @",
    ""AllowSort"": " + (Static.GetUserLevel(Context) <= configh.AllowSort).ToString().ToLower() + @"
}");                        

            return initdata;
        }

        public string GetConfigJSON()
        {
            return configh.GetConfigJSON(false);
        }

        public string GetWebUrl()
        {            
            return SPContext.Current.Web.Url;
        }

        public string GetContext()
        {            
            return _wpContext;
        }

        public void SetContext(string wpid, string UpdatePanelID)
        {            
            _wpContext= wpid;
            _UpdatePanelID = UpdatePanelID;

            return;
        }

        /// <summary>
        /// For Integration values 2, 3 and 4, returns a script that defines initNavResizer as an
        /// empty function; for any other value, returns an empty string.
        /// </summary>
        public string GetOverrideLeftNavReg()
        {            
            if (configh.Integration == 2 || configh.Integration == 3 || configh.Integration == 4)
                return "<script type=\"text/javascript\">function initNavResizer(){}</script>";
            return "";
        }

    }

}
