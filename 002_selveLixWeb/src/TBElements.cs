/*
 * Builds raw HTML fragments, each in a new LiteralControl or PlaceHolder, that a caller adds in
 * sequence to a page's control tree to draw SharePoint-styled toolbars, two-column settings sheets
 * and a tree wrapper. No state is shared between calls. The methods work as pairs and sequences
 * because most fragments open tags that a later fragment closes. A toolbar runs TBStart, then
 * TBButton, TBButtonDD or TBSep cells, then TBEnd. A settings sheet runs SettingsStart, then per
 * section SettingsStartDesc, SettingsDesc, SettingsStartCtrl, entry blocks and SettingsEndCtrl,
 * and finally SettingsEnd.
 */
using System;
using Microsoft.SharePoint;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using System.Security.Permissions;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.WebControls.WebParts;


namespace dalroTo
{
    class TBElements
    {
        /// <summary>
        /// Only chrome type None gets a spacer div; for any other chrome type the literal's text
        /// stays empty and renders nothing.
        /// </summary>
        public static LiteralControl TBTopBorder(PartChromeType ct)
        {
            LiteralControl ret = new LiteralControl();

            switch (ct)
            {
                case PartChromeType.None: { ret.Text += "<div class='ms-listdescription'></div>"; break; }
            }

            return ret;
        }


        /// <summary>
        /// Opens the full-width toolbar table and its single row, both left open until TBEnd; every
        /// toolbar cell fragment must be added in between.
        /// </summary>
        public static LiteralControl TBStart()
        {
            LiteralControl ret = new LiteralControl();
            ret.Text += "<table class=\"ms-menutoolbar\" cellpadding=\"2\" cellspacing=\"0\" border=\"0\" width=\"100%\" ><tr>";
            return ret;
        }

        /// <summary>
        /// The PlaceHolder holds opening markup, a LinkButton and closing markup in that order, so
        /// the clickable server control sits inside static HTML whose inline mouse handlers swap
        /// CSS classes for the hover look.
        /// </summary>
        public static PlaceHolder TBButton(string Text, EventHandler clickhandler)
        {
            PlaceHolder ret = new PlaceHolder();

            LiteralControl l1 = new LiteralControl();
            l1.Text += "<td class=\"ms-menutoolbar\" nowrap=\"true\"><div class=\"ms-menubuttoninactivehover\" onmouseover=\"this.className='ms-menubuttonactivehover'\" onmouseout=\"this.className='ms-menubuttoninactivehover'\">";
            ret.Controls.Add(l1);


            // Clicking posts back and raises clickhandler; as with any dynamically created ASP.NET
            // control, the event only fires if the button is created again on the postback.
            LinkButton lb = new LinkButton();
            lb.Click += clickhandler;
            lb.Text = Text;
            ret.Controls.Add(lb);


            LiteralControl l2 = new LiteralControl();
            l2.Text += "</div></td>";
            ret.Controls.Add(l2);


            return ret;
        }

        /// <summary>
        /// A toolbar cell made only of fixed markup: a hidden menu template followed by a visible
        /// opener that shows it on the client.
        /// </summary>
        public static PlaceHolder TBButtonDD(string Text, EventHandler clickhandler)
        {
            PlaceHolder ret = new PlaceHolder();

            LiteralControl l1 = new LiteralControl();
            l1.Text += "<td class=\"ms-toolbar\" nowrap=\"true\">";
            ret.Controls.Add(l1);

            LiteralControl l2 = new LiteralControl();
            // The template stays hidden, and its id must match the id that the handlers in l3 look
            // up, so renaming it means changing every reference in both literals.
            l2.Text += "<span style=\"display:none\"><menu type='ServerMenu' id=\"zz28_RptControls\" largeIconMode=\"true\"><ie:menuitem id=\"zz29_AddColumn\" type=\"option\" iconSrc=\"/_layouts/15/images/MenuAddColumn.gif\" onMenuClick=\"window.location = '/subsite1';\" text=\"Create Column\" description=\"Add a column to store additional information about each item.\" menuGroupId=\"100\"></ie:menuitem><ie:menuitem id=\"zz30_AddView\" type=\"option\" iconSrc=\"/_layouts/15/images/MenuAddView.gif\" onMenuClick=\"window.location = '/subsite1/_layouts/15/ViewType.aspx?List=%7B0C7C2437%2DAAF7%2D431B%2D9EF2%2DA52C63CE13B8%7D&amp;Source=http%3A%2F%2Fportal%2Eexample%2Fsubsite1%2FShared%2520Documents%2FForms%2FAllItems%2Easpx';\" text=\"Create View\" description=\"Create a view to select columns, filters, and other display settings.\" menuGroupId=\"100\"></ie:menuitem><ie:menuitem id=\"zz31_ListSettings\" type=\"option\" iconSrc=\"/_layouts/15/images/MenuListSettings.gif\" onMenuClick=\"window.location = '/subsite1/_layouts/15/listedit.aspx?List=%7B0C7C2437%2DAAF7%2D431B%2D9EF2%2DA52C63CE13B8%7D';\" text=\"Document Library Settings\" description=\"Manage settings such as permissions, columns, views, and policy.\" menuGroupId=\"200\"></ie:menuitem></menu></span>";
            ret.Controls.Add(l2);

            LiteralControl l3 = new LiteralControl();
            l3.Text += "<span title=\"Open Menu\"><div  id=\"zz32_ListSettingsMenu_t\" class=\"ms-menubuttoninactivehover\" onmouseover=\"MMU_PopMenuIfShowing(this);MMU_EcbTableMouseOverOut(this, true)\" hoverActive=\"ms-menubuttonactivehover\" hoverInactive=\"ms-menubuttoninactivehover\" onclick=\" MMU_Open(byid('zz28_RptControls'), MMU_GetMenuFromClientId('zz32_ListSettingsMenu'),event,false, null, 0);\" foa=\"MMU_GetMenuFromClientId('zz32_ListSettingsMenu')\" oncontextmenu=\"this.click(); return false;\" nowrap=\"nowrap\"><a id=\"zz32_ListSettingsMenu\" accesskey=\"I\" href=\"#\" onclick=\"javascript:return false;\" style=\"cursor:hand;white-space:nowrap;\" onfocus=\"MMU_EcbLinkOnFocusBlur(byid('zz28_RptControls'), this, true);\" onkeydown=\"MMU_EcbLinkOnKeyDown(byid('zz28_RptControls'), MMU_GetMenuFromClientId('zz32_ListSettingsMenu'), event);\" onclick=\" MMU_Open(byid('zz28_RptControls'), MMU_GetMenuFromClientId('zz32_ListSettingsMenu'),event,false, null, 0);\" oncontextmenu=\"this.click(); return false;\" menuTokenValues=\"MENUCLIENTID=zz32_ListSettingsMenu,TEMPLATECLIENTID=zz28_RptControls\" serverclientid=\"zz32_ListSettingsMenu\">Settings<img src=\"/_layouts/15/images/blank.gif\" border=\"0\" alt=\"Use SHIFT+ENTER to open the menu (new window).\"/></a><img align=\"absbottom\" src=\"/_layouts/15/images/menudark.gif\" alt=\"\" /></div></span>";
            ret.Controls.Add(l3);

            LiteralControl l4 = new LiteralControl();
            l4.Text += "</td>";
            ret.Controls.Add(l4);

            return ret;
        }

        /// <summary>
        /// Closes what TBStart opened; the last cell takes 99% of the width, pushing earlier cells
        /// left, and its 1x18 blank image keeps the row at least 18 pixels tall.
        /// </summary>
        public static LiteralControl TBEnd()
        {
            LiteralControl ret = new LiteralControl();

            ret.Text += "<td class=\"ms-menutoolbar\" width=\"99%\" nowrap><IMG SRC=\"/_layouts/15/images/blank.gif\" width=1 height=18 alt=\"\"></td>";
            ret.Text += "</tr></table>";

            return ret;
        }
        public static LiteralControl TBSep()
        {
            LiteralControl ret = new LiteralControl();
            ret.Text += "<td class=ms-separator><img src='/_layouts/15/images/blank.gif' alt=''></td>";

            return ret;
        }

        public static LiteralControl TBEndSpace()
        {
            LiteralControl ret = new LiteralControl();
            ret.Text += "<div><IMG SRC=\"/_layouts/15/images/blank.gif\" width=1 height=8 alt=\"\"></div>";

            return ret;
        }

        public static LiteralControl SettingsStart()
        {
            LiteralControl ret = new LiteralControl();
            ret.Text += "<TABLE border=\"0\" width=\"100%\" cellspacing=\"0\" cellpadding=\"0\" class=\"ms-propertysheet\">";
            return ret;
        }

        /// <summary>
        /// A divider row spanning both sheet columns; line true gives the cell height 1, false
        /// height 0.
        /// </summary>
        public static LiteralControl SettingsLine(bool line)
        {
            LiteralControl ret = new LiteralControl();
            ret.Text += "<tr><td class=\"ms-sectionline\" height=\"" + (line ? 1 : 0) + "\" colspan=\"2\"><IMG SRC=\"/_layouts/15/images/blank.gif\" width=1 height=1 alt=\"\"></td></tr>";
            return ret;
        }

        /// <summary>
        /// Opens a sheet row and its left description cell; SettingsStartCtrl closes the cell and
        /// SettingsEndCtrl closes the row.
        /// </summary>
        public static LiteralControl SettingsStartDesc()
        {
            LiteralControl ret = new LiteralControl();
            ret.Text += "<tr><td class=\"ms-descriptiontext\" valign=\"top\">";
            return ret;
        }

        /// <summary>
        /// A self-contained left-column table with Title as the header and Text below; the 150x19
        /// blank image keeps the column from collapsing when Text is short.
        /// </summary>
        public static LiteralControl SettingsDesc(string Title, string Text)
        {
            LiteralControl ret = new LiteralControl();
            ret.Text += "<table border=\"0\" cellpadding=\"1\" cellspacing=\"0\" width=\"100%\"><tr><td class=\"ms-sectionheader\" style=\"padding-top: 4px;\" height=\"22\" valign=\"top\"><H3 class=\"ms-standardheader\">" + Title + "</H3></td></tr><tr><td class=\"ms-descriptiontext ms-inputformdescription\">" + Text + "</td><td><IMG SRC=\"/_layouts/15/images/blank.gif\" width=8 height=1 alt=\"\"></td></tr><tr><td><IMG SRC=\"/_layouts/15/images/blank.gif\" width=150 height=19 alt=\"\"></td></tr></table>";
            return ret;
        }

        /// <summary>
        /// Starts with &lt;/td&gt; to end the description cell, then opens the 50%-wide right cell,
        /// a three-column layout table whose spacer row fixes widths of 9, 150 and 10 pixels, and
        /// an inner table for entry rows.
        /// </summary>
        public static LiteralControl SettingsStartCtrl()
        {
            LiteralControl ret = new LiteralControl();
            ret.Text += "</td><td class=\"ms-authoringcontrols\" width=\"50%\" valign=\"top\" align=\"left\"><table border=\"0\" width=\"100%\" cellspacing=\"0\" cellpadding=\"0\"><tr><td width=\"9px\"><img src=\"/_layouts/15/images/blank.gif\" width=\"9\" height=\"7\" alt=\"\"></td><td><img src=\"/_layouts/15/images/blank.gif\" width=\"150\" height=\"7\" alt=\"\"></td><td width=\"10px\"><img src=\"/_layouts/15/images/blank.gif\" width=\"10\" height=\"1\" alt=\"\"></td></tr><tr><td /><td class=\"ms-authoringcontrols\"><table class=\"ms-authoringcontrols\" style=\"display: block;\" border=\"0\" width=\"100%\" cellspacing=\"0\" cellpadding=\"0\">";
            return ret;
        }

        /// <summary>
        /// Writes a label row with Text, a 3-pixel gap row and an 11-pixel indent cell, then leaves
        /// a 99%-wide cell open for the caller's input controls until SettingsEndEntry.
        /// </summary>
        public static LiteralControl SettingsStartEntry(string Text)
        {
            LiteralControl ret = new LiteralControl();
            ret.Text += "<tr><td class=\"ms-authoringcontrols\" colspan=\"2\" nowrap><span>" + Text + "</span></td></tr><tr><td><img src=\"/_layouts/15/images/blank.gif\" width=\"1\" height=\"3\" alt=\"\"></td></tr><tr><td width=\"11\"><img src=\"/_layouts/15/images/blank.gif\" width=\"11\" height=\"1\" alt=\"\"></td><td class=\"ms-authoringcontrols\" width=\"99%\">";
            return ret;
        }

        /// <summary>
        /// This and the next three methods fill an open entry cell: a 5-pixel-high div, a 17x6
        /// blank image, a non-breaking space, or the given text as it is.
        /// </summary>
        public static LiteralControl SettingsBreak()
        {
            LiteralControl ret = new LiteralControl();
            ret.Text += "<div style=\"height: 5px;\"></div>";
            return ret;
        }

        public static LiteralControl SettingsIndent()
        {
            LiteralControl ret = new LiteralControl();
            ret.Text += "<img src=\"/_layouts/15/images/blank.gif\" width=\"17\" height=\"6\" alt=\"\">";
            return ret;
        }

        public static LiteralControl SettingsSpace()
        {
            LiteralControl ret = new LiteralControl();
            ret.Text += "&nbsp;";
            return ret;
        }

        public static LiteralControl SettingsText(string text)
        {
            LiteralControl ret = new LiteralControl();
            ret.Text += text;
            return ret;
        }

        /// <summary>
        /// Closes the cell and row opened by SettingsStartEntry and adds a 6-pixel gap row before
        /// the next entry.
        /// </summary>
        public static LiteralControl SettingsEndEntry()
        {
            LiteralControl ret = new LiteralControl();
            ret.Text += "</td></tr><tr><td><img src=\"/_layouts/15/images/blank.gif\" width=\"1\" height=\"6\" alt=\"\"></td></tr>";
            return ret;
        }

        /// <summary>
        /// Must follow SettingsStartCtrl in the same section: it closes the inner entry table, adds
        /// the right spacer cell and a 150x13 bottom spacer row, then closes the layout table, the
        /// right cell and the row from SettingsStartDesc.
        /// </summary>
        public static LiteralControl SettingsEndCtrl()
        {
            LiteralControl ret = new LiteralControl();
            ret.Text += "</table></td><td width=\"10px\"><img src=\"/_layouts/15/images/blank.gif\" width=\"10\" height=\"1\" alt=\"\"></td></tr><tr><td /><td><img src=\"/_layouts/15/images/blank.gif\" width=\"150\" height=\"13\" alt=\"\"></td><td /></tr></table></td></tr>";
            return ret;
        }

        public static LiteralControl SettingsEnd()
        {
            LiteralControl ret = new LiteralControl();
            ret.Text += "</TABLE>";
            return ret;
        }

        /// <summary>
        /// Adds a 10-pixel gap row, then a row holding a table with columns of 99% and 1%; the
        /// caller's buttons go in the narrow nowrap cell, which places them at the right edge, and
        /// SettingsButtonEnd closes it.
        /// </summary>
        public static LiteralControl SettingsButtonStart()
        {
            LiteralControl ret = new LiteralControl();
            ret.Text += "<tr><td height=\"10px\" class=\"ms-descriptiontext\" colspan=\"2\"><IMG SRC=\"/_layouts/15/images/blank.gif\" width=1 height=10 alt=\"\"></td></tr><tr><td colspan=\"2\"><table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"><colgroup><col width=\"99%\"><col width=\"1%\"></colgroup><tr><td>&nbsp;</td><td nowrap>";
            return ret;
        }


        public static LiteralControl SettingsButtonEnd()
        {
            LiteralControl ret = new LiteralControl();
            ret.Text += "</td></tr></table></td></tr>";
            return ret;
        }

        /// <summary>
        /// Opens two nested divs, the inner one taking Style as an extra CSS class; the caller adds
        /// tree content, then EndTree closes both.
        /// </summary>
        public static LiteralControl StartTree(int indent, string WebTitle, string WebUrl, bool selected, string linkTarget, string Style)
        {
            LiteralControl ret = new LiteralControl();

            ret.Text += "<div class=\"ms-nav\" style=\"background-color:transparent;background-image:none;\">";
            ret.Text += "<div class=\"ms-treeviewouter " + Style + "\">";

            return ret;
        }

        public static LiteralControl EndTree()
        {
            LiteralControl ret = new LiteralControl();
            ret.Text += "</div></div>";
            return ret;
        }



    }
}
