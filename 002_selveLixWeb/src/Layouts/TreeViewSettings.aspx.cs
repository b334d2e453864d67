/*
 * Runs a settings page for signed-in users only: it adds a jQuery include unless disabled,
 * prepares resource lookups, and shows the ribbon hidden and minimized with one tab set as the
 * initial tab.
 */
using System;

namespace dalroTo.Layouts
{
    public class TreeViewSettings : Microsoft.SharePoint.WebControls.UnsecuredLayoutsPageBase
    {
        private Res res;
        /// <summary>
        /// res is assigned only in Page_Load, so lookups must come after it.
        /// </summary>
        public String GetRes(string key)
        {
            return res.RS(key);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            RegisterScripts();
            res = new Res();
            AddRibbon();

        }

        protected override bool AllowAnonymousAccess { get { return false; } }

        private void AddRibbon()
        {

            var Ribbon = Microsoft.SharePoint.WebControls.SPRibbon.GetCurrent(this.Page);
            if (Ribbon != null)
            {
                Ribbon.CommandUIVisible = false;
                Ribbon.Enabled = false;
                Ribbon.Minimized = true;
                var firstTabQualifiedId = "Ribbon.selveLix.HelloTab";
                Ribbon.MakeTabAvailable(firstTabQualifiedId);
                Ribbon.InitialTabId = firstTabQualifiedId;
            }

        }
        private void RegisterScripts()
        {

            var registered = this.Page.ClientScript.IsClientScriptIncludeRegistered("TreeViewjQuery");
            // The include is skipped when a script is already registered under the same key, or
            // when DisableJQueryUI equals the string "true".
            if (!registered && Static.DisableJQueryUI!="true")
            {
                this.Page.ClientScript.RegisterClientScriptInclude(
                        "TreeViewjQuery", "/_layouts/15/jalneraNav/jquery-1.7.1.min.js");
            }
        }

        
    }
}
