/*
 * Builds a tree-view block in a new panel added to the given control collection. Normally the
 * block holds a loading overlay, the toolbar user control and the tree-view user control, all
 * tagged with the same ID. When Static.ValidLicense is false and a 1-in-16 draw hits, it holds
 * only the Static.Placeholder text.
 */
using System;
using Microsoft.SharePoint;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace dalroTo
{
    class ChildControlsCreater
    {
        public static void CreateControlsNOUPDATEPANEL(Page toPage, string RootURL, ControlCollection toCollection, string ID, bool isBrowseDisplayMode)
        {
            // The element ids are built by appending ID, so ID "X7" gives the panel "TVMainX7" and
            // the loading div "TVLoadingX7"; ID must differ per instance on a page for the ids to
            // stay unique.
            Panel TVPanel = new Panel();
            TVPanel.Attributes.Add("id", "TVMain" + ID);
            // Special properties
            TVPanel.EnableViewState = false;
            toCollection.Add(TVPanel);

            // Create the TreeView - without a license it is randomly replaced by the placeholder
            bool showTree = true;
            if (!Static.ValidLicense)
            {
                Random rnd = new Random();
                // Next(16) returns 0 to 15, so only the value 1 hides the tree, about one call in
                // sixteen; with a valid license no draw is made.
                if (rnd.Next(16) == 1)
                    showTree = false;
            }
            if (showTree)
            {
                // Generate Loading Panel only when also the tree is generated
                TVPanel.Controls.Add(new LiteralControl(@"<div id=""TVLoading" + ID + @""" class=""jalneraNavTVLoading""><div class=""jalneraNavTVLoadingPanel""></div><div class=""jalneraNavTVLoadingImage""><img src='" + RootURL + "/_layouts/15/images/jalneraNav/loader7.gif'></div></div>"));

                // Add Toolbar
                dalroTo.ControlTemplates.TreeViewToolbar TVToolbar = (dalroTo.ControlTemplates.TreeViewToolbar)toPage.LoadControl("~/_controltemplates/15/jalneraNav/TreeViewToolbar.ascx");
                // The toolbar and the tree get the same ID that also names the panel and the
                // loading div.
                TVToolbar.SetContext(ID);
                TVToolbar.EnableViewState = false;
                TVPanel.Controls.Add(TVToolbar);
                TVToolbar.EnableViewState = false;

                // Add TreeView
                dalroTo.ControlTemplates.TreeViewControl200 TVControl = (dalroTo.ControlTemplates.TreeViewControl200)toPage.LoadControl("~/_controltemplates/15/jalneraNav/TreeViewControl200.ascx");
                TVControl.SetContext(ID, "");
                TVControl.EnableViewState = false;
                TVPanel.Controls.Add(TVControl);
                TVControl.EnableViewState = false;
            }
            else
            {
                // The placeholder
                LiteralControl lc1 = new LiteralControl();
                lc1.Text = Static.Placeholder;
                TVPanel.Controls.Add(lc1);
            }
        }
    }
}
