/*
 * Builds, fills and saves a five-page settings dialog for a tree view web part, creating every
 * input control in code inside the panels Page1 to Page5 that the markup partial class declares.
 * Page_Init reads the web part ID from the wpid query string and loads its configuration handler.
 * CreateChildControls then builds each page from that handler, and on the first request
 * SetSettingsControls copies the stored values in again. The root collection, start web and root
 * list drop-downs depend on one another, so a change re-runs SetRootWebOptions and
 * SetRootListOptions, which share the opened site and web fields. An asynchronous postback whose
 * event argument is "save" makes SaveTheProperties copy every control back into the handler and
 * write it, and then tells the browser to close the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;


namespace dalroTo.ControlTemplates
{
    /// <summary>   
    /// Settings Menu  
    /// </summary>        
    public partial class TreeViewSettings : System.Web.UI.UserControl
    {
        #region Controls

        //################################################################################
        //$# Page1 - General settings

        DropDownList lbContext;
        /// <summary>
        /// Mode choice. Value "0" shows the single-collection placeholder with root collection,
        /// start web and root list. Values "1" and "2" show the placeholder with the two collection
        /// URL check boxes instead.
        /// </summary>
        DropDownList lbMode;

        /// <summary>
        /// These two check boxes live only inside _place_multiple, so they are visible only when
        /// the mode is not "0". The second one is indented under the first.
        /// </summary>
        CheckBox cbShowCollectionURL;
        CheckBox cbShowCollectionURLApp;

        /// <summary>
        /// Exactly one of these two placeholders is visible at a time. CreateTheSettingsControls,
        /// SetSettingsControls and lbMode_SelectedIndexChanged all switch the pair with the same
        /// two-line rule, which keys on lbMode's value "0".
        /// </summary>
        PlaceHolder _place_single;
        PlaceHolder _place_multiple;

        /// <summary>
        /// Root collection values: "0" means the current site collection. Any other value is a
        /// server-relative site collection URL, which GetSiteAndWebRoot appends to GetRootURL.
        /// Entries beyond the two built-in ones, "0" and "/", come from a lookup or from the stored
        /// configuration.
        /// </summary>
        DropDownList lbRootCollection;
        HtmlInputText txCollectionLookup;
        LinkButton lbCollectionLookup;
        /// <summary>
        /// Start web values: "0" is the selected collection's root web and "1" is the current web,
        /// offered only for the current collection. Any other value is a server-relative web URL
        /// added by AddSubWebsToList.
        /// </summary>
        DropDownList lbRootWeb;
        CheckBox cbShowTopWeb;
        /// <summary>
        /// Root list values are list IDs as strings, plus "0" for no list. SetRootListOptions
        /// rebuilds the options whenever the collection or the start web changes.
        /// </summary>
        DropDownList lbRootList;
        HtmlInputText txRootListName;
        CheckBox cbShowTopList;

        HtmlInputText txViewName;

        /// <summary>
        /// The state, filter and sort drop-downs share the values "0" to "4", which are stored as
        /// integers. Each has its own read-only check box and a pair of buttons that clear the
        /// cache either for this web part or under the shared "AllWebParts" key.
        /// </summary>
        DropDownList lbStateSave;
        CheckBox cbStateReadonly;
        LinkButton lbStateMaintenance;
        LinkButton lbStateMaintenanceGlobal;

        DropDownList lbFilterSave;
        CheckBox cbFilterReadonly;
        LinkButton lbFilterMaintenance;
        LinkButton lbFilterMaintenanceGlobal;

        DropDownList lbSortSave;
        CheckBox cbSortReadonly;
        LinkButton lbSortMaintenance;
        LinkButton lbSortMaintenanceGlobal;

        //################################################################################
        //$# Page2 - View settings

        DropDownList lbRenderMode;
        /// <summary>
        /// Integration offers the values 1, 2, 3, 5 and 6, with no 4. The stored Integration value
        /// is expected to be one of these when it is selected in the control.
        /// </summary>
        DropDownList lbIntegration;

        HtmlInputText txTopNode;
        HtmlInputText txTopNodeDescription;
        CheckBox cbTopNodeClosed;

        /// <summary>
        /// Max depth runs from "-1", the option for all levels, up to "5". Expand depth runs from
        /// "0" to "5".
        /// </summary>
        DropDownList lbMaxDataBindDepth;
        DropDownList lbExpandDepth;

        DropDownList lbOpenWindow;
        CheckBox cbLinkFileOnly;
        CheckBox cbClickOpenOnly;
        CheckBox cbClientSideSelect;
        CheckBox cbClientSideSelectPath;
        CheckBox cbHoverOpen;
        CheckBox cbCloseOnOpen;
        CheckBox cbMenuAutoOpen;
        CheckBox cbMenuAutoClose;
        CheckBox cbMenuAutoCloseNotSelected;
        CheckBox cbMenuAutoCloseNotSelectedReselect;
        CheckBox cbMenuInstanceClose;
        CheckBox cbMenuSelectFirst;
        CheckBox cbMenuSetContentHeight;
        HtmlInputText txOpenWindowName;

        CheckBox cbSortAllAlpha;
        CheckBox cbAutoExpandToWeb;
        CheckBox cbExpandSelected;
        CheckBox cbHideUpper;
        CheckBox cbHideSame;
        CheckBox cbShowLines;

        //ICON:
        CheckBox cbShowIcons;
        /// <summary>
        /// Each level drop-down offers "0" to "5", and its paired DownUp drop-down offers "0" for
        /// down and "1" for up. The same pair appears for icons, lists, webs, document libraries,
        /// global navigation and quick navigation.
        /// </summary>
        DropDownList lbShowIconsLevel;
        DropDownList lbShowIconsLevelDownUp;
        CheckBox cbShowIconsWeb;
        CheckBox cbShowIconsDoc;

        CheckBox cbShowHTML;
        CheckBox cbShowDescription;
        CheckBox cbShowFileAsItem;
        CheckBox cbShowFolderAsItem;
        CheckBox cbPopupToolbar;
        CheckBox cbHideToolbar;

        CheckBox cbNoAjaxLoader;

        CheckBox cbShowListChildren;
        DropDownList lbShowListLevel;
        DropDownList lbShowListLevelDownUp;
        CheckBox cbShowItemChildren;
        CheckBox cbShowWebChildren;
        DropDownList lbShowWebLevel;
        DropDownList lbShowWebLevelDownUp;
        CheckBox cbShowDocLibChildren;
        DropDownList lbShowDocLevel;
        DropDownList lbShowDocLevelDownUp;
        CheckBox cbShowFileChildren;
        CheckBox cbShowFolderChildren;
        CheckBox cbHideEmptyFolders;
        CheckBox cbShowGlobalNav;
        DropDownList lbShowGlobalNavLevel;
        DropDownList lbShowGlobalNavDownUp;
        CheckBox cbShowQuickNav;
        DropDownList lbShowQuickNavLevel;
        DropDownList lbShowQuickNavDownUp;

        /// <summary>
        /// Two multi-line exclude filters. Their text is stored as typed, with no parsing in this
        /// control.
        /// </summary>
        HtmlTextArea txExcludeFilter;
        HtmlTextArea txExcludeFilterURL;

        //################################################################################
        //$# Page3 - Styles

        CheckBox cbDisableDefaultStyles;
        CheckBox cbDisableSharePointStyles;
        /// <summary>
        /// Outer area CSS, edited as unwrapped multi-line text and saved from its Text property.
        /// </summary>
        InputFormTextBox txStylesOuterArea;

        //################################################################################
        //$# Page4 - Admin options

        CheckBox cbElevatedView;

        /// <summary>
        /// The configuration, filter and sort rights drop-downs all use the values "1" to "3".
        /// </summary>
        DropDownList lbAllowConfig;
        DropDownList lbAllowFilter;
        DropDownList lbAllowSort;

        //################################################################################

        #endregion

        #region Variables

        private Res res = null;
        /// <summary>
        /// configh is loaded in Page_Init. lbContext_SelectedIndexChanged and SaveTheProperties
        /// replace it with the handler for the chosen context. Every control is seeded from
        /// whichever handler the field holds when the control is built or refilled.
        /// </summary>
        private ConfigHandler configh = null;
        private SPWeb topweb = null;
        /// <summary>
        /// GetSiteAndWebRoot sets selectedSite and selectedRootWeb, and SetRootWebOptions and
        /// SetRootListOptions read them. selectedWeb is the web whose lists SetRootListOptions
        /// offers. selectedSite is either the context site or a collection this control opened
        /// itself.
        /// </summary>
        private SPSite selectedSite = null;
        private SPWeb selectedRootWeb = null;
        private SPWeb selectedWeb = null;

        /// <summary>
        /// Web part ID from the wpid query string. It keys the configuration and the per-instance
        /// caches cleared by the maintenance buttons, and it is written into the embed code on
        /// Page5.
        /// </summary>
        private string WpID = null;

        /// <summary>
        /// Runs when the object is garbage-collected and tries to release the site and web fields.
        /// The empty catch absorbs any exception, for instance from a field that was never
        /// assigned, because an unhandled exception thrown in a finalizer ends the process.
        /// </summary>
        ~TreeViewSettings()
        {
            try
            {
                selectedSite.Dispose();
                selectedWeb.Dispose();
            }
            catch
            {
            }
        }

        #endregion

        //#################################################################################

        #region Get Resources

        public string Localize(string key)
        {
            // Hands the key to res.RS and returns its result unchanged. res is created in
            // Page_Init, so this method cannot be used before that phase.
            return res.RS(key);
        }

        /// <summary>
        /// Same call as Localize, so both names return the same text for the same key.
        /// </summary>
        public string GetRes(string key)
        {
            return res.RS(key);
        }

        #endregion

        #region Events

        /// <summary>
        /// Creating the dialogue controls
        /// </summary>
        protected override void CreateChildControls()
        {
            // ASP.NET calls this to build the child controls. The build reads res and configh, so
            // it relies on Page_Init having run first. The dynamic controls must be recreated on
            // every request, postbacks included, so that posted values and click or change events
            // reach controls with the same IDs.
            CreateTheSettingsControls();
        }

        /// <summary>
        /// Page initialize
        /// </summary>        
        protected void Page_Init(object sender, EventArgs e)
        {
            // Get Web Part ID
            if (WpID == null)
                WpID = Request.QueryString["wpid"];

            // Must exist before CreateTheSettingsControls, because every label and option text in
            // the dialog is fetched through it.
            res = new Res();

            // Loads the configuration for this site collection and web part without a context
            // argument. The site ID is turned into a string to form the key together with WpID.
            // lbContext_SelectedIndexChanged and SaveTheProperties call the three-argument
            // overload instead, passing the chosen context.
            configh = (ConfigHandler)ConfigHandlerFactory.GetConfigHandler(SPControl.GetContextWeb(this.Context).Site.ID.ToString(), WpID);

            // Registers the platform style sheet layouts.css with the page.
            CssRegistration.Register("layouts.css");

            // Root web of the collection that hosts the current request.
            topweb = SPControl.GetContextWeb(this.Context).Site.RootWeb;
        }

        /// <summary>
        /// Page load
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // GetCurrent returns null when the page hosts no ScriptManager. The check on the next
            // line reads it directly, so this control needs a page that has one.
            System.Web.UI.ScriptManager sm = System.Web.UI.ScriptManager.GetCurrent(this.Page);

            //BRIDGE TO MODAL POPUP
            if (sm.IsInAsyncPostBack) // This Event has been fired from an Ajax post back
            {
                // The client starts a save with a postback whose event argument is the literal
                // "save". Any other asynchronous postback passes through here without saving.
                if (Request["__EVENTARGUMENT"] == "save")
                {
                    // Saving happens before the closing script is registered. If an exception is
                    // thrown while saving, the request stops and the dialog is never told to
                    // close.
                    SaveTheProperties();

                    // Do client side closing of Modal popup
                    System.Web.UI.ScriptManager.RegisterStartupScript(this.Page, this.GetType(), "CloseDialog", "TreeViewSettingsOk_Click('" + SPHttpUtility.EcmaScriptStringLiteralEncode(WpID) + "');", true);
                }
            }
        }

        #endregion

        #region Settings Events


        public void lbContext_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Reloads the configuration for the chosen context value, "0" to "5". The next line
            // then forces the handler's Context to match the drop-down.
            configh = (ConfigHandler)ConfigHandlerFactory.GetConfigHandler(SPControl.GetContextWeb(this.Context).Site.ID.ToString(), WpID, lbContext.SelectedValue);

            configh.Context = lbContext.SelectedValue;

            // Refills every control on all five pages with the values stored for the newly chosen
            // context. Edits that were not saved are replaced.
            SetSettingsControls();
        }

        public void lbMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Mode "0" shows the single-collection options. Modes "1" and "2" hide them and show
            // the collection URL options instead.
            _place_single.Visible = lbMode.SelectedValue == "0";
            _place_multiple.Visible = !_place_single.Visible;
        }

        public void lbRootCollection_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The web options are rebuilt first because SetRootListOptions reads lbRootWeb's
            // selection. Passing false keeps the first option of each rebuilt list selected rather
            // than the stored one.
            SetRootWebOptions(false);
            SetRootListOptions(false);
        }

        public void lbRootWeb_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Values "0" and "1" stand for the root web and the current web, and only for these
            // the show-top-web check box stays enabled. A sub web URL disables it. The list
            // options are then rebuilt for the new web.
            if (lbRootWeb.SelectedValue == "0")
                cbShowTopWeb.Enabled = true;
            else if (lbRootWeb.SelectedValue == "1")
                cbShowTopWeb.Enabled = true;
            else
                cbShowTopWeb.Enabled = false;

            SetRootListOptions(false);
        }

        public void lbCollectionLookup_Click(object sender, EventArgs e)
        {
            // Is empty
            if (string.IsNullOrEmpty(txCollectionLookup.Value)) return;

            // Stays empty unless a site could be opened and the user holds ManagePermissions on
            // its root web. An empty result leaves the drop-down as it was.
            string curUrl = "";

            // Building root url with given site path
            try
            {
                using (SPSite newsite = new SPSite(GetRootURL() + txCollectionLookup.Value))
                {
                    // Security Check
                    if (newsite.RootWeb.DoesUserHavePermissions(SPBasePermissions.ManagePermissions))
                    {
                        curUrl = newsite.ServerRelativeUrl;

                        // Checks for empty path (+ root)
                        if (string.IsNullOrEmpty(curUrl))
                            curUrl = "/";
                    }
                }
            }
            catch
            {
            }

            // The collection is added only once, matched by its text, and then selected. The web
            // and list options are rebuilt only when the selection actually changes, so looking up
            // the collection that is already selected keeps the current web and list choices.
            if (!string.IsNullOrEmpty(curUrl))
            { 
                // Check Site Collection >> Add
                if (lbRootCollection.Items.FindByText(curUrl) == null)
                    lbRootCollection.Items.Add(new ListItem(curUrl, curUrl));

                // Check Current Web Application
                if (lbRootCollection.SelectedValue != curUrl)
                {
                    lbRootCollection.SelectedValue = curUrl;
                    SetRootWebOptions(false);
                    SetRootListOptions(false);
                }
            }
        }

        // STATE CACHE MAINTENANCE
        public void lbStateMaintenance_Click(object sender, EventArgs e)
        {
            ((MRUHandler)MRUHandlerFactory.GetMRUHandler(
                    SPControl.GetContextWeb(this.Context).Site.ID.ToString(),
                    WpID,
                    "",
                    0, false
                )).ClearAll();
        }
        /// <summary>
        /// Same call as the instance button above, but keyed by the fixed string "AllWebParts"
        /// instead of WpID. It clears whatever state entries are kept under that shared key.
        /// </summary>
        public void lbStateMaintenanceGlobal_Click(object sender, EventArgs e)
        {
            ((MRUHandler)MRUHandlerFactory.GetMRUHandler(
                        SPControl.GetContextWeb(this.Context).Site.ID.ToString(),
                        "AllWebParts",
                        "",
                        0, false
                    )).ClearAll();
        }

        // FILTER CACHE MAINTENANCE
        public void lbFilterMaintenance_Click(object sender, EventArgs e)
        {
            ((FilterHandler)FilterHandlerFactory.GetFilterHandler(
                    SPControl.GetContextWeb(this.Context).Site.ID.ToString(),
                    WpID,
                    "",
                    0, false
                )).ClearAll();
        }
        /// <summary>
        /// Filter counterpart of the global state button: the same arguments with "AllWebParts" in
        /// place of WpID, passed to the filter handler factory.
        /// </summary>
        public void lbFilterMaintenanceGlobal_Click(object sender, EventArgs e)
        {
            ((FilterHandler)FilterHandlerFactory.GetFilterHandler(
                        SPControl.GetContextWeb(this.Context).Site.ID.ToString(),
                        "AllWebParts",
                        "",
                        0, false
                    )).ClearAll();
        }

        // SORT CACHE MAINTENANCE
        public void lbSortMaintenance_Click(object sender, EventArgs e)
        {
            ((SortHandler)SortHandlerFactory.GetSortHandler(
                    SPControl.GetContextWeb(this.Context).Site.ID.ToString(),
                    WpID,
                    "",
                    0, false
                )).ClearAll();
        }
        /// <summary>
        /// Sort counterpart of the global state button: the same arguments with "AllWebParts" in
        /// place of WpID, passed to the sort handler factory.
        /// </summary>
        public void lbSortMaintenanceGlobal_Click(object sender, EventArgs e)
        {
            ((SortHandler)SortHandlerFactory.GetSortHandler(
                        SPControl.GetContextWeb(this.Context).Site.ID.ToString(),
                        "AllWebParts",
                        "",
                        0, false
                    )).ClearAll();
        }

        #endregion

        //#################################################################################

        #region Methods

        private void CreateTheSettingsControls()
        {
                //################################################################################
                //$# General Site Collection

                Page1.Controls.Add(TBElements.SettingsStart());
                // Each page follows the same sequence of TBElements calls. SettingsStart and
                // SettingsEnd surround the page. Each section has SettingsStartDesc, a title and
                // text from SettingsDesc, then SettingsStartCtrl through SettingsEndCtrl. Each
                // labelled entry has SettingsStartEntry and SettingsEndEntry, and SettingsLine
                // separates sections. New settings should keep these calls in the same sequence.
                Page1.Controls.Add(TBElements.SettingsLine(true));
                Page1.Controls.Add(TBElements.SettingsStartDesc());
                Page1.Controls.Add(TBElements.SettingsDesc(res.RS("OptionsContextTitle"), res.RS("OptionsContextText")));
                Page1.Controls.Add(TBElements.SettingsStartCtrl());

                Page1.Controls.Add(TBElements.SettingsStartEntry(res.RS("OptionsContextDescription")));

                // Context choice. "0" is this web part and "1" to "5" are the global slots.
                // AutoPostBack sends each change to lbContext_SelectedIndexChanged, which swaps
                // configh and refills the whole dialog.
                lbContext = new DropDownList();
                lbContext.AutoPostBack = true;
                lbContext.ID = "lbContext";
                // Event handlers are attached on every build, postbacks included. ASP.NET can
                // raise the change event only on the control instance created for the current
                // request.
                lbContext.SelectedIndexChanged += new EventHandler(lbContext_SelectedIndexChanged);
                lbContext.Items.Add(new ListItem(res.RS("ContextWebPart"), "0"));
                lbContext.Items.Add(new ListItem(res.RS("ContextGlobal1"), "1"));
                lbContext.Items.Add(new ListItem(res.RS("ContextGlobal2"), "2"));
                lbContext.Items.Add(new ListItem(res.RS("ContextGlobal3"), "3"));
                lbContext.Items.Add(new ListItem(res.RS("ContextGlobal4"), "4"));
                lbContext.Items.Add(new ListItem(res.RS("ContextGlobal5"), "5"));
                Page1.Controls.Add(lbContext);

                Page1.Controls.Add(TBElements.SettingsEndEntry());

                Page1.Controls.Add(TBElements.SettingsEndCtrl());
                Page1.Controls.Add(TBElements.SettingsLine(true));

                //################################################################################
                //$# General

                Page1.Controls.Add(TBElements.SettingsStartDesc());
                Page1.Controls.Add(TBElements.SettingsDesc(res.RS("CommonOptionsTitle"), res.RS("CommonOptionsText")));
                Page1.Controls.Add(TBElements.SettingsStartCtrl());

                Page1.Controls.Add(TBElements.SettingsStartEntry(res.RS("Mode")));

                // Mode drop-down with AutoPostBack, so a change reaches
                // lbMode_SelectedIndexChanged and switches the placeholders at once.
                lbMode = new DropDownList();
                lbMode.AutoPostBack = true;
                lbMode.ID = "lbMode";
                lbMode.SelectedIndexChanged += new EventHandler(lbMode_SelectedIndexChanged);
                lbMode.Items.Add(new ListItem(res.RS("ModeSingle"), "0"));
                lbMode.Items.Add(new ListItem(res.RS("ModeCollections"), "1"));
                lbMode.Items.Add(new ListItem(res.RS("ModeFarm"), "2"));
                Page1.Controls.Add(lbMode);

                // Holds the controls shown for modes "1" and "2". It is added to Page1 right after
                // the mode drop-down, inside the same entry.
                _place_multiple = new PlaceHolder();

                cbShowCollectionURL = new CheckBox();
                cbShowCollectionURL.Text = res.RS("ShowCollectionURL");
                // Like every control here, this one is seeded from configh while it is built.
                // SetSettingsControls later writes the same value again on the first request or
                // after a context change.
                cbShowCollectionURL.Checked = configh.ShowCollectionURL;
                _place_multiple.Controls.Add(TBElements.SettingsBreak());
                _place_multiple.Controls.Add(cbShowCollectionURL);
                _place_multiple.Controls.Add(TBElements.SettingsBreak());

                _place_multiple.Controls.Add(TBElements.SettingsIndent());

                cbShowCollectionURLApp = new CheckBox();
                cbShowCollectionURLApp.Text = res.RS("ShowCollectionURLApp");
                cbShowCollectionURLApp.Checked = configh.ShowCollectionURLApp;
                _place_multiple.Controls.Add(cbShowCollectionURLApp);
                _place_multiple.Controls.Add(TBElements.SettingsBreak());

                Page1.Controls.Add(_place_multiple);

                Page1.Controls.Add(TBElements.SettingsEndEntry());

                _place_single = new PlaceHolder();

                SPWebApplication webApp = SPContext.Current.Site.WebApplication;
                SPSiteCollection siteCol = webApp.Sites;

                // Start Level
                _place_single.Controls.Add(TBElements.SettingsStartEntry(res.RS("RootCollection")));

                // Root collection drop-down. "0" stands for the current collection and "/" for the
                // collection at the web application root. Its change handler rebuilds the web and
                // list options.
                lbRootCollection = new DropDownList();
                lbRootCollection.AutoPostBack = true;
                lbRootCollection.ID = "lbRootCollection";
                lbRootCollection.SelectedIndexChanged += new EventHandler(lbRootCollection_SelectedIndexChanged);
                lbRootCollection.Items.Add(new ListItem(res.RS("ThisWebsiteCollection"), "0"));
                lbRootCollection.Items.Add(new ListItem("/", "/"));
                _place_single.Controls.Add(lbRootCollection);

                _place_single.Controls.Add(TBElements.SettingsBreak());

                // Free-text site path used by the Lookup button. The text is cleared on each build
                // and is never saved to the configuration.
                txCollectionLookup = new HtmlInputText();
                txCollectionLookup.Attributes.Add("class", "ms-input");
                txCollectionLookup.Attributes.Add("size", "30");
                txCollectionLookup.Value = "";
                _place_single.Controls.Add(txCollectionLookup);

                _place_single.Controls.Add(TBElements.SettingsSpace());

                lbCollectionLookup = new LinkButton();
                lbCollectionLookup.Text = "Lookup";
                lbCollectionLookup.ID = "lbCollectionLookup";
                lbCollectionLookup.Click += new EventHandler(lbCollectionLookup_Click);
                _place_single.Controls.Add(lbCollectionLookup);

                _place_single.Controls.Add(TBElements.SettingsEndEntry());

                _place_single.Controls.Add(TBElements.SettingsStartEntry(res.RS("StartLevel")));

                lbRootWeb = new DropDownList();
                lbRootWeb.AutoPostBack = true;
                lbRootWeb.ID = "lbRootWeb";
                lbRootWeb.SelectedIndexChanged += new EventHandler(lbRootWeb_SelectedIndexChanged);
                // Fills lbRootWeb before it is added to the placeholder. GetSiteAndWebRoot reads
                // lbRootCollection at this point, and lbRootCollection has not yet been set from
                // the configuration, so it still holds its first option "0".
                SetRootWebOptions(true);
                _place_single.Controls.Add(lbRootWeb);

                cbShowTopWeb = new CheckBox();
                cbShowTopWeb.Text = res.RS("ShowTopWeb");
                // Show-top-web is enabled or disabled only by lbRootWeb_SelectedIndexChanged; here
                // it keeps its default enabled state.
                cbShowTopWeb.Checked = configh.ShowTopWeb;
                _place_single.Controls.Add(TBElements.SettingsBreak());
                _place_single.Controls.Add(cbShowTopWeb);

                _place_single.Controls.Add(TBElements.SettingsEndEntry());

                _place_single.Controls.Add(TBElements.SettingsStartEntry(res.RS("RootList")));

                lbRootList = new DropDownList();
                // The root list options are filled only after lbRootWeb exists, because
                // SetRootListOptions reads lbRootWeb's selection to decide which web's lists to
                // offer.
                SetRootListOptions(true);
                _place_single.Controls.Add(lbRootList);

                _place_single.Controls.Add(TBElements.SettingsBreak());

                txRootListName = new HtmlInputText();
                txRootListName.Attributes.Add("class", "ms-input");
                txRootListName.Attributes.Add("size", "40");
                // Optional list name kept next to the root list drop-down. It is saved from Value
                // exactly as typed.
                txRootListName.Value = configh.RootListName;
                _place_single.Controls.Add(txRootListName);

                cbShowTopList = new CheckBox();
                cbShowTopList.Text = res.RS("ShowTopList");
                cbShowTopList.Checked = configh.ShowTopList;
                _place_single.Controls.Add(TBElements.SettingsBreak());
                _place_single.Controls.Add(cbShowTopList);

                _place_single.Controls.Add(TBElements.SettingsEndEntry());

                Page1.Controls.Add(_place_single);

                // Initial visibility from the mode drop-down. SetSettingsControls and the mode
                // change handler repeat the same rule once the real mode is known.
                _place_single.Visible = lbMode.SelectedValue == "0";
                _place_multiple.Visible = !_place_single.Visible;

                Page1.Controls.Add(TBElements.SettingsStartEntry(res.RS("ViewName")));

                txViewName = new HtmlInputText();
                txViewName.Attributes.Add("class", "ms-input");
                txViewName.Attributes.Add("size", "40");
                // View name, stored as typed.
                txViewName.Value = configh.ViewName;
                Page1.Controls.Add(txViewName);

                Page1.Controls.Add(TBElements.SettingsEndEntry());

                Page1.Controls.Add(TBElements.SettingsEndCtrl());
                Page1.Controls.Add(TBElements.SettingsLine(true));

                //################################################################################
                //$# State

                Page1.Controls.Add(TBElements.SettingsStartDesc());
                Page1.Controls.Add(TBElements.SettingsDesc(res.RS("StateTitle"), res.RS("StateText")));
                Page1.Controls.Add(TBElements.SettingsStartCtrl());

                Page1.Controls.Add(TBElements.SettingsStartEntry(res.RS("StateSave")));
                
                // State save mode: the two instance options, the two global options, then "4" for
                // disabled. SaveTheProperties stores the value as an integer.
                lbStateSave = new DropDownList();
                lbStateSave.Items.Add(new ListItem(res.RS("StateSaveInstanceUser"), "0"));
                lbStateSave.Items.Add(new ListItem(res.RS("StateSaveInstanceAll"), "1"));
                lbStateSave.Items.Add(new ListItem(res.RS("StateSaveGlobalUser"), "2"));
                lbStateSave.Items.Add(new ListItem(res.RS("StateSaveGlobalAll"), "3"));
                lbStateSave.Items.Add(new ListItem(res.RS("StateSaveDisabled"), "4"));
                // The stored integer selects an option through its decimal text. For example,
                // StateSave 4 selects the "4" option.
                lbStateSave.SelectedValue = configh.StateSave.ToString();
                Page1.Controls.Add(lbStateSave);

                Page1.Controls.Add(TBElements.SettingsBreak());

                cbStateReadonly = new CheckBox();
                cbStateReadonly.Text = res.RS("StateReadonly");
                cbStateReadonly.Checked = configh.StateReadonly;
                Page1.Controls.Add(cbStateReadonly);

                Page1.Controls.Add(TBElements.SettingsEndEntry());

                Page1.Controls.Add(TBElements.SettingsStartEntry(res.RS("StateMaintenance")));

                // Clears state for this web part only. It has its own ID so that its Click event
                // is routed back after the postback.
                lbStateMaintenance = new LinkButton();
                lbStateMaintenance.Text = res.RS("StateClear");
                lbStateMaintenance.ID = "lbStateMaintenance";
                lbStateMaintenance.Click += new EventHandler(lbStateMaintenance_Click);
                Page1.Controls.Add(lbStateMaintenance);

                Page1.Controls.Add(TBElements.SettingsSpace());

                // State Maintenance Separator
                Page1.Controls.Add(TBElements.SettingsText("|"));
                Page1.Controls.Add(TBElements.SettingsSpace());

                lbStateMaintenanceGlobal = new LinkButton();
                lbStateMaintenanceGlobal.Text = res.RS("StateClearGlobal");
                lbStateMaintenanceGlobal.ID = "lbStateMaintenanceGlobal";
                lbStateMaintenanceGlobal.Click += new EventHandler(lbStateMaintenanceGlobal_Click);
                Page1.Controls.Add(lbStateMaintenanceGlobal);

                Page1.Controls.Add(TBElements.SettingsEndEntry());

                Page1.Controls.Add(TBElements.SettingsEndCtrl());
                Page1.Controls.Add(TBElements.SettingsLine(true));

                //################################################################################
                //$# Filter

                Page1.Controls.Add(TBElements.SettingsStartDesc());
                Page1.Controls.Add(TBElements.SettingsDesc(res.RS("FilterSaveTitle"), res.RS("FilterSaveText")));
                Page1.Controls.Add(TBElements.SettingsStartCtrl());

                Page1.Controls.Add(TBElements.SettingsStartEntry(res.RS("FilterSave")));

                // Filter save drop-down with the same five values, "0" to "4", as the state
                // drop-down.
                lbFilterSave = new DropDownList();
                lbFilterSave.Items.Add(new ListItem(res.RS("FilterSaveInstanceUser"), "0"));
                lbFilterSave.Items.Add(new ListItem(res.RS("FilterSaveInstanceAll"), "1"));
                lbFilterSave.Items.Add(new ListItem(res.RS("FilterSaveGlobalUser"), "2"));
                lbFilterSave.Items.Add(new ListItem(res.RS("FilterSaveGlobalAll"), "3"));
                lbFilterSave.Items.Add(new ListItem(res.RS("FilterSaveDisabled"), "4"));
                lbFilterSave.SelectedValue = configh.FilterSave.ToString();
                Page1.Controls.Add(lbFilterSave);

                Page1.Controls.Add(TBElements.SettingsBreak());

                cbFilterReadonly = new CheckBox();
                cbFilterReadonly.Text = res.RS("FilterReadonly");
                cbFilterReadonly.Checked = configh.FilterReadonly;
                Page1.Controls.Add(cbFilterReadonly);

                Page1.Controls.Add(TBElements.SettingsEndEntry());

                Page1.Controls.Add(TBElements.SettingsStartEntry(res.RS("FilterMaintenance")));

                lbFilterMaintenance = new LinkButton();
                lbFilterMaintenance.Text = res.RS("FilterClear");
                lbFilterMaintenance.ID = "lbFilterMaintenance";
                lbFilterMaintenance.Click += new EventHandler(lbFilterMaintenance_Click);
                Page1.Controls.Add(lbFilterMaintenance);

                Page1.Controls.Add(TBElements.SettingsSpace());

                // Filter Maintenance Separator
                Page1.Controls.Add(TBElements.SettingsText("|"));
                Page1.Controls.Add(TBElements.SettingsSpace());

                lbFilterMaintenanceGlobal = new LinkButton();
                lbFilterMaintenanceGlobal.Text = res.RS("FilterClearGlobal");
                lbFilterMaintenanceGlobal.ID = "lbFilterMaintenanceGlobal";
                lbFilterMaintenanceGlobal.Click += new EventHandler(lbFilterMaintenanceGlobal_Click);
                Page1.Controls.Add(lbFilterMaintenanceGlobal);

                Page1.Controls.Add(TBElements.SettingsEndEntry());

                Page1.Controls.Add(TBElements.SettingsEndCtrl());
                Page1.Controls.Add(TBElements.SettingsLine(true));

                //################################################################################
                //$# Sort

                Page1.Controls.Add(TBElements.SettingsStartDesc());
                Page1.Controls.Add(TBElements.SettingsDesc(res.RS("SortSaveTitle"), res.RS("SortSaveText")));
                Page1.Controls.Add(TBElements.SettingsStartCtrl());

                Page1.Controls.Add(TBElements.SettingsStartEntry(res.RS("SortSave")));

                // Sort save drop-down with the same five values, "0" to "4", as the state and
                // filter drop-downs.
                lbSortSave = new DropDownList();
                lbSortSave.Items.Add(new ListItem(res.RS("SortSaveInstanceUser"), "0"));
                lbSortSave.Items.Add(new ListItem(res.RS("SortSaveInstanceAll"), "1"));
                lbSortSave.Items.Add(new ListItem(res.RS("SortSaveGlobalUser"), "2"));
                lbSortSave.Items.Add(new ListItem(res.RS("SortSaveGlobalAll"), "3"));
                lbSortSave.Items.Add(new ListItem(res.RS("SortSaveDisabled"), "4"));
                lbSortSave.SelectedValue = configh.SortSave.ToString();
                Page1.Controls.Add(lbSortSave);

                Page1.Controls.Add(TBElements.SettingsBreak());

                cbSortReadonly = new CheckBox();
                cbSortReadonly.Text = res.RS("SortReadonly");
                cbSortReadonly.Checked = configh.SortReadonly;
                Page1.Controls.Add(cbSortReadonly);

                Page1.Controls.Add(TBElements.SettingsEndEntry());

                Page1.Controls.Add(TBElements.SettingsStartEntry(res.RS("SortMaintenance")));

                lbSortMaintenance = new LinkButton();
                lbSortMaintenance.Text = res.RS("SortClear");
                lbSortMaintenance.ID = "lbSortMaintenance";
                lbSortMaintenance.Click += new EventHandler(lbSortMaintenance_Click);
                Page1.Controls.Add(lbSortMaintenance);

                Page1.Controls.Add(TBElements.SettingsSpace());

                // Sort Maintenance Separator
                Page1.Controls.Add(TBElements.SettingsText("|"));
                Page1.Controls.Add(TBElements.SettingsSpace());

                lbSortMaintenanceGlobal = new LinkButton();
                lbSortMaintenanceGlobal.Text = res.RS("SortClearGlobal");
                lbSortMaintenanceGlobal.ID = "lbSortMaintenanceGlobal";
                lbSortMaintenanceGlobal.Click += new EventHandler(lbSortMaintenanceGlobal_Click);
                Page1.Controls.Add(lbSortMaintenanceGlobal);

                Page1.Controls.Add(TBElements.SettingsEndEntry());

                Page1.Controls.Add(TBElements.SettingsEndCtrl());
                Page1.Controls.Add(TBElements.SettingsLine(true));

                //################################################################################

                Page1.Controls.Add(TBElements.SettingsEnd());

                //################################################################################
                //$# Options

                Page2.Controls.Add(TBElements.SettingsStart());
                // Page2 holds the view options: render mode, integration, top node, depths, click,
                // hover and menu behaviour, visual options, node filters and exclude filters.
                Page2.Controls.Add(TBElements.SettingsLine(true));

                //################################################################################
                //$# Settings Start Divider

                Page2.Controls.Add(TBElements.SettingsStartDesc());
                Page2.Controls.Add(TBElements.SettingsDesc(res.RS("ViewOptionsTitle"), res.RS("ViewOptionsText")));
                Page2.Controls.Add(TBElements.SettingsStartCtrl());

                //################################################################################
                //$# Render Mode

                Page2.Controls.Add(TBElements.SettingsStartEntry(res.RS("ViewRenderAs")));

                // Render mode values start at "1" for tree view; "2" is menu and "3" is flyout.
                lbRenderMode = new DropDownList();
                lbRenderMode.Items.Add(new ListItem(res.RS("ViewRenderAsTreeView"), "1"));
                lbRenderMode.Items.Add(new ListItem(res.RS("ViewRenderAsMenu"), "2"));
                lbRenderMode.Items.Add(new ListItem(res.RS("ViewRenderAsFlyout"), "3"));
                lbRenderMode.SelectedValue = configh.RenderMode.ToString();
                Page2.Controls.Add(lbRenderMode);

                Page2.Controls.Add(TBElements.SettingsEndEntry());

                //################################################################################
                //$# Integration

                Page2.Controls.Add(TBElements.SettingsStartEntry(res.RS("Integration")));

                // The stored Integration value picks one of these five options by its text, so the
                // missing "4" has no option to select.
                lbIntegration = new DropDownList();
                lbIntegration.Items.Add(new ListItem(res.RS("IntegrationStandard"), "1"));
                lbIntegration.Items.Add(new ListItem(res.RS("IntegrationLeftTop"), "2"));
                lbIntegration.Items.Add(new ListItem(res.RS("IntegrationLeftBottom"), "3"));
                lbIntegration.Items.Add(new ListItem(res.RS("IntegrationTopBefore"), "5"));
                lbIntegration.Items.Add(new ListItem(res.RS("IntegrationTopAfter"), "6"));
                lbIntegration.SelectedValue = configh.Integration.ToString();
                Page2.Controls.Add(lbIntegration);

                Page2.Controls.Add(TBElements.SettingsEndEntry());

                //################################################################################
                //$# Top Node

                Page2.Controls.Add(TBElements.SettingsStartEntry(res.RS("TopNode")));
                // Top node text, with its description on the next input. Both are saved from Value
                // as typed.
                txTopNode = new HtmlInputText();
                txTopNode.Attributes.Add("class", "ms-input");
                txTopNode.Attributes.Add("size", "40");
                txTopNode.Value = configh.TopNode;
                Page2.Controls.Add(txTopNode);

                Page2.Controls.Add(TBElements.SettingsBreak());
                txTopNodeDescription = new HtmlInputText();
                txTopNodeDescription.Attributes.Add("class", "ms-input");
                txTopNodeDescription.Attributes.Add("size", "40");
                txTopNodeDescription.Value = configh.TopNodeDescription;
                Page2.Controls.Add(txTopNodeDescription);


                Page2.Controls.Add(TBElements.SettingsBreak());
                cbTopNodeClosed = new CheckBox();
                cbTopNodeClosed.Text = res.RS("TopNodeClosed");
                cbTopNodeClosed.Checked = configh.TopNodeClosed;
                Page2.Controls.Add(cbTopNodeClosed);

                Page2.Controls.Add(TBElements.SettingsEndEntry());

                Page2.Controls.Add(TBElements.SettingsEndCtrl());
                Page2.Controls.Add(TBElements.SettingsLine(true));

                //################################################################################
                //$# Settings DataBind Depth
                Page2.Controls.Add(TBElements.SettingsStartDesc());
                Page2.Controls.Add(TBElements.SettingsDesc(res.RS("CommonOptionsViewTitle"), res.RS("CommonOptionsViewText")));
                Page2.Controls.Add(TBElements.SettingsStartCtrl());

                Page2.Controls.Add(TBElements.SettingsStartEntry(res.RS("MaxDepth")));

                // "-1" comes first and is offered for all levels. The remaining options "0" to "5"
                // use the same string as label and value.
                lbMaxDataBindDepth = new DropDownList();
                lbMaxDataBindDepth.Items.Add(new ListItem(res.RS("MaxDepthAll"), "-1"));
                lbMaxDataBindDepth.Items.Add(new ListItem("0", "0"));
                lbMaxDataBindDepth.Items.Add(new ListItem("1", "1"));
                lbMaxDataBindDepth.Items.Add(new ListItem("2", "2"));
                lbMaxDataBindDepth.Items.Add(new ListItem("3", "3"));
                lbMaxDataBindDepth.Items.Add(new ListItem("4", "4"));
                lbMaxDataBindDepth.Items.Add(new ListItem("5", "5"));
                lbMaxDataBindDepth.SelectedValue = configh.MaxDataBindDepth.ToString();
                Page2.Controls.Add(lbMaxDataBindDepth);

                Page2.Controls.Add(TBElements.SettingsEndEntry());
                
                //################################################################################
                //$# Settings Expand Depth

                Page2.Controls.Add(TBElements.SettingsStartEntry(res.RS("ExpandTo")));
                // Expand depth offers "0" to "5" only, with no option for all levels.
                lbExpandDepth = new DropDownList();
                lbExpandDepth.Items.Add(new ListItem("0", "0"));
                lbExpandDepth.Items.Add(new ListItem("1", "1"));
                lbExpandDepth.Items.Add(new ListItem("2", "2"));
                lbExpandDepth.Items.Add(new ListItem("3", "3"));
                lbExpandDepth.Items.Add(new ListItem("4", "4"));
                lbExpandDepth.Items.Add(new ListItem("5", "5"));
                lbExpandDepth.SelectedValue = configh.ExpandDepth.ToString();
                Page2.Controls.Add(lbExpandDepth);
                Page2.Controls.Add(TBElements.SettingsEndEntry());

                //################################################################################
                //$# Click on node action

                Page2.Controls.Add(TBElements.SettingsStartEntry(res.RS("ClickOnNodeTitle")));

                // Click options. The indents place "open only" under "link file only" and the path
                // option under client-side select, so each indented box reads as dependent on the
                // one above it.
                cbLinkFileOnly = new CheckBox();
                cbLinkFileOnly.Text = res.RS("LinkFileOnly");
                cbLinkFileOnly.Checked = configh.LinkFileOnly;
                Page2.Controls.Add(cbLinkFileOnly);

                Page2.Controls.Add(TBElements.SettingsBreak());

                Page2.Controls.Add(TBElements.SettingsIndent());

                cbClickOpenOnly = new CheckBox();
                cbClickOpenOnly.Text = res.RS("ClickOpenOnly");
                cbClickOpenOnly.Checked = configh.ClickOpenOnly;
                Page2.Controls.Add(cbClickOpenOnly);

                Page2.Controls.Add(TBElements.SettingsBreak());

                cbClientSideSelect = new CheckBox();
                cbClientSideSelect.Text = res.RS("ClientSideSelect");
                cbClientSideSelect.Checked = configh.ClientSideSelect;
                Page2.Controls.Add(cbClientSideSelect);

                Page2.Controls.Add(TBElements.SettingsBreak());

                Page2.Controls.Add(TBElements.SettingsIndent());

                cbClientSideSelectPath = new CheckBox();
                cbClientSideSelectPath.Text = res.RS("ClientSideSelectPath");
                cbClientSideSelectPath.Checked = configh.ClientSideSelectPath;
                Page2.Controls.Add(cbClientSideSelectPath);
                Page2.Controls.Add(TBElements.SettingsEndEntry());

                //################################################################################
                //$# Hover node action

                Page2.Controls.Add(TBElements.SettingsStartEntry(res.RS("HoverTitle")));

                // Hover and on-open behaviour each form a single-check-box entry.
                cbHoverOpen = new CheckBox();
                cbHoverOpen.Text = res.RS("HoverOpen");
                cbHoverOpen.Checked = configh.HoverOpen;
                Page2.Controls.Add(cbHoverOpen);

                Page2.Controls.Add(TBElements.SettingsEndEntry());

                //################################################################################
                //$# On open action

                Page2.Controls.Add(TBElements.SettingsStartEntry(res.RS("OnOpenTitle")));

                cbCloseOnOpen = new CheckBox();
                cbCloseOnOpen.Text = res.RS("CloseOnOpen");
                cbCloseOnOpen.Checked = configh.CloseOnOpen;
                Page2.Controls.Add(cbCloseOnOpen);

                Page2.Controls.Add(TBElements.SettingsEndEntry());

                //################################################################################
                //$# Menu behaviour

                Page2.Controls.Add(TBElements.SettingsStartEntry(res.RS("MenuBehaviourTitle")));

                // Menu options. Two indents nest "auto close not selected" under "auto close" and
                // its reselect option one level deeper. The last three boxes return to the left
                // margin.
                cbMenuAutoOpen = new CheckBox();
                cbMenuAutoOpen.Text = res.RS("MenuAutoOpen");
                cbMenuAutoOpen.Checked = configh.MenuAutoOpen;
                Page2.Controls.Add(cbMenuAutoOpen);

                Page2.Controls.Add(TBElements.SettingsBreak());

                cbMenuAutoClose = new CheckBox();
                cbMenuAutoClose.Text = res.RS("MenuAutoClose");
                cbMenuAutoClose.Checked = configh.MenuAutoClose;
                Page2.Controls.Add(cbMenuAutoClose);

                Page2.Controls.Add(TBElements.SettingsBreak());

                Page2.Controls.Add(TBElements.SettingsIndent());

                cbMenuAutoCloseNotSelected = new CheckBox();
                cbMenuAutoCloseNotSelected.Text = res.RS("MenuAutoCloseNotSelected");
                cbMenuAutoCloseNotSelected.Checked = configh.MenuAutoCloseNotSelected;
                Page2.Controls.Add(cbMenuAutoCloseNotSelected);

                Page2.Controls.Add(TBElements.SettingsBreak());

                Page2.Controls.Add(TBElements.SettingsIndent());
                Page2.Controls.Add(TBElements.SettingsIndent());

                cbMenuAutoCloseNotSelectedReselect = new CheckBox();
                cbMenuAutoCloseNotSelectedReselect.Text = res.RS("MenuAutoCloseNotSelectedReselect");
                cbMenuAutoCloseNotSelectedReselect.Checked = configh.MenuAutoCloseNotSelectedReselect;
                Page2.Controls.Add(cbMenuAutoCloseNotSelectedReselect);

                Page2.Controls.Add(TBElements.SettingsBreak());

                cbMenuInstanceClose = new CheckBox();
                cbMenuInstanceClose.Text = res.RS("MenuInstanceClose");
                cbMenuInstanceClose.Checked = configh.MenuInstanceClose;
                Page2.Controls.Add(cbMenuInstanceClose);

                Page2.Controls.Add(TBElements.SettingsBreak());

                cbMenuSelectFirst = new CheckBox();
                cbMenuSelectFirst.Text = res.RS("MenuSelectFirst");
                cbMenuSelectFirst.Checked = configh.MenuSelectFirst;
                Page2.Controls.Add(cbMenuSelectFirst);

                Page2.Controls.Add(TBElements.SettingsBreak());

                cbMenuSetContentHeight = new CheckBox();
                cbMenuSetContentHeight.Text = res.RS("MenuSetContentHeight");
                cbMenuSetContentHeight.Checked = configh.MenuSetContentHeight;
                Page2.Controls.Add(cbMenuSetContentHeight);

                Page2.Controls.Add(TBElements.SettingsEndEntry());

                //################################################################################
                //$# Open Windows    

                Page2.Controls.Add(TBElements.SettingsStartEntry(res.RS("OpenLinks")));

                // Open-window options are listed in the order "1", "3", "2", so the list order
                // differs from the numeric order. Only the value is stored.
                lbOpenWindow = new DropDownList();
                lbOpenWindow.Items.Add(new ListItem(res.RS("OpenLinksSame"), "1"));
                lbOpenWindow.Items.Add(new ListItem(res.RS("OpenLinksSamePostback"), "3"));
                lbOpenWindow.Items.Add(new ListItem(res.RS("OpenLinksNew"), "2"));
                lbOpenWindow.SelectedValue = configh.OpenWindow.ToString();
                Page2.Controls.Add(lbOpenWindow);

                Page2.Controls.Add(TBElements.SettingsEndEntry());

                Page2.Controls.Add(TBElements.SettingsStartEntry(res.RS("NameNewWindow")));

                // Window name used together with the open-window setting. It is saved from Value
                // as typed.
                txOpenWindowName = new HtmlInputText();
                txOpenWindowName.Attributes.Add("class", "ms-input");
                txOpenWindowName.Attributes.Add("size", "40");
                txOpenWindowName.Value = configh.OpenWindowName;
                Page2.Controls.Add(txOpenWindowName);

                Page2.Controls.Add(TBElements.SettingsEndEntry());

                //################################################################################
                //$# ShowLines / Others    

                Page2.Controls.Add(TBElements.SettingsStartEntry(res.RS("OtherVisualOptions")));

                // Visual options. Auto-expand-to-web has "expand selected" and "hide upper"
                // indented under it, and "hide same" is indented twice.
                cbSortAllAlpha = new CheckBox();
                cbSortAllAlpha.Text = res.RS("SortAllAlpha");
                cbSortAllAlpha.Checked = configh.SortAllAlpha;
                Page2.Controls.Add(cbSortAllAlpha);

                Page2.Controls.Add(TBElements.SettingsBreak());

                cbAutoExpandToWeb = new CheckBox();
                cbAutoExpandToWeb.Text = res.RS("AutoExpandToWeb");
                cbAutoExpandToWeb.Checked = configh.AutoExpandToWeb;
                Page2.Controls.Add(cbAutoExpandToWeb);

                Page2.Controls.Add(TBElements.SettingsBreak());

                Page2.Controls.Add(TBElements.SettingsIndent());

                cbExpandSelected = new CheckBox();
                cbExpandSelected.Text = res.RS("ExpandSelected");
                cbExpandSelected.Checked = configh.ExpandSelected;
                Page2.Controls.Add(cbExpandSelected);

                Page2.Controls.Add(TBElements.SettingsBreak());

                Page2.Controls.Add(TBElements.SettingsIndent());

                cbHideUpper = new CheckBox();
                cbHideUpper.Text = res.RS("HideUpper");
                cbHideUpper.Checked = configh.HideUpper;
                Page2.Controls.Add(cbHideUpper);

                Page2.Controls.Add(TBElements.SettingsBreak());

                Page2.Controls.Add(TBElements.SettingsIndent());
                Page2.Controls.Add(TBElements.SettingsIndent());

                cbHideSame = new CheckBox();
                cbHideSame.Text = res.RS("HideSame");
                cbHideSame.Checked = configh.HideSame;
                Page2.Controls.Add(cbHideSame);

                Page2.Controls.Add(TBElements.SettingsBreak());

                // Icon options. The check box shares a line with the level and direction
                // drop-downs, and the web and document icon boxes are indented under it.
                cbShowIcons = new CheckBox();
                cbShowIcons.Text = res.RS("ShowIcons");
                cbShowIcons.Checked = configh.ShowIcons;
                Page2.Controls.Add(cbShowIcons);

                lbShowIconsLevel = new DropDownList();
                lbShowIconsLevel.Items.Add(new ListItem("0", "0"));
                lbShowIconsLevel.Items.Add(new ListItem("1", "1"));
                lbShowIconsLevel.Items.Add(new ListItem("2", "2"));
                lbShowIconsLevel.Items.Add(new ListItem("3", "3"));
                lbShowIconsLevel.Items.Add(new ListItem("4", "4"));
                lbShowIconsLevel.Items.Add(new ListItem("5", "5"));
                lbShowIconsLevel.SelectedValue = configh.ShowIconsLevel.ToString();
                Page2.Controls.Add(lbShowIconsLevel);

                Page2.Controls.Add(TBElements.SettingsSpace());

                // Direction for the icon level: "0" down, "1" up. SaveTheProperties converts it to
                // an integer.
                lbShowIconsLevelDownUp = new DropDownList();
                lbShowIconsLevelDownUp.Items.Add(new ListItem(res.RS("Down"), "0"));
                lbShowIconsLevelDownUp.Items.Add(new ListItem(res.RS("Up"), "1"));
                lbShowIconsLevelDownUp.SelectedValue = configh.ShowIconsLevelDownUp.ToString();
                Page2.Controls.Add(lbShowIconsLevelDownUp);

                Page2.Controls.Add(TBElements.SettingsBreak());

                Page2.Controls.Add(TBElements.SettingsIndent());

                cbShowIconsWeb = new CheckBox();
                cbShowIconsWeb.Text = res.RS("ShowIconsWeb");
                cbShowIconsWeb.Checked = configh.ShowIconsWeb;
                Page2.Controls.Add(cbShowIconsWeb);

                Page2.Controls.Add(TBElements.SettingsBreak());

                Page2.Controls.Add(TBElements.SettingsIndent());

                cbShowIconsDoc = new CheckBox();
                cbShowIconsDoc.Text = res.RS("ShowIconsDoc");
                cbShowIconsDoc.Checked = configh.ShowIconsDoc;
                Page2.Controls.Add(cbShowIconsDoc);

                Page2.Controls.Add(TBElements.SettingsBreak());

                // The remaining visual check boxes each sit on their own line and are copied
                // straight to configh on save.
                cbShowHTML = new CheckBox();
                cbShowHTML.Text = res.RS("ShowHTML");
                cbShowHTML.Checked = configh.ShowHTML;
                Page2.Controls.Add(cbShowHTML);

                Page2.Controls.Add(TBElements.SettingsBreak());

                cbShowDescription = new CheckBox();
                cbShowDescription.Text = res.RS("ShowDescription");
                cbShowDescription.Checked = configh.ShowDescription;
                Page2.Controls.Add(cbShowDescription);

                Page2.Controls.Add(TBElements.SettingsBreak());

                cbShowFileAsItem = new CheckBox();
                cbShowFileAsItem.Text = res.RS("ShowFileAsItem");
                cbShowFileAsItem.Checked = configh.ShowFileAsItem;
                Page2.Controls.Add(cbShowFileAsItem);

                Page2.Controls.Add(TBElements.SettingsBreak());

                cbShowFolderAsItem = new CheckBox();
                cbShowFolderAsItem.Text = res.RS("ShowFolderAsItem");
                cbShowFolderAsItem.Checked = configh.ShowFolderAsItem;
                Page2.Controls.Add(cbShowFolderAsItem);

                Page2.Controls.Add(TBElements.SettingsBreak());

                cbPopupToolbar = new CheckBox();
                cbPopupToolbar.Text = res.RS("PopupToolbar");
                cbPopupToolbar.Checked = configh.PopupToolbar;
                Page2.Controls.Add(cbPopupToolbar);

                Page2.Controls.Add(TBElements.SettingsBreak());

                cbHideToolbar = new CheckBox();
                cbHideToolbar.Text = res.RS("HideToolbar");
                cbHideToolbar.Checked = configh.HideToolbar;
                Page2.Controls.Add(cbHideToolbar);

                Page2.Controls.Add(TBElements.SettingsBreak());

                cbNoAjaxLoader = new CheckBox();
                cbNoAjaxLoader.Text = res.RS("NoAjaxLoader");
                cbNoAjaxLoader.Checked = configh.NoAjaxLoader;
                Page2.Controls.Add(cbNoAjaxLoader);

                Page2.Controls.Add(TBElements.SettingsEndEntry());

                Page2.Controls.Add(TBElements.SettingsEndCtrl());
                Page2.Controls.Add(TBElements.SettingsLine(true));

                //################################################################################
                //$# Filter

                Page2.Controls.Add(TBElements.SettingsStartDesc());
                Page2.Controls.Add(TBElements.SettingsDesc(res.RS("FilterTitle"), res.RS("FilterText")));
                Page2.Controls.Add(TBElements.SettingsStartCtrl());

                // List Options
                cbShowListChildren = new CheckBox();
                // The node filter controls are created here but added to Page2 further down, in
                // display order. Creating them separately from their placement means each group's
                // check box, level and direction can be set up together.
                cbShowListChildren.Text = res.RS("Lists");
                cbShowListChildren.Checked = configh.ShowListChildren;

                lbShowListLevel = new DropDownList();
                lbShowListLevel.Items.Add(new ListItem("0", "0"));
                lbShowListLevel.Items.Add(new ListItem("1", "1"));
                lbShowListLevel.Items.Add(new ListItem("2", "2"));
                lbShowListLevel.Items.Add(new ListItem("3", "3"));
                lbShowListLevel.Items.Add(new ListItem("4", "4"));
                lbShowListLevel.Items.Add(new ListItem("5", "5"));
                lbShowListLevel.SelectedValue = configh.ShowListLevel.ToString();

                lbShowListLevelDownUp = new DropDownList();
                lbShowListLevelDownUp.Items.Add(new ListItem(res.RS("Down"), "0"));
                lbShowListLevelDownUp.Items.Add(new ListItem(res.RS("Up"), "1"));
                lbShowListLevelDownUp.SelectedValue = configh.ShowListLevelDownUp.ToString();

                // Item Options
                cbShowItemChildren = new CheckBox();
                cbShowItemChildren.Text = res.RS("Items");
                cbShowItemChildren.Checked = configh.ShowItemChildren;

                // Web Options
                cbShowWebChildren = new CheckBox();
                cbShowWebChildren.Text = res.RS("Websites");
                cbShowWebChildren.Checked = configh.ShowWebChildren;

                lbShowWebLevel = new DropDownList();
                lbShowWebLevel.Items.Add(new ListItem("0", "0"));
                lbShowWebLevel.Items.Add(new ListItem("1", "1"));
                lbShowWebLevel.Items.Add(new ListItem("2", "2"));
                lbShowWebLevel.Items.Add(new ListItem("3", "3"));
                lbShowWebLevel.Items.Add(new ListItem("4", "4"));
                lbShowWebLevel.Items.Add(new ListItem("5", "5"));
                lbShowWebLevel.SelectedValue = configh.ShowWebLevel.ToString();

                lbShowWebLevelDownUp = new DropDownList();
                lbShowWebLevelDownUp.Items.Add(new ListItem(res.RS("Down"), "0"));
                lbShowWebLevelDownUp.Items.Add(new ListItem(res.RS("Up"), "1"));
                lbShowWebLevelDownUp.SelectedValue = configh.ShowWebLevelDownUp.ToString();

                // Document Library Options
                cbShowDocLibChildren = new CheckBox();
                cbShowDocLibChildren.Text = res.RS("DocumentLibraries");
                cbShowDocLibChildren.Checked = configh.ShowDocLibChildren;

                lbShowDocLevel = new DropDownList();
                lbShowDocLevel.Items.Add(new ListItem("0", "0"));
                lbShowDocLevel.Items.Add(new ListItem("1", "1"));
                lbShowDocLevel.Items.Add(new ListItem("2", "2"));
                lbShowDocLevel.Items.Add(new ListItem("3", "3"));
                lbShowDocLevel.Items.Add(new ListItem("4", "4"));
                lbShowDocLevel.Items.Add(new ListItem("5", "5"));
                lbShowDocLevel.SelectedValue = configh.ShowDocLevel.ToString();

                lbShowDocLevelDownUp = new DropDownList();
                lbShowDocLevelDownUp.Items.Add(new ListItem(res.RS("Down"), "0"));
                lbShowDocLevelDownUp.Items.Add(new ListItem(res.RS("Up"), "1"));
                lbShowDocLevelDownUp.SelectedValue = configh.ShowDocLevelDownUp.ToString();

                cbShowFileChildren = new CheckBox();
                cbShowFileChildren.Text = res.RS("Files");
                cbShowFileChildren.Checked = configh.ShowFileChildren;

                cbShowFolderChildren = new CheckBox();
                cbShowFolderChildren.Text = res.RS("Folders");
                cbShowFolderChildren.Checked = configh.ShowFolderChildren;

                cbHideEmptyFolders = new CheckBox();
                cbHideEmptyFolders.Text = res.RS("HideEmptyFolders");
                cbHideEmptyFolders.Checked = configh.HideEmptyFolders;

                // Global Navigation Options
                cbShowGlobalNav = new CheckBox();
                cbShowGlobalNav.Text = res.RS("GlobalNav");
                cbShowGlobalNav.Checked = configh.ShowGlobalNav;

                lbShowGlobalNavLevel = new DropDownList();
                lbShowGlobalNavLevel.Items.Add(new ListItem("0", "0"));
                lbShowGlobalNavLevel.Items.Add(new ListItem("1", "1"));
                lbShowGlobalNavLevel.Items.Add(new ListItem("2", "2"));
                lbShowGlobalNavLevel.Items.Add(new ListItem("3", "3"));
                lbShowGlobalNavLevel.Items.Add(new ListItem("4", "4"));
                lbShowGlobalNavLevel.Items.Add(new ListItem("5", "5"));
                lbShowGlobalNavLevel.SelectedValue = configh.ShowGlobalNavLevel.ToString();

                lbShowGlobalNavDownUp = new DropDownList();
                lbShowGlobalNavDownUp.Items.Add(new ListItem(res.RS("Down"), "0"));
                lbShowGlobalNavDownUp.Items.Add(new ListItem(res.RS("Up"), "1"));
                lbShowGlobalNavDownUp.SelectedValue = configh.ShowGlobalNavDownUp.ToString();

                // Quick Navigation Options
                cbShowQuickNav = new CheckBox();
                cbShowQuickNav.Text = res.RS("QuickNav");
                cbShowQuickNav.Checked = configh.ShowQuickNav;

                lbShowQuickNavLevel = new DropDownList();
                lbShowQuickNavLevel.Items.Add(new ListItem("0", "0"));
                lbShowQuickNavLevel.Items.Add(new ListItem("1", "1"));
                lbShowQuickNavLevel.Items.Add(new ListItem("2", "2"));
                lbShowQuickNavLevel.Items.Add(new ListItem("3", "3"));
                lbShowQuickNavLevel.Items.Add(new ListItem("4", "4"));
                lbShowQuickNavLevel.Items.Add(new ListItem("5", "5"));
                lbShowQuickNavLevel.SelectedValue = configh.ShowQuickNavLevel.ToString();

                lbShowQuickNavDownUp = new DropDownList();
                lbShowQuickNavDownUp.Items.Add(new ListItem(res.RS("Down"), "0"));
                lbShowQuickNavDownUp.Items.Add(new ListItem(res.RS("Up"), "1"));
                lbShowQuickNavDownUp.SelectedValue = configh.ShowQuickNavDownUp.ToString();

                // Placement in display order: lists, items, document libraries, files, folders,
                // empty-folder hiding, webs, global navigation, quick navigation. The indents nest
                // items under lists, files under document libraries and empty-folder hiding under
                // folders.
                Page2.Controls.Add(TBElements.SettingsStartEntry(res.RS("ShowNodes")));

                Page2.Controls.Add(cbShowListChildren);
                Page2.Controls.Add(lbShowListLevel);
                Page2.Controls.Add(TBElements.SettingsSpace());
                Page2.Controls.Add(lbShowListLevelDownUp);
                Page2.Controls.Add(TBElements.SettingsBreak());
                Page2.Controls.Add(TBElements.SettingsIndent());

                Page2.Controls.Add(cbShowItemChildren);
                Page2.Controls.Add(TBElements.SettingsBreak());

                Page2.Controls.Add(cbShowDocLibChildren);
                Page2.Controls.Add(lbShowDocLevel);
                Page2.Controls.Add(TBElements.SettingsSpace());
                Page2.Controls.Add(lbShowDocLevelDownUp);
                Page2.Controls.Add(TBElements.SettingsBreak());
                Page2.Controls.Add(TBElements.SettingsIndent());

                Page2.Controls.Add(cbShowFileChildren);
                Page2.Controls.Add(TBElements.SettingsBreak());

                Page2.Controls.Add(cbShowFolderChildren);
                Page2.Controls.Add(TBElements.SettingsBreak());
                Page2.Controls.Add(TBElements.SettingsIndent());

                Page2.Controls.Add(cbHideEmptyFolders);
                Page2.Controls.Add(TBElements.SettingsBreak());

                Page2.Controls.Add(cbShowWebChildren);
                Page2.Controls.Add(lbShowWebLevel);
                Page2.Controls.Add(TBElements.SettingsSpace());
                Page2.Controls.Add(lbShowWebLevelDownUp);
                Page2.Controls.Add(TBElements.SettingsBreak());

                Page2.Controls.Add(cbShowGlobalNav);
                Page2.Controls.Add(lbShowGlobalNavLevel);
                Page2.Controls.Add(TBElements.SettingsSpace());
                Page2.Controls.Add(lbShowGlobalNavDownUp);
                Page2.Controls.Add(TBElements.SettingsBreak());

                Page2.Controls.Add(cbShowQuickNav);
                Page2.Controls.Add(lbShowQuickNavLevel);
                Page2.Controls.Add(TBElements.SettingsSpace());
                Page2.Controls.Add(lbShowQuickNavDownUp);

                Page2.Controls.Add(TBElements.SettingsEndEntry());

                //################################################################################
                //$# Exclude Filter

                Page2.Controls.Add(TBElements.SettingsStartEntry(res.RS("ExcludeFilter")));

                // Exclude filter as a 25-column, 3-row text area, filled from and saved to configh
                // unchanged.
                txExcludeFilter = new HtmlTextArea();
                txExcludeFilter.Attributes.Add("class", "ms-input");
                txExcludeFilter.Cols = 25;
                txExcludeFilter.Rows = 3;
                txExcludeFilter.Value = configh.ExcludeFilter;
                Page2.Controls.Add(txExcludeFilter);

                Page2.Controls.Add(TBElements.SettingsEndEntry());

                //################################################################################
                //$# Exclude Filter URL

                Page2.Controls.Add(TBElements.SettingsStartEntry(res.RS("ExcludeFilterURL")));

                // URL exclude filter, with the same size and handling as the text filter above.
                txExcludeFilterURL = new HtmlTextArea();
                txExcludeFilterURL.Attributes.Add("class", "ms-input");
                txExcludeFilterURL.Cols = 25;
                txExcludeFilterURL.Rows = 3;
                txExcludeFilterURL.Value = configh.ExcludeFilterURL;
                Page2.Controls.Add(txExcludeFilterURL);

                Page2.Controls.Add(TBElements.SettingsEndEntry());

                //################################################################################
                //$# Settings End Divider (Start)

                Page2.Controls.Add(TBElements.SettingsEndCtrl());
                Page2.Controls.Add(TBElements.SettingsLine(true));

                //################################################################################

                Page2.Controls.Add(TBElements.SettingsEnd());

                //################################################################################
                //$# Styles

                Page3.Controls.Add(TBElements.SettingsStart());
                Page3.Controls.Add(TBElements.SettingsLine(true));


                //################################################################################
                //$# Settings Start Divider

                Page3.Controls.Add(TBElements.SettingsStartDesc());
                Page3.Controls.Add(TBElements.SettingsDesc(res.RS("StylesTitle"), res.RS("StylesText")));
                Page3.Controls.Add(TBElements.SettingsStartCtrl());

                Page3.Controls.Add(TBElements.SettingsStartEntry(res.RS("StylesDefault")));

                // Page3 holds the style options: the two style-disabling check boxes, the tree
                // line option and the outer area CSS.
                cbDisableDefaultStyles = new CheckBox();
                cbDisableDefaultStyles.Text = res.RS("DisableDefaultStyles");
                cbDisableDefaultStyles.Checked = configh.DisableDefaultStyles;
                Page3.Controls.Add(cbDisableDefaultStyles);

                Page3.Controls.Add(TBElements.SettingsBreak());

                cbDisableSharePointStyles = new CheckBox();
                cbDisableSharePointStyles.Text = res.RS("DisableSharePointStyles");
                cbDisableSharePointStyles.Checked = configh.DisableSharePointStyles;
                Page3.Controls.Add(cbDisableSharePointStyles);

                Page3.Controls.Add(TBElements.SettingsEndEntry());

                //################################################################################
                //$# ShowLines / Others 

                Page3.Controls.Add(TBElements.SettingsStartEntry(res.RS("ExpColSymbols")));

                // The tree line check box sits on Page3 even though the field list groups it with
                // the view settings. It is still saved with the others in SaveTheProperties.
                cbShowLines = new CheckBox();
                cbShowLines.Text = res.RS("ShowLines");
                cbShowLines.Checked = configh.ShowLines;
                Page3.Controls.Add(cbShowLines);

                Page3.Controls.Add(TBElements.SettingsEndEntry());

                //################################################################################
                //$# Outer Area CSS

                Page3.Controls.Add(TBElements.SettingsStartEntry(res.RS("StylesOuterArea")));

                // Multi-line CSS box stretched to the full width. It is read back through Text,
                // unlike the HtmlInputText fields, which use Value.
                txStylesOuterArea = new InputFormTextBox();
                txStylesOuterArea.Attributes.Add("class", "ms-input");
                txStylesOuterArea.TextMode = TextBoxMode.MultiLine;
                txStylesOuterArea.Wrap = false;
                txStylesOuterArea.Width = Unit.Percentage(100);
                txStylesOuterArea.Height = Unit.Pixel(32);
                txStylesOuterArea.Text = configh.StylesOuterArea;
                Page3.Controls.Add(txStylesOuterArea);

                Page3.Controls.Add(TBElements.SettingsEndEntry());

                //################################################################################
                //$# Settings Start Divider (Start)

                Page3.Controls.Add(TBElements.SettingsEndCtrl());
                Page3.Controls.Add(TBElements.SettingsLine(true));

                //################################################################################

                Page3.Controls.Add(TBElements.SettingsEnd());

                //################################################################################
                //$# Admin

                Page4.Controls.Add(TBElements.SettingsStart());
                Page4.Controls.Add(TBElements.SettingsLine(true));

                Page4.Controls.Add(TBElements.SettingsStartDesc());
                Page4.Controls.Add(TBElements.SettingsDesc(res.RS("ElevatedViewTitle"), res.RS("ElevatedViewText")));
                Page4.Controls.Add(TBElements.SettingsStartCtrl());

                Page4.Controls.Add(TBElements.SettingsStartEntry(res.RS("ElevatedViewHeader")));

                // Page4 holds the administrative options: the elevated view check box and the
                // three rights drop-downs.
                cbElevatedView = new CheckBox();
                cbElevatedView.Text = res.RS("ElevatedView");
                cbElevatedView.Checked = configh.ElevatedView;
                Page4.Controls.Add(cbElevatedView);

                Page4.Controls.Add(TBElements.SettingsEndEntry());

                Page4.Controls.Add(TBElements.SettingsEndCtrl());
                Page4.Controls.Add(TBElements.SettingsLine(true));

                Page4.Controls.Add(TBElements.SettingsStartDesc());
                Page4.Controls.Add(TBElements.SettingsDesc(res.RS("RightsTitle"), res.RS("RightsText")));
                Page4.Controls.Add(TBElements.SettingsStartCtrl());

                Page4.Controls.Add(TBElements.SettingsStartEntry(res.RS("RightsConfig")));

                // Rights options "1" to "3". The same three labels are reused for the
                // configuration, filter and sort rights.
                lbAllowConfig = new DropDownList();
                lbAllowConfig.Items.Add(new ListItem(res.RS("RightAdmin"), "1"));
                lbAllowConfig.Items.Add(new ListItem(res.RS("RightChange"), "2"));
                lbAllowConfig.Items.Add(new ListItem(res.RS("RightRead"), "3"));
                lbAllowConfig.SelectedValue = configh.AllowConfig.ToString();
                Page4.Controls.Add(lbAllowConfig);

                Page4.Controls.Add(TBElements.SettingsEndEntry());

                Page4.Controls.Add(TBElements.SettingsStartEntry(res.RS("RightsFilter")));

                lbAllowFilter = new DropDownList();
                lbAllowFilter.Items.Add(new ListItem(res.RS("RightAdmin"), "1"));
                lbAllowFilter.Items.Add(new ListItem(res.RS("RightChange"), "2"));
                lbAllowFilter.Items.Add(new ListItem(res.RS("RightRead"), "3"));
                lbAllowFilter.SelectedValue = configh.AllowFilter.ToString();
                Page4.Controls.Add(lbAllowFilter);

                Page4.Controls.Add(TBElements.SettingsEndEntry());

                Page4.Controls.Add(TBElements.SettingsStartEntry(res.RS("RightsSort")));

                lbAllowSort = new DropDownList();
                lbAllowSort.Items.Add(new ListItem(res.RS("RightAdmin"), "1"));
                lbAllowSort.Items.Add(new ListItem(res.RS("RightChange"), "2"));
                lbAllowSort.Items.Add(new ListItem(res.RS("RightRead"), "3"));
                lbAllowSort.SelectedValue = configh.AllowSort.ToString();
                Page4.Controls.Add(lbAllowSort);

                Page4.Controls.Add(TBElements.SettingsEndEntry());

                Page4.Controls.Add(TBElements.SettingsEndCtrl());
                Page4.Controls.Add(TBElements.SettingsLine(true));

                //################################################################################

                Page4.Controls.Add(TBElements.SettingsEnd());
                
                //################################################################################
                //$# Embed

                Page5.Controls.Add(TBElements.SettingsStart());
                // Page5 shows embed and diagnostic text only. Nothing on this page is saved.
                Page5.Controls.Add(TBElements.SettingsLine(true));

                Page5.Controls.Add(TBElements.SettingsStartDesc());
                Page5.Controls.Add(TBElements.SettingsDesc(res.RS("EmbedTitle"), res.RS("EmbedText")));
                Page5.Controls.Add(TBElements.SettingsStartCtrl());

                Page5.Controls.Add(TBElements.SettingsStartEntry(res.RS("EmbedCode")));

                // Local control, not a field, so SaveTheProperties never reads it.
                InputFormTextBox txCode = new InputFormTextBox();
                txCode.Attributes.Add("class", "ms-input");
                txCode.TextMode = TextBoxMode.MultiLine;
                txCode.Wrap = false;
                txCode.Width = Unit.Percentage(100);
                txCode.Height = Unit.Pixel(33);
                // Read-only, so the text is there to be copied and any change to it is ignored.
                txCode.ReadOnly = true;

                // Static + GUID creation
                string strFrameID = "a" + System.Guid.NewGuid().ToString(); // FIX FOR NUMBER AS FIRST CHAR

                // URL Definitions
                string strSPSite = SPControl.GetContextWeb(this.Context).Url;
                string strBasis = strSPSite + "/_layouts/15/jalneraNav";

                // The text holds the web part ID, an iframe embed snippet, a JSONP request sample
                // against the tree view service, the configuration returned by
                // GetConfigJSON(true), assembly and version information, and the license level.
                // The JSON reflects configh at build time, so unsaved edits do not appear until
                // the dialog is saved and reopened, as the first line of the text says. The frame
                // ID changes on every build.
                txCode.Text = "\r\n" +
                              "IMPORTANT: Save and reopen to get latest changes!\r\n\r\n" +
                              "---------------------------------------------\r\n" +
                              "Web Part ID:\r\n" +
                              "---------------------------------------------\r\n" +
                              WpID + "\r\n\r\n" +
                              "---------------------------------------------\r\n" +
                              "IFrame Embed Code:\r\n" +
                              "---------------------------------------------\r\n" +
                              "<div id='" + strFrameID + "'></div>\r\n" +
                              "<script src='" + strBasis + "/ajaxload.ashx?cmd=core' type='text/javascript'></script>\r\n" +
                              "<script language='JavaScript' type='text/javascript'> \r\n" +
                              "mrnavembed.createFrame({\r\n" +
                              "    placeid:'" + strFrameID + "',\r\n" +
                              "    frameurl:'" + strBasis + "/ajaxload.ashx',\r\n" +
                              "    wpid:'" + WpID + "',\r\n" +
                              "    width:'200px',\r\n" +
                              "    height:'200px'\r\n" +
                              "});\r\n" +
                              "</script>\r\n" +
                              "\r\n" +
                              "---------------------------------------------\r\n" +
                              "Plain jQuery JSONP AJAX request:\r\n" +
                              "---------------------------------------------\r\n" +
                              "$.ajax( {\r\n" +
                              "    url: '" + strSPSite + "/_vti_bin/jalneraNav/TreeViewService.svc/JNodes?callback=?', // ?callback=? for JSONP | ?mode=json for JSON\r\n" +
                              "    dataType: 'json',\r\n" +
                              "    data: {\r\n" +
                              "        id: '" + WpID + "',\r\n" +
                              "        node: '0',\r\n" +
                              "        cururl: '" + strSPSite + "',\r\n" +
                              "        filterselect: false,\r\n" +
                              "        startindex: 0,\r\n" +
                              "        maxitems: -1,\r\n" +
                              "        config: ''\r\n" +
                              "    },\r\n" +
                              "    success: function(data) {\r\n" +
                              "\t    alert(data[0].B);\r\n" +
                              "    }\r\n" +
                              "});\r\n" +
                              "\r\n" +
                              "---------------------------------------------\r\n" +
                              "JSON Configuration Object:\r\n" +
                              "---------------------------------------------\r\n" +
                              configh.GetConfigJSON(true) + "\r\n\r\n" +
                              "---------------------------------------------\r\n" +
                              "Application Information:\r\n" +
                              "---------------------------------------------\r\n" +
                              "Assembly: " + Static.applicationversion + "\r\n" +
                              "Version: " + Static.version + "\r\n\r\n" +

                              "---------------------------------------------\r\n" +
                              "License:\r\n" +
                              "---------------------------------------------\r\n" +
                              "Version: " + (Static.ValidLicense ? "Enterprise" : "Evaluation") + "\r\n\r\n";
                // Added last, after the whole text has been assembled, so the box renders
                // complete.
                Page5.Controls.Add(txCode);

                Page5.Controls.Add(TBElements.SettingsEndEntry());

                Page5.Controls.Add(TBElements.SettingsEndCtrl());
                Page5.Controls.Add(TBElements.SettingsLine(true));

                //################################################################################

                Page5.Controls.Add(TBElements.SettingsEnd());


            // Ajax only start
            if (!IsPostBack)
                SetSettingsControls();
        }


        /// <summary>
        /// Copies every stored setting from configh into the controls already built by
        /// CreateTheSettingsControls. It runs on the first request and after a context change. It
        /// writes controls only; nothing is stored until SaveTheProperties runs.
        /// </summary>
        protected void SetSettingsControls()
        {
                // Each drop-down value taken from configh is expected to match one of that
                // drop-down's option values.
                lbContext.SelectedValue = configh.Context;

                lbMode.SelectedValue = configh.Mode;
                cbShowCollectionURL.Checked = configh.ShowCollectionURL;
                cbShowCollectionURLApp.Checked = configh.ShowCollectionURLApp;
                // A site collection found by lookup is not among the options yet
                if (lbRootCollection.Items.FindByValue(configh.RootCollection) == null)
                    lbRootCollection.Items.Add(new ListItem(configh.RootCollection, configh.RootCollection));
                lbRootCollection.SelectedValue = configh.RootCollection;
                // Order matters here: the collection is selected first, then the web options are
                // rebuilt and the stored web selected, then the list options are rebuilt. Each
                // rebuild reads the selection of the drop-down above it, and true makes it
                // re-select the stored value.
                SetRootWebOptions(true);
                cbShowTopWeb.Checked = configh.ShowTopWeb;
                SetRootListOptions(true);
                txRootListName.Value = configh.RootListName;
                cbShowTopList.Checked = configh.ShowTopList;

                txViewName.Value = configh.ViewName;

                // Visibility is set again here because lbMode has only now received the stored
                // mode.
                _place_single.Visible = lbMode.SelectedValue == "0";
                _place_multiple.Visible = !_place_single.Visible;

                // Integer settings are selected through their decimal text. For example,
                // RenderMode 2 selects the menu option "2".
                lbRenderMode.SelectedValue = Convert.ToString(configh.RenderMode);
                lbIntegration.SelectedValue = Convert.ToString(configh.Integration);

                txTopNode.Value = configh.TopNode;
                txTopNodeDescription.Value = configh.TopNodeDescription;
                cbTopNodeClosed.Checked = configh.TopNodeClosed;

                lbMaxDataBindDepth.SelectedValue = Convert.ToString(configh.MaxDataBindDepth);
                lbExpandDepth.SelectedValue = Convert.ToString(configh.ExpandDepth);

                lbOpenWindow.SelectedValue = Convert.ToString(configh.OpenWindow);
                cbLinkFileOnly.Checked = configh.LinkFileOnly;
                cbClickOpenOnly.Checked = configh.ClickOpenOnly;
                cbClientSideSelect.Checked = configh.ClientSideSelect;
                cbClientSideSelectPath.Checked = configh.ClientSideSelectPath;
                cbHoverOpen.Checked = configh.HoverOpen;
                cbCloseOnOpen.Checked = configh.CloseOnOpen;
                cbMenuAutoOpen.Checked = configh.MenuAutoOpen;
                cbMenuAutoClose.Checked = configh.MenuAutoClose;
                cbMenuAutoCloseNotSelected.Checked = configh.MenuAutoCloseNotSelected;
                cbMenuAutoCloseNotSelectedReselect.Checked = configh.MenuAutoCloseNotSelectedReselect;
                cbMenuInstanceClose.Checked = configh.MenuInstanceClose;
                cbMenuSelectFirst.Checked = configh.MenuSelectFirst;
                cbMenuSetContentHeight.Checked = configh.MenuSetContentHeight;
                txOpenWindowName.Value = configh.OpenWindowName;

                cbSortAllAlpha.Checked = configh.SortAllAlpha;
                cbAutoExpandToWeb.Checked = configh.AutoExpandToWeb;
                cbExpandSelected.Checked = configh.ExpandSelected;
                cbHideUpper.Checked = configh.HideUpper;
                cbHideSame.Checked = configh.HideSame;
                // The tree line check box lives on Page3 but is refilled here together with the
                // other visual options.
                cbShowLines.Checked = configh.ShowLines;

                cbShowIcons.Checked = configh.ShowIcons;
                lbShowIconsLevel.SelectedValue = configh.ShowIconsLevel.ToString();
                lbShowIconsLevelDownUp.SelectedValue = configh.ShowIconsLevelDownUp.ToString();
                cbShowIconsWeb.Checked = configh.ShowIconsWeb;
                cbShowIconsDoc.Checked = configh.ShowIconsDoc;

                cbShowHTML.Checked = configh.ShowHTML;
                cbShowDescription.Checked = configh.ShowDescription;
                cbShowFileAsItem.Checked = configh.ShowFileAsItem;
                cbShowFolderAsItem.Checked = configh.ShowFolderAsItem;
                cbPopupToolbar.Checked = configh.PopupToolbar;
                cbHideToolbar.Checked = configh.HideToolbar;

                cbNoAjaxLoader.Checked = configh.NoAjaxLoader;

                cbShowListChildren.Checked = configh.ShowListChildren;
                lbShowListLevel.SelectedValue = configh.ShowListLevel.ToString();
                lbShowListLevelDownUp.SelectedValue = configh.ShowListLevelDownUp.ToString();
                cbShowItemChildren.Checked = configh.ShowItemChildren;
                cbShowWebChildren.Checked = configh.ShowWebChildren;
                lbShowWebLevel.SelectedValue = configh.ShowWebLevel.ToString();
                lbShowWebLevelDownUp.SelectedValue = configh.ShowWebLevelDownUp.ToString();
                cbShowDocLibChildren.Checked = configh.ShowDocLibChildren;
                lbShowDocLevel.SelectedValue = configh.ShowDocLevel.ToString();
                lbShowDocLevelDownUp.SelectedValue = configh.ShowDocLevelDownUp.ToString();
                cbShowFileChildren.Checked = configh.ShowFileChildren;
                cbShowFolderChildren.Checked = configh.ShowFolderChildren;
                cbHideEmptyFolders.Checked = configh.HideEmptyFolders;
                cbShowGlobalNav.Checked = configh.ShowGlobalNav;
                lbShowGlobalNavLevel.SelectedValue = configh.ShowGlobalNavLevel.ToString();
                lbShowGlobalNavDownUp.SelectedValue = configh.ShowGlobalNavDownUp.ToString();
                cbShowQuickNav.Checked = configh.ShowQuickNav;
                lbShowQuickNavLevel.SelectedValue = configh.ShowQuickNavLevel.ToString();
                lbShowQuickNavDownUp.SelectedValue = configh.ShowQuickNavDownUp.ToString();

                txExcludeFilter.Value = configh.ExcludeFilter;
                txExcludeFilterURL.Value = configh.ExcludeFilterURL;

                // The state, filter and sort modes are refilled from their stored integers, "0" to
                // "4".
                lbStateSave.SelectedValue = Convert.ToString(configh.StateSave);
                cbStateReadonly.Checked = configh.StateReadonly;
                lbFilterSave.SelectedValue = Convert.ToString(configh.FilterSave);
                cbFilterReadonly.Checked = configh.FilterReadonly;
                lbSortSave.SelectedValue = Convert.ToString(configh.SortSave);
                cbSortReadonly.Checked = configh.SortReadonly;

                //$# Page3

                cbDisableDefaultStyles.Checked = configh.DisableDefaultStyles;
                cbDisableSharePointStyles.Checked = configh.DisableSharePointStyles;
                txStylesOuterArea.Text = configh.StylesOuterArea;

                //################################################################################
                //$# Page4

                cbElevatedView.Checked = configh.ElevatedView;

                // The rights are refilled from their stored integers, "1" to "3".
                lbAllowConfig.SelectedValue = Convert.ToString(configh.AllowConfig);
                lbAllowFilter.SelectedValue = Convert.ToString(configh.AllowFilter);
                lbAllowSort.SelectedValue = Convert.ToString(configh.AllowSort);
                //################################################################################
        }

        /// <summary>
        /// Rebuilds the start web options for the collection chosen in lbRootCollection. With
        /// SetSelected true it also re-selects the stored web; otherwise the first option becomes
        /// the selection after the clear.
        /// </summary>
        protected void SetRootWebOptions(bool SetSelected)
        {
            lbRootWeb.Items.Clear();

            // Opens or reuses the chosen collection and sets selectedRootWeb, which may fall back
            // to the current web when permissions are missing.
            GetSiteAndWebRoot();

            // Option "0", the root web, is offered only when the user holds ManagePermissions on
            // the selected collection's root web.
            if (this.selectedRootWeb.Site.RootWeb.DoesUserHavePermissions(SPBasePermissions.ManagePermissions))
                lbRootWeb.Items.Add(new ListItem(res.RS("StartLevelOption0"), "0"));

            // For the current collection, "1" (current web) is inserted at position 0, so it
            // becomes the first and default option. For example, the list becomes "1", "0", "..
            // Sub".
            if (lbRootCollection.SelectedValue == "0")
                lbRootWeb.Items.Insert(0, new ListItem(res.RS("StartLevelOption1"), "1"));

            // Loop thought webs add options (+Security Check)
            AddSubWebsToList(selectedRootWeb, 0);

            // Any exception while selecting the stored web is swallowed, leaving the default first
            // option selected. This covers a stored URL that is no longer among the options.
            if (SetSelected)
                try
                {
                    lbRootWeb.SelectedValue = configh.RootWeb;
                }
                catch
                {
                }
        }

        /// <summary>
        /// Sets selectedSite and selectedRootWeb from lbRootCollection. "0" reuses the context
        /// site; any other value opens a new collection at GetRootURL plus that path. A collection
        /// whose root web denies the user ManagePermissions is replaced by the current site and
        /// web.
        /// </summary>
        protected void GetSiteAndWebRoot()
        {    
            //Get Web Application
            SPSite curSite = SPControl.GetContextSite(this.Context);
            // A site collection that an earlier call opened is released
            if (selectedSite != null && selectedSite != curSite) selectedSite.Dispose();

            //Is Web-Application View
            if (lbRootCollection.SelectedValue != "0")

                selectedSite = new SPSite(GetRootURL() + lbRootCollection.SelectedValue);
            else
                selectedSite = curSite;

            // For an opened collection this is its root web. For the context site it is the root
            // of the current collection.
            selectedRootWeb = selectedSite.RootWeb;
                // Without ManagePermissions on that root web, the method falls back to the
                // context. Any collection it opened is released first, and the comparison with
                // curSite keeps the context site's object from being disposed.
                if (!selectedRootWeb.DoesUserHavePermissions(SPBasePermissions.ManagePermissions))
                {
                    //Fallback to current context
                    if (selectedSite != curSite) selectedSite.Dispose();
                    selectedSite = SPControl.GetContextSite(this.Context);
                    // In the fallback, selectedRootWeb is the current web rather than a root web.
                    // SetRootWebOptions therefore lists the sub webs of the current web in that
                    // case.
                    selectedRootWeb = SPControl.GetContextWeb(this.Context);
                }
        }

        protected string GetRootURL()
        {
            string url = this.Context.Request.Url.AbsoluteUri;
            int p = url.IndexOf("/", 8);
            return url.Substring(0, p);
        }

        /// <summary>
        /// Adds the sub webs of web to lbRootWeb depth-first, so each child appears directly below
        /// its parent. Each entry's text is indented by depth, and its value is the web's
        /// server-relative URL. The method returns at once when the user lacks ManagePermissions on
        /// web itself.
        /// </summary>
        protected void AddSubWebsToList(SPWeb web, int indent)
        {
            //Check Security Option
            if (!web.DoesUserHavePermissions(SPBasePermissions.ManagePermissions))
                return;

            //Build String with Indent
            string indentText = "..";
            // Depth 0 gives "..", depth 1 gives "....", depth 2 gives "......", always followed by
            // one space. For example, a web at depth 1 shows as ".... Projects".
            for (int i = 1; i <= indent; i++)
            {
                indentText += "..";
            }
            indentText += " ";

            // The site and web are reopened by ID inside the elevated block so that the
            // enumeration of sub webs runs under the elevated account. The using blocks dispose
            // both objects when the block ends.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite curSite = new SPSite(web.Site.ID))
                {
                    using (SPWeb curWeb = curSite.OpenWeb(web.ID))
                    {
                        // Each sub web is checked for ManagePermissions before it is listed and
                        // before its own children are visited.
                        foreach (SPWeb subWeb in curWeb.Webs)
                        {
                            //Check Security Option
                            if (subWeb.DoesUserHavePermissions(SPBasePermissions.ManagePermissions))
                            {
                                lbRootWeb.Items.Add(new ListItem(indentText + subWeb.Title, subWeb.ServerRelativeUrl));

                                // The recursive call receives the same subWeb object. It must
                                // finish before subWeb is disposed on the following line.
                                AddSubWebsToList(subWeb, indent + 1);
                            }

                            // Every web handed out by the Webs enumeration is disposed here,
                            // whether or not it was listed.
                            subWeb.Dispose();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Rebuilds lbRootList for the web chosen in lbRootWeb, always starting with "0" for no
        /// list. With SetSelected true it also re-selects the stored list.
        /// </summary>
        protected void SetRootListOptions(bool SetSelected)
        {
            // Re-runs GetSiteAndWebRoot because the collection may have changed since
            // SetRootWebOptions last ran.
            GetSiteAndWebRoot();

            lbRootList.Items.Clear();

            // Add Generic Entry
            lbRootList.Items.Add(new ListItem(res.RS("NoList"), "0"));

            // Maps the start web value to a web: "0" is the selected root web and "1" the current
            // web. Any other value is a server-relative URL opened from selectedSite.
            if (lbRootWeb.SelectedValue == "0")
                selectedWeb = selectedRootWeb;
            else if (lbRootWeb.SelectedValue == "1")
                selectedWeb = SPControl.GetContextWeb(this.Context);
            else
                selectedWeb = selectedSite.OpenWeb(lbRootWeb.SelectedValue);

            // Only lists that are not hidden are offered, each keyed by its ID as a string.
            foreach (SPList splist in selectedWeb.Lists)
            {
                if (splist.Hidden == false)
                    lbRootList.Items.Add(new ListItem(splist.Title, splist.ID.ToString()));
            }
            // A web opened above is released
            if (lbRootWeb.SelectedValue != "0" && lbRootWeb.SelectedValue != "1") selectedWeb.Dispose();

            // Any exception while selecting the stored list, for example when that list is not on
            // the chosen web, is swallowed and "0" stays selected.
            if (SetSelected)
                try
                {
                    lbRootList.SelectedValue = configh.RootList;
                }
                catch
                {
                }
        }

        /// <summary>
        /// Copies every control value into a freshly loaded configuration handler for the selected
        /// context and writes it. Called from Page_Load during the "save" postback, after the
        /// controls have received the posted values.
        /// </summary>
        protected void SaveTheProperties()
        {
                // Load Configuration Handler
                configh = (ConfigHandler)ConfigHandlerFactory.GetConfigHandler(SPControl.GetContextWeb(this.Context).Site.ID.ToString(), WpID, lbContext.SelectedValue);

                //$# Page1

                configh.Context = lbContext.SelectedValue;

                // Drop-down values that are kept as strings, namely mode, root collection, root
                // web and root list, are stored exactly as selected, including the special values
                // "0" and "1".
                configh.Mode = lbMode.SelectedValue;
                configh.ShowCollectionURL = cbShowCollectionURL.Checked;
                configh.ShowCollectionURLApp = cbShowCollectionURLApp.Checked;
                configh.RootCollection = lbRootCollection.SelectedValue;
                configh.RootWeb = lbRootWeb.SelectedValue;
                configh.ShowTopWeb = cbShowTopWeb.Checked;
                configh.RootList = lbRootList.SelectedValue;
                configh.RootListName = txRootListName.Value;
                configh.ShowTopList = cbShowTopList.Checked;

                configh.ViewName = txViewName.Value;

                //$# Page2

                configh.RenderMode = Convert.ToInt32(lbRenderMode.SelectedValue);
                // Numeric drop-downs are converted with Convert.ToInt32. Their option values are
                // all integer strings, so "-1" for max depth stores -1.
                configh.Integration = Convert.ToInt32(lbIntegration.SelectedValue);

                configh.TopNode = txTopNode.Value;
                configh.TopNodeDescription = txTopNodeDescription.Value;
                configh.TopNodeClosed = cbTopNodeClosed.Checked;

                configh.MaxDataBindDepth = Convert.ToInt32(lbMaxDataBindDepth.SelectedValue);
                configh.ExpandDepth = Convert.ToInt32(lbExpandDepth.SelectedValue);

                // Open-window values 1, 2 and 3 are stored as integers regardless of the order the
                // options appear in.
                configh.OpenWindow = Convert.ToInt32(lbOpenWindow.SelectedValue);
                configh.LinkFileOnly = cbLinkFileOnly.Checked;
                configh.ClickOpenOnly = cbClickOpenOnly.Checked;
                configh.ClientSideSelect = cbClientSideSelect.Checked;
                configh.ClientSideSelectPath = cbClientSideSelectPath.Checked;
                configh.HoverOpen = cbHoverOpen.Checked;
                configh.CloseOnOpen = cbCloseOnOpen.Checked;
                configh.MenuAutoOpen = cbMenuAutoOpen.Checked;
                configh.MenuAutoClose = cbMenuAutoClose.Checked;
                configh.MenuAutoCloseNotSelected = cbMenuAutoCloseNotSelected.Checked;
                configh.MenuAutoCloseNotSelectedReselect = cbMenuAutoCloseNotSelectedReselect.Checked;
                configh.MenuInstanceClose = cbMenuInstanceClose.Checked;
                configh.MenuSelectFirst = cbMenuSelectFirst.Checked;
                configh.MenuSetContentHeight = cbMenuSetContentHeight.Checked;
                configh.OpenWindowName = txOpenWindowName.Value;

                configh.SortAllAlpha = cbSortAllAlpha.Checked;
                configh.AutoExpandToWeb = cbAutoExpandToWeb.Checked;
                configh.ExpandSelected = cbExpandSelected.Checked;
                configh.HideUpper = cbHideUpper.Checked;
                configh.HideSame = cbHideSame.Checked;
                configh.ShowLines = cbShowLines.Checked;
                
                configh.ShowIcons = cbShowIcons.Checked;
                configh.ShowIconsLevel = Convert.ToInt32(lbShowIconsLevel.SelectedValue);
                configh.ShowIconsLevelDownUp = Convert.ToInt32(lbShowIconsLevelDownUp.SelectedValue);
                configh.ShowIconsWeb = cbShowIconsWeb.Checked;
                configh.ShowIconsDoc = cbShowIconsDoc.Checked;

                configh.ShowHTML = cbShowHTML.Checked;
                configh.ShowDescription = cbShowDescription.Checked;
                configh.ShowFileAsItem = cbShowFileAsItem.Checked;
                configh.ShowFolderAsItem = cbShowFolderAsItem.Checked;
                configh.PopupToolbar = cbPopupToolbar.Checked;
                configh.HideToolbar = cbHideToolbar.Checked;

                configh.NoAjaxLoader = cbNoAjaxLoader.Checked;
                
                configh.ShowListChildren = cbShowListChildren.Checked;
                configh.ShowListLevel = Convert.ToInt32(lbShowListLevel.SelectedValue);
                configh.ShowListLevelDownUp = Convert.ToInt32(lbShowListLevelDownUp.SelectedValue);
                configh.ShowItemChildren = cbShowItemChildren.Checked;
                configh.ShowWebChildren = cbShowWebChildren.Checked;
                configh.ShowWebLevel = Convert.ToInt32(lbShowWebLevel.SelectedValue);
                configh.ShowWebLevelDownUp = Convert.ToInt32(lbShowWebLevelDownUp.SelectedValue);
                configh.ShowDocLibChildren = cbShowDocLibChildren.Checked;
                configh.ShowDocLevel = Convert.ToInt32(lbShowDocLevel.SelectedValue);
                configh.ShowDocLevelDownUp = Convert.ToInt32(lbShowDocLevelDownUp.SelectedValue);
                configh.ShowFileChildren = cbShowFileChildren.Checked;
                configh.ShowFolderChildren = cbShowFolderChildren.Checked;
                configh.HideEmptyFolders = cbHideEmptyFolders.Checked;
                configh.ShowGlobalNav = cbShowGlobalNav.Checked;
                configh.ShowGlobalNavLevel = Convert.ToInt32(lbShowGlobalNavLevel.SelectedValue);
                configh.ShowGlobalNavDownUp = Convert.ToInt32(lbShowGlobalNavDownUp.SelectedValue);
                configh.ShowQuickNav = cbShowQuickNav.Checked;
                configh.ShowQuickNavLevel = Convert.ToInt32(lbShowQuickNavLevel.SelectedValue);
                configh.ShowQuickNavDownUp = Convert.ToInt32(lbShowQuickNavDownUp.SelectedValue);

                configh.ExcludeFilter = txExcludeFilter.Value;
                configh.ExcludeFilterURL = txExcludeFilterURL.Value;

                // The state, filter and sort save modes are stored as integers from "0" to "4",
                // each next to its read-only flag.
                configh.StateSave = Convert.ToInt32(lbStateSave.SelectedValue);
                configh.StateReadonly = cbStateReadonly.Checked;
                configh.FilterSave = Convert.ToInt32(lbFilterSave.SelectedValue);
                configh.FilterReadonly = cbFilterReadonly.Checked;
                configh.SortSave = Convert.ToInt32(lbSortSave.SelectedValue);
                configh.SortReadonly = cbSortReadonly.Checked;

                //$# Page3

                configh.DisableDefaultStyles = cbDisableDefaultStyles.Checked;
                // The outer area CSS is read through Text because it is an InputFormTextBox,
                // unlike the HtmlInputText fields, which use Value.
                configh.DisableSharePointStyles = cbDisableSharePointStyles.Checked;
                configh.StylesOuterArea = txStylesOuterArea.Text;

                //################################################################################
                //$# Page4

                configh.ElevatedView = cbElevatedView.Checked;

                // The rights levels are stored as integers from "1" to "3".
                configh.AllowConfig = Convert.ToInt32(lbAllowConfig.SelectedValue);
                configh.AllowFilter = Convert.ToInt32(lbAllowFilter.SelectedValue);
                // Every property must be assigned before the configuration is written. The write
                // is keyed by the current site collection ID and WpID and receives the handler
                // that was loaded for the selected context.
                configh.AllowSort = Convert.ToInt32(lbAllowSort.SelectedValue);

                //################################################################################

                ConfigHandlerFactory.WriteConfig(SPControl.GetContextWeb(this.Context).Site.ID.ToString(), WpID, configh, true);
        }

        #endregion

    }
}
