/*
 * Holds the display and behaviour settings of one web part instance and stores them in a hidden
 * SharePoint list on the root web of a site collection. The constructor resolves the site, then
 * ReadConfig loads the rows stored for the web part ID into a cache and copies each value onto the
 * properties, keeping the field defaults for keys it does not find. WriteConfig captures the
 * settings through SetWrite, and UpdateList replaces that web part's rows with a single XML row.
 * Rows stored one per property are detected on read and rewritten in the XML form. Settings can
 * also be cloned, exported as JSON, or applied from JSON by property name, and only WriteConfig
 * stores such changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Xml;
using System.Web.Script.Serialization;
using System.IO;
using System.Runtime.Serialization.Json;

namespace dalroTo
{
    /// <summary>
    /// Instances are bound to one site collection and one web part ID, and the stored list rows are
    /// the source of truth that ReadConfig reloads on demand.
    /// </summary>
    class ConfigHandler
    {
        /// <summary>
        /// Title of the list on the site collection's root web that holds the rows of every web
        /// part instance; the WebPart column tells the instances apart.
        /// </summary>
        const string ConfigListName = "dalroTo_Config";

        /// <summary>
        /// Copy constructor: each public property with a getter and setter is copied from the
        /// source by reflection. Private fields such as the site GUID, the web part ID and both
        /// caches are not properties, so they keep their initial values here. FilterValue has only
        /// a getter, so its SetValue throws, and the inner catch skips it while the loop goes on.
        /// </summary>
        public ConfigHandler(ConfigHandler clonefrom)
        {
            try
            {
                System.Type T = this.GetType();
                System.Reflection.PropertyInfo[] PI = T.GetProperties();

                foreach (System.Reflection.PropertyInfo i in PI)
                {
                    try
                    {
                        // Property order from GetProperties is not relied on, because every
                        // property is copied on its own with no dependency on the others.
                        i.SetValue(this, i.GetValue(clonefrom, null), null);
                    }
                    catch { }
                }

            }
            catch { }

        }

        /// <summary>
        /// SiteID must be a GUID string, because the Guid constructor throws on any other format.
        /// The order matters: the site is fixed first, then the stored settings are read, and only
        /// then can old per-property rows be upgraded.
        /// </summary>
        public ConfigHandler(string SiteID, string WebPartID)
        {
            // A non-empty global config site ID replaces the caller's site ID, so every instance
            // then keeps its settings in that one site collection.
            if (!String.IsNullOrEmpty(Static.GlobalConfigSiteID))
            {
                SiteID = Static.GlobalConfigSiteID;
            }

            thisSiteGuid = new Guid(SiteID);
            thiswpID = WebPartID;

            // ReadConfig fills the properties and also sets isOldConfig when any row other than
            // the XML row is found for this web part.
            ReadConfig();
            // Upgrade path: WriteConfig(true) deletes all rows for this web part, including the
            // old per-property ones, and writes one XML row from the values just read. The second
            // ReadConfig then reloads from that XML row, so the properties match what is now
            // stored.
            if (isOldConfig) { WriteConfig(true); ReadConfig(); };

        }


        /// <summary>
        /// The initial values below are the defaults. ReadConfig passes each field's current value
        /// to Get as the fallback, so any key missing from the stored rows keeps this value. For
        /// example, with no NodeIndent row, NodeIndent stays 26.
        /// </summary>
        private string _Context = "0";
        private string _Mode = "0";

        private bool _ShowCollectionURL = false;
        private bool _ShowCollectionURLApp = false;

        private string _RootCollection = "0";
        private string _RootWeb = "1";
        private bool _ShowTopWeb = false;

        private string _RootList = "0";
        private string _RootListName = "";
        private bool _ShowTopList = true;
        private string _ViewName = "";

        private int _RenderMode = 1;
        private int _Integration = 1;

        private string _TopNode = "";
        private string _TopNodeDescription = "";
        private bool _TopNodeClosed = false;

        private int _MaxDataBindDepth = -1;
        private int _ExpandDepth = 0;
        private int _NodeIndent = 26;

        private int _OpenWindow = 1;
        private bool _LinkFileOnly = false;
        private bool _ClickOpenOnly = false;
        private bool _ClientSideSelect = true;
        private bool _ClientSideSelectPath = false;
        private bool _HoverOpen = false;
        private bool _CloseOnOpen = false;

        private bool _MenuAutoOpen = true;
        private bool _MenuAutoClose = true;
        private bool _MenuAutoCloseNotSelected = false;
        private bool _MenuAutoCloseNotSelectedReselect = false;
        private bool _MenuInstanceClose = true;
        private bool _MenuSelectFirst = false;
        private bool _MenuSetContentHeight = false;

        private string _OpenWindowName = "";
        private bool _SortAllAlpha = false;
        private bool _AutoExpandToWeb = true;
        private bool _ExpandSelected = true;

        private bool _HideUpper = true;
        private bool _HideSame = true;

        private bool _ShowLines = false;

        private bool _ShowIcons = true;
        private int _ShowIconsLevel = 0;
        private int _ShowIconsLevelDownUp = 0;

        private bool _ShowIconsWeb = true;
        private bool _ShowIconsDoc = true;

        private bool _LargeIcons = false;

        private bool _ShowWebTitle = false;

        private bool _ShowHTML = false;
        private bool _ShowDescription = false;

        private bool _ShowFileAsItem = false;
        private bool _ShowFolderAsItem = false;

        private bool _PopupToolbar = false;
        private bool _HideToolbar = false;

        private bool _NoAjaxLoader = false;

        private bool _ShowListChildren = true;
        private int _ShowListLevel = 0;
        private int _ShowListLevelDownUp = 0;

        private bool _ShowItemChildren = false;

        private bool _ShowWebChildren = true;
        private int _ShowWebLevel = 0;
        private int _ShowWebLevelDownUp = 0;

        private bool _ShowDocLibChildren = true;
        private int _ShowDocLevel = 0;
        private int _ShowDocLevelDownUp = 0;

        private bool _ShowFileChildren = false;
        private bool _ShowFolderChildren = true;
        private bool _HideEmptyFolders = false;

        private bool _ShowGlobalNav = false;
        private int _ShowGlobalNavLevel = 0;
        private int _ShowGlobalNavDownUp = 0;
        private bool _ShowQuickNav = false;
        private int _ShowQuickNavLevel = 0;
        private int _ShowQuickNavDownUp = 0;

        private string _ExcludeFilter = "";
        private string _ExcludeFilterURL = "";

        private bool _SortReadonly = false;
        private int _SortSave = 0;

        private bool _FilterReadonly = false;
        private int _FilterSave = 0;

        private bool _StateReadonly = false;
        private int _StateSave = 0;

        private bool _DisableDefaultStyles = false;
        private bool _DisableSharePointStyles = false;

        private string _StylesOuterArea = "";

        private bool _ElevatedView = false;
        private int _AllowConfig = 1;
        private int _AllowFilter = 3;
        private int _AllowSort = 3;
        /// <summary>
        /// Starts at 27 and is recomputed at the end of every ReadConfig from four Show*Children
        /// flags. No setter exists, and SetWrite does not store it.
        /// </summary>
        private uint _FilterValue = 27;


        /// <summary>
        /// Set once in the constructor. Every read, write and clear opens the site collection with
        /// this GUID and works on its root web.
        /// </summary>
        private Guid thisSiteGuid;
        /// <summary>
        /// Key of all rows for this instance. It is also the value written into the WebPart column
        /// and matched by the CAML queries.
        /// </summary>
        private string thiswpID;

        /// <summary>
        /// Items loaded by the last ReadConfig; the Get overloads search this collection and
        /// nothing else. It is cleared at the start of each read.
        /// </summary>
        private Collection<ConfigItem> ConfigCache = new Collection<ConfigItem>();
        /// <summary>
        /// Snapshot built by SetWrite and consumed by UpdateList. It is cleared at the start of
        /// each SetWrite, so repeated writes do not pile up entries.
        /// </summary>
        private Collection<ConfigItem> ConfigWrite = new Collection<ConfigItem>();
        /// <summary>
        /// Becomes true when ReadConfig meets a row whose Property is not "AllXML". Nothing shown
        /// sets it back to false.
        /// </summary>
        private bool isOldConfig = false;

        /// <summary>
        /// Lets EnsureConfigList look for the event receiver only once per instance. It is cleared
        /// only when the list already exists.
        /// </summary>
        private bool checkAddEventReceiver = true;


        #region props

        public string Context
        {
            get { return _Context; }
            set { _Context = value; }
        }

        public string Mode
        {
            get { return _Mode; }
            set { _Mode = value; }
        }

        public bool ShowCollectionURL
        {
            get { return _ShowCollectionURL; }
            set { _ShowCollectionURL = value; }
        }

        public bool ShowCollectionURLApp
        {
            get { return _ShowCollectionURLApp; }
            set { _ShowCollectionURLApp = value; }
        }

        public string RootCollection
        {
            get { return _RootCollection; }
            set { _RootCollection = value; }
        }

        public string RootWeb
        {
            get { return _RootWeb; }
            set { _RootWeb = value; }
        }

        public bool ShowTopWeb
        {
            get { return _ShowTopWeb; }
            set { _ShowTopWeb = value; }
        }

        public string RootList
        {
            get { return _RootList; }
            set { _RootList = value; }
        }

        public string RootListName
        {
            get { return _RootListName; }
            set { _RootListName = value; }
        }

        public bool ShowTopList
        {
            get { return _ShowTopList; }
            set { _ShowTopList = value; }
        }

        public string ViewName
        {
            get { return _ViewName; }
            set { _ViewName = value; }
        }

        public int RenderMode
        {
            get { return _RenderMode; }
            set { _RenderMode = value; }
        }

        public int Integration
        {
            get { return _Integration; }
            set { _Integration = value; }
        }

        public string TopNode
        {
            get { return _TopNode; }
            set { _TopNode = value; }
        }

        public string TopNodeDescription
        {
            get { return _TopNodeDescription; }
            set { _TopNodeDescription = value; }
        }

        public bool TopNodeClosed
        {
            get { return _TopNodeClosed; }
            set { _TopNodeClosed = value; }
        }

        public int MaxDataBindDepth
        {
            get { return _MaxDataBindDepth; }
            set { _MaxDataBindDepth = value; }
        }

        public int ExpandDepth
        {
            get { return _ExpandDepth; }
            set { _ExpandDepth = value; }
        }

        public int NodeIndent
        {
            get { return _NodeIndent; }
            set { _NodeIndent = value; }
        }

        public int OpenWindow
        {
            get { return _OpenWindow; }
            set { _OpenWindow = value; }
        }

        public bool LinkFileOnly
        {
            get { return _LinkFileOnly; }
            set { _LinkFileOnly = value; }
        }

        public bool ClickOpenOnly
        {
            get { return _ClickOpenOnly; }
            set { _ClickOpenOnly = value; }
        }

        public bool ClientSideSelect
        {
            get { return _ClientSideSelect; }
            set { _ClientSideSelect = value; }
        }

        public bool ClientSideSelectPath
        {
            get { return _ClientSideSelectPath; }
            set { _ClientSideSelectPath = value; }
        }

        public bool HoverOpen
        {
            get { return _HoverOpen; }
            set { _HoverOpen = value; }
        }

        public bool CloseOnOpen
        {
            get { return _CloseOnOpen; }
            set { _CloseOnOpen = value; }
        }

        public bool MenuAutoOpen
        {
            get { return _MenuAutoOpen; }
            set { _MenuAutoOpen = value; }
        }

        public bool MenuAutoClose
        {
            get { return _MenuAutoClose; }
            set { _MenuAutoClose = value; }
        }

        public bool MenuAutoCloseNotSelected
        {
            get { return _MenuAutoCloseNotSelected; }
            set { _MenuAutoCloseNotSelected = value; }
        }

        public bool MenuAutoCloseNotSelectedReselect
        {
            get { return _MenuAutoCloseNotSelectedReselect; }
            set { _MenuAutoCloseNotSelectedReselect = value; }
        }

        public bool MenuInstanceClose
        {
            get { return _MenuInstanceClose; }
            set { _MenuInstanceClose = value; }
        }

        public bool MenuSelectFirst
        {
            get { return _MenuSelectFirst; }
            set { _MenuSelectFirst = value; }
        }

        public bool MenuSetContentHeight
        {
            get { return _MenuSetContentHeight; }
            set { _MenuSetContentHeight = value; }
        }

        public string OpenWindowName
        {
            get { return _OpenWindowName; }
            set { _OpenWindowName = value; }
        }

        public bool SortAllAlpha
        {
            get { return _SortAllAlpha; }
            set { _SortAllAlpha = value; }
        }

        public bool AutoExpandToWeb
        {
            get { return _AutoExpandToWeb; }
            set { _AutoExpandToWeb = value; }
        }

        public bool ExpandSelected
        {
            get { return _ExpandSelected; }
            set { _ExpandSelected = value; }
        }

        public bool HideUpper
        {
            get { return _HideUpper; }
            set { _HideUpper = value; }
        }

        public bool HideSame
        {
            get { return _HideSame; }
            set { _HideSame = value; }
        }

        public bool ShowLines
        {
            get { return _ShowLines; }
            set { _ShowLines = value; }
        }

        public bool ShowIcons
        {
            get { return _ShowIcons; }
            set { _ShowIcons = value; }
        }

        public int ShowIconsLevel
        {
            get { return _ShowIconsLevel; }
            set { _ShowIconsLevel = value; }
        }

        public int ShowIconsLevelDownUp
        {
            get { return _ShowIconsLevelDownUp; }
            set { _ShowIconsLevelDownUp = value; }
        }

        public bool ShowIconsWeb
        {
            get { return _ShowIconsWeb; }
            set { _ShowIconsWeb = value; }
        }

        public bool ShowIconsDoc
        {
            get { return _ShowIconsDoc; }
            set { _ShowIconsDoc = value; }
        }

        public bool LargeIcons
        {
            get { return _LargeIcons; }
            set { _LargeIcons = value; }
        }

        public bool ShowWebTitle
        {
            get { return _ShowWebTitle; }
            set { _ShowWebTitle = value; }
        }

        public bool ShowHTML
        {
            get { return _ShowHTML; }
            set { _ShowHTML = value; }
        }

        public bool ShowDescription
        {
            get { return _ShowDescription; }
            set { _ShowDescription = value; }
        }

        public bool ShowFileAsItem
        {
            get { return _ShowFileAsItem; }
            set { _ShowFileAsItem = value; }
        }

        public bool ShowFolderAsItem
        {
            get { return _ShowFolderAsItem; }
            set { _ShowFolderAsItem = value; }
        }

        public bool PopupToolbar
        {
            get { return _PopupToolbar; }
            set { _PopupToolbar = value; }
        }

        public bool HideToolbar
        {
            get { return _HideToolbar; }
            set { _HideToolbar = value; }
        }

        public bool NoAjaxLoader
        {
            get { return _NoAjaxLoader; }
            set { _NoAjaxLoader = value; }
        }

        public bool ShowListChildren
        {
            get { return _ShowListChildren; }
            set { _ShowListChildren = value; }
        }

        public int ShowListLevel
        {
            get { return _ShowListLevel; }
            set { _ShowListLevel = value; }
        }

        public int ShowListLevelDownUp
        {
            get { return _ShowListLevelDownUp; }
            set { _ShowListLevelDownUp = value; }
        }

        public bool ShowItemChildren
        {
            get { return _ShowItemChildren; }
            set { _ShowItemChildren = value; }
        }

        public bool ShowWebChildren
        {
            get { return _ShowWebChildren; }
            set { _ShowWebChildren = value; }
        }

        public int ShowWebLevel
        {
            get { return _ShowWebLevel; }
            set { _ShowWebLevel = value; }
        }

        public int ShowWebLevelDownUp
        {
            get { return _ShowWebLevelDownUp; }
            set { _ShowWebLevelDownUp = value; }
        }

        public bool ShowDocLibChildren
        {
            get { return _ShowDocLibChildren; }
            set { _ShowDocLibChildren = value; }
        }

        public int ShowDocLevel
        {
            get { return _ShowDocLevel; }
            set { _ShowDocLevel = value; }
        }

        public int ShowDocLevelDownUp
        {
            get { return _ShowDocLevelDownUp; }
            set { _ShowDocLevelDownUp = value; }
        }

        public bool ShowFileChildren
        {
            get { return _ShowFileChildren; }
            set { _ShowFileChildren = value; }
        }

        public bool ShowFolderChildren
        {
            get { return _ShowFolderChildren; }
            set { _ShowFolderChildren = value; }
        }

        public bool HideEmptyFolders
        {
            get { return _HideEmptyFolders; }
            set { _HideEmptyFolders = value; }
        }

        public bool ShowGlobalNav
        {
            get { return _ShowGlobalNav; }
            set { _ShowGlobalNav = value; }
        }

        public int ShowGlobalNavLevel
        {
            get { return _ShowGlobalNavLevel; }
            set { _ShowGlobalNavLevel = value; }
        }

        public int ShowGlobalNavDownUp
        {
            get { return _ShowGlobalNavDownUp; }
            set { _ShowGlobalNavDownUp = value; }
        }

        public bool ShowQuickNav
        {
            get { return _ShowQuickNav; }
            set { _ShowQuickNav = value; }
        }

        public int ShowQuickNavLevel
        {
            get { return _ShowQuickNavLevel; }
            set { _ShowQuickNavLevel = value; }
        }

        public int ShowQuickNavDownUp
        {
            get { return _ShowQuickNavDownUp; }
            set { _ShowQuickNavDownUp = value; }
        }

        public string ExcludeFilter
        {
            get { return _ExcludeFilter; }
            set { _ExcludeFilter = value; }
        }

        public string ExcludeFilterURL
        {
            get { return _ExcludeFilterURL; }
            set { _ExcludeFilterURL = value; }
        }

        public int StateSave
        {
            get { return _StateSave; }
            set { _StateSave = value; }
        }

        public bool StateReadonly
        {
            get { return _StateReadonly; }
            set { _StateReadonly = value; }
        }

        public int FilterSave
        {
            get { return _FilterSave; }
            set { _FilterSave = value; }
        }

        public bool FilterReadonly
        {
            get { return _FilterReadonly; }
            set { _FilterReadonly = value; }
        }

        public int SortSave
        {
            get { return _SortSave; }
            set { _SortSave = value; }
        }

        public bool SortReadonly
        {
            get { return _SortReadonly; }
            set { _SortReadonly = value; }
        }

        public bool DisableDefaultStyles
        {
            get { return _DisableDefaultStyles; }
            set { _DisableDefaultStyles = value; }
        }

        public bool DisableSharePointStyles
        {
            get { return _DisableSharePointStyles; }
            set { _DisableSharePointStyles = value; }
        }

        public string StylesOuterArea
        {
            get { return _StylesOuterArea; }
            set { _StylesOuterArea = value; }
        }

        public bool ElevatedView
        {
            get { return _ElevatedView; }
            set { _ElevatedView = value; }
        }

        public int AllowConfig
        {
            get { return _AllowConfig; }
            set { _AllowConfig = value; }
        }

        public int AllowFilter
        {
            get { return _AllowFilter; }
            set { _AllowFilter = value; }
        }

        public int AllowSort
        {
            get { return _AllowSort; }
            set { _AllowSort = value; }
        }

        /// <summary>
        /// Read-only view of the value derived in ReadConfig. Because it has no setter, both the
        /// copy constructor and SetConfigJSON skip it.
        /// </summary>
        public uint FilterValue
        {
            get { return _FilterValue; }
        }

        #endregion


        #region privates

        /// <summary>
        /// String lookup: it returns the cached value when a row with this key exists, "" when that
        /// row's value is null, and the given fallback only when the key is absent. So a stored
        /// null never brings back the default.
        /// </summary>
        private string Get(string Property, string value)
        {
            ConfigItem C = GetItem(Property);

            if (C != null)
            {
                if (C.Value != null)
                {
                    return C.Value;
                }
                else
                {
                    return "";
                }
            }

            return value;
        }


        /// <summary>
        /// Bool lookup through Convert.ToBoolean. A stored "True" or "False" (any casing) parses, a
        /// null value gives false, and any other text throws FormatException out of ReadConfig. The
        /// fallback is used only when the key is absent.
        /// </summary>
        private bool Get(string Property, bool value)
        {
            ConfigItem C = GetItem(Property);

            if (C != null)
            {
                return Convert.ToBoolean(C.Value);
            }

            return value;
        }


        /// <summary>
        /// Int lookup through Convert.ToInt32. For example, a stored "30" gives 30 and a null value
        /// gives 0, while text that is not a number throws FormatException or OverflowException.
        /// </summary>
        private int Get(string Property, int value)
        {
            ConfigItem C = GetItem(Property);

            if (C != null)
            {
                return Convert.ToInt32(C.Value);
            }

            return value;
        }


        /// <summary>
        /// Linear search with ordinal string equality. If the cache holds the same key twice, for
        /// example from an XML row and an old row together, the first one in cache order wins, and
        /// null is returned when the key is missing.
        /// </summary>
        private ConfigItem GetItem(string Property)
        {
            ConfigItem C = null;

            foreach (ConfigItem i in ConfigCache)
            {
                if (i.Property == Property)
                {
                    C = i;
                    break;
                }
            }

            return C;
        }


        /// <summary>
        /// Set overloads only queue an entry in ConfigWrite. Nothing is stored until UpdateList
        /// runs.
        /// </summary>
        private void Set(string Property, string value)
        {
            ConfigWrite.Add(new ConfigItem() { WebPart = thiswpID, Property = Property, Value = value });
        }

        private void Set(string Property, bool value)
        {
            // Convert.ToString on a bool gives "True" or "False", which Convert.ToBoolean reads
            // back in the bool Get.
            ConfigWrite.Add(new ConfigItem() { WebPart = thiswpID, Property = Property, Value = Convert.ToString(value) });
        }

        private void Set(string Property, int value)
        {
            // Ints are written with Convert.ToString and read back with Convert.ToInt32, which use
            // the same culture, so a value like -1 survives the round trip.
            ConfigWrite.Add(new ConfigItem() { WebPart = thiswpID, Property = Property, Value = Convert.ToString(value) });
        }

        /// <summary>
        /// Captures all settings except FilterValue into ConfigWrite. The key strings must match
        /// the ones used in ReadConfig, because a key spelled differently on one side would be
        /// written but never read back.
        /// </summary>
        private void SetWrite()
        {
            ConfigWrite.Clear();
            Set("Context", Context);
            Set("Mode", Mode);

            Set("ShowCollectionURL", ShowCollectionURL);
            Set("ShowCollectionURLApp", ShowCollectionURLApp);

            Set("RootCollection", RootCollection);
            Set("RootWeb", RootWeb);
            Set("ShowTopWeb", ShowTopWeb);

            Set("RootList", RootList);
            Set("RootListName", RootListName);
            Set("ShowTopList", ShowTopList);
            Set("ViewName", ViewName);

            Set("RenderMode", RenderMode);
            Set("Integration", Integration);

            Set("TopNode", TopNode);
            Set("TopNodeDescription", TopNodeDescription);
            Set("TopNodeClosed", TopNodeClosed);

            Set("MaxDataBindDepth", MaxDataBindDepth);
            Set("ExpandDepth", ExpandDepth);
            Set("NodeIndent", NodeIndent);

            Set("OpenWindow", OpenWindow);
            Set("LinkFileOnly", LinkFileOnly);
            Set("ClickOpenOnly", ClickOpenOnly);
            Set("ClientSideSelect", ClientSideSelect);
            Set("ClientSideSelectPath", ClientSideSelectPath);
            Set("HoverOpen", HoverOpen);
            Set("CloseOnOpen", CloseOnOpen);

            Set("MenuAutoOpen", MenuAutoOpen);
            Set("MenuAutoClose", MenuAutoClose);
            Set("MenuAutoCloseNotSelected", MenuAutoCloseNotSelected);
            Set("MenuAutoCloseNotSelectedReselect", MenuAutoCloseNotSelectedReselect);
            Set("MenuInstanceClose", MenuInstanceClose);
            Set("MenuSelectFirst", MenuSelectFirst);
            Set("MenuSetContentHeight", MenuSetContentHeight);

            Set("OpenWindowName", OpenWindowName);
            Set("SortAllAlpha", SortAllAlpha);
            Set("AutoExpandToWeb", AutoExpandToWeb);
            Set("ExpandSelected", ExpandSelected);

            Set("HideUpper", HideUpper);
            Set("HideSame", HideSame);

            Set("ShowLines", ShowLines);

            Set("ShowIcons", ShowIcons);
            Set("ShowIconsLevel", ShowIconsLevel);
            Set("ShowIconsLevelDownUp", ShowIconsLevelDownUp);

            Set("ShowIconsWeb", ShowIconsWeb);
            Set("ShowIconsDoc", ShowIconsDoc);

            Set("LargeIcons", LargeIcons);

            Set("ShowWebTitle", ShowWebTitle);

            Set("ShowHTML", ShowHTML);
            Set("ShowDescription", ShowDescription);

            Set("ShowFileAsItem", ShowFileAsItem);
            Set("ShowFolderAsItem", ShowFolderAsItem);

            Set("PopupToolbar", PopupToolbar);
            Set("HideToolbar", HideToolbar);

            Set("NoAjaxLoader", NoAjaxLoader);

            Set("ShowListChildren", ShowListChildren);
            Set("ShowListLevel", ShowListLevel);
            Set("ShowListLevelDownUp", ShowListLevelDownUp);

            Set("ShowItemChildren", ShowItemChildren);

            Set("ShowWebChildren", ShowWebChildren);
            Set("ShowWebLevel", ShowWebLevel);
            Set("ShowWebLevelDownUp", ShowWebLevelDownUp);

            Set("ShowDocLibChildren", ShowDocLibChildren);
            Set("ShowDocLevel", ShowDocLevel);
            Set("ShowDocLevelDownUp", ShowDocLevelDownUp);

            Set("ShowFileChildren", ShowFileChildren);
            Set("ShowFolderChildren", ShowFolderChildren);
            Set("HideEmptyFolders", HideEmptyFolders);

            Set("ShowGlobalNav", ShowGlobalNav);
            Set("ShowGlobalNavLevel", ShowGlobalNavLevel);
            Set("ShowGlobalNavDownUp", ShowGlobalNavDownUp);

            Set("ShowQuickNav", ShowQuickNav);
            Set("ShowQuickNavLevel", ShowQuickNavLevel);
            Set("ShowQuickNavDownUp", ShowQuickNavDownUp);

            Set("ExcludeFilter", ExcludeFilter);
            Set("ExcludeFilterURL", ExcludeFilterURL);

            Set("StateSave", StateSave);
            Set("StateReadonly", StateReadonly);

            Set("FilterSave", FilterSave);
            Set("FilterReadonly", FilterReadonly);

            Set("SortSave", SortSave);
            Set("SortReadonly", SortReadonly);

            Set("DisableDefaultStyles", DisableDefaultStyles);
            Set("DisableSharePointStyles", DisableSharePointStyles);

            Set("StylesOuterArea", StylesOuterArea);

            Set("ElevatedView", ElevatedView);
            Set("AllowConfig", AllowConfig);
            Set("AllowFilter", AllowFilter);
            Set("AllowSort", AllowSort);

        }

        /// <summary>
        /// Replaces every stored row for this web part with one row whose Property is "AllXML" and
        /// whose Value holds all ConfigWrite entries as XML. The caller decides whether the web
        /// passed in was opened with elevated rights.
        /// </summary>
        private void UpdateList(SPWeb ElevatedWeb)
        {
            try
            {
                // Creates the list the first time it is needed, so a write never fails just
                // because the list is missing.
                SPList list = EnsureConfigList(ElevatedWeb);

                SPQuery query = new SPQuery();
                // SecurityElement.Escape turns characters like <, >, & and quotes in the web part
                // ID into entities, so the ID cannot break the CAML XML.
                query.Query = "<Where><Eq><FieldRef Name='WebPart'/><Value Type='Text'>" + System.Security.SecurityElement.Escape(thiswpID) + "</Value></Eq></Where>";
                SPListItemCollection itemByWebPart = list.GetItems(query);

                // Needed for writes in this request context; it is set back to false after the new
                // row is stored.
                ElevatedWeb.AllowUnsafeUpdates = true;
                // Each Delete removes the item from this collection, so Count drops each time, and
                // always deleting index 0 empties it. For example, 3 rows take 3 passes, then the
                // loop ends.
                while (itemByWebPart.Count > 0)
                {
                    itemByWebPart[0].Delete();
                }

                XmlDocument doc = new XmlDocument();
                // The XML holds one item element per setting, with key and value attributes.
                // ReadConfig reads exactly this shape back through GetElementsByTagName("item").
                doc.LoadXml("<config></config>");

                foreach (ConfigItem c in ConfigWrite)
                {
                    XmlElement itemNode = doc.CreateElement("item");
                    itemNode.SetAttribute("key", c.Property);
                    // XmlElement escapes attribute values when written, so settings holding quotes
                    // or angle brackets, such as StylesOuterArea, round-trip unchanged.
                    itemNode.SetAttribute("value", c.Value);
                    doc.DocumentElement.AppendChild(itemNode);
                }

                StringWriter sw = new StringWriter();
                XmlTextWriter xtw = new XmlTextWriter(sw);
                xtw.Formatting = Formatting.Indented;
                doc.WriteTo(xtw);

                // Adding through the query result creates the item in the same config list the
                // rows were read from.
                SPListItem xmlItem = itemByWebPart.Add();
                xmlItem["WebPart"] = thiswpID;
                xmlItem["Property"] = "AllXML";
                xmlItem["Value"] = sw.ToString();
                xmlItem.Update();

                ElevatedWeb.AllowUnsafeUpdates = false;
            }
            catch { throw; }
        }

        /// <summary>
        /// SetWrite runs first, under the caller's identity, so the snapshot holds the current
        /// property values. With elevated set, the rows are replaced inside
        /// RunWithElevatedPrivileges. Otherwise the elevated block only opens and disposes the
        /// site, and the write runs with the current user's rights.
        /// </summary>
        public void WriteConfig(bool elevated)
        {
            SetWrite();
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                // A new SPSite is created inside the elevated delegate so that it carries the
                // elevated identity; both site and web are disposed by the using blocks.
                using (SPSite site = new SPSite(thisSiteGuid))
                using (SPWeb web = site.OpenWeb(site.RootWeb.ID))
                {
                    if (elevated)
                    {
                        UpdateList(web);
                    }
                }
            });

            // Failures of the elevated write are not caught here and go straight to the caller.
            try
            {
                if (!elevated)
                {
                    using (SPSite site = new SPSite(thisSiteGuid))
                    using (SPWeb web = site.OpenWeb(site.RootWeb.ID))
                    {
                        UpdateList(web);
                    }
                }
            }
            catch
            {
                // When the user-context write fails, the properties are reloaded from the stored
                // rows before rethrowing, so this object does not keep values that were never
                // saved.
                ReadConfig();
                throw;
            }
        }

        /// <summary>
        /// Deletes every stored row for this web part with elevated rights. The in-memory
        /// properties and ConfigCache are left as they are, so the object keeps showing the old
        /// values until the next ReadConfig.
        /// </summary>
        public void ClearConfig()
        {
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(thisSiteGuid))
                using (SPWeb web = site.OpenWeb(site.RootWeb.ID))
                {
                    SPList list = EnsureConfigList(web);

                    SPQuery query = new SPQuery();
                    query.Query = "<Where><Eq><FieldRef Name='WebPart'/><Value Type='Text'>" + System.Security.SecurityElement.Escape(thiswpID) + "</Value></Eq></Where>";
                    SPListItemCollection itemByWebPart = list.GetItems(query);

                    web.AllowUnsafeUpdates = true;
                    // The same delete-from-index-0 loop as in UpdateList: each delete shrinks the
                    // collection until none are left.
                    while (itemByWebPart.Count > 0)
                    {
                        itemByWebPart[0].Delete();
                    }
                    web.AllowUnsafeUpdates = false;
                }
            });

        }

        /// <summary>
        /// Loads all rows for this web part with elevated rights into ConfigCache, then copies each
        /// setting onto its property through the typed Get overloads. Last, it recomputes
        /// FilterValue. Properties whose keys are missing keep their current values, so calling
        /// this again after changes to keys that were never stored does not reset them.
        /// </summary>
        public void ReadConfig()
        {

            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(thisSiteGuid))
                using (SPWeb web = site.OpenWeb(site.RootWeb.ID))
                {
                    SPList list = EnsureConfigList(web);

                    SPQuery query = new SPQuery();
                    query.Query = "<Where><Eq><FieldRef Name='WebPart'/><Value Type='Text'>" + System.Security.SecurityElement.Escape(thiswpID) + "</Value></Eq></Where>";
                    SPListItemCollection itemByWebPart = list.GetItems(query);

                    // Clearing here means the cache shows only the rows found by this read; with
                    // no rows, every Get falls back.
                    ConfigCache.Clear();
                    foreach (SPListItem item in itemByWebPart)
                    {

                        // The XML row is expanded into one cache entry per item element. Each
                        // element must carry both key and value attributes.
                        if ((string)item["Property"] == "AllXML")
                        {
                            XmlDocument doc = new XmlDocument();
                            // With no resolver, loading the XML cannot fetch external DTDs or
                            // entities.
                            doc.XmlResolver = null;
                            doc.LoadXml((string)item["Value"]);
                            XmlNodeList nl = doc.GetElementsByTagName("item");

                            foreach (XmlNode ItemNode in nl)
                            {
                                ConfigItem c2 = new ConfigItem();
                                c2.Property = ItemNode.Attributes["key"].Value;
                                c2.WebPart = thiswpID;
                                c2.Value = ItemNode.Attributes["value"].Value;
                                ConfigCache.Add(c2);
                            }
                        }
                        else
                        {
                            // Any other row is treated as an old per-property row, where Property
                            // and Value hold one setting each. The constructor uses this flag to
                            // rewrite such rows in the XML form.
                            isOldConfig = true;
                            ConfigItem c = new ConfigItem();
                            c.Property = (string)item["Property"];
                            c.WebPart = (string)item["WebPart"];
                            c.Value = (string)item["Value"];
                            ConfigCache.Add(c);
                        }

                    }

                }
            });

            // Each call passes the current field as the fallback, so the defaults or earlier
            // values stay for absent keys. This block must run after the elevated read has filled
            // ConfigCache.
            this.Context = Get("Context", this._Context);
            this.Mode = Get("Mode", this._Mode);
            this.ShowCollectionURL = Get("ShowCollectionURL", this._ShowCollectionURL);
            this.ShowCollectionURLApp = Get("ShowCollectionURLApp", this._ShowCollectionURLApp);

            this.RootCollection = Get("RootCollection", this._RootCollection);
            this.RootWeb = Get("RootWeb", this._RootWeb);
            this.ShowTopWeb = Get("ShowTopWeb", this._ShowTopWeb);

            this.RootList = Get("RootList", this._RootList);
            this.RootListName = Get("RootListName", this._RootListName);
            this.ShowTopList = Get("ShowTopList", this._ShowTopList);
            this.ViewName = Get("ViewName", this._ViewName);

            this.RenderMode = Get("RenderMode", this._RenderMode);
            this.Integration = Get("Integration", this._Integration);

            this.TopNode = Get("TopNode", this._TopNode);
            this.TopNodeDescription = Get("TopNodeDescription", this._TopNodeDescription);
            this.TopNodeClosed = Get("TopNodeClosed", this._TopNodeClosed);

            this.MaxDataBindDepth = Get("MaxDataBindDepth", this._MaxDataBindDepth);
            this.ExpandDepth = Get("ExpandDepth", this._ExpandDepth);
            this.NodeIndent = Get("NodeIndent", this._NodeIndent);

            this.OpenWindow = Get("OpenWindow", this._OpenWindow);
            this.LinkFileOnly = Get("LinkFileOnly", this._LinkFileOnly);
            this.ClickOpenOnly = Get("ClickOpenOnly", this._ClickOpenOnly);
            this.ClientSideSelect = Get("ClientSideSelect", this._ClientSideSelect);
            this.ClientSideSelectPath = Get("ClientSideSelectPath", this._ClientSideSelectPath);
            this.HoverOpen = Get("HoverOpen", this._HoverOpen);
            this.CloseOnOpen = Get("CloseOnOpen", this._CloseOnOpen);

            this.MenuAutoOpen = Get("MenuAutoOpen", this._MenuAutoOpen);
            this.MenuAutoClose = Get("MenuAutoClose", this._MenuAutoClose);
            this.MenuAutoCloseNotSelected = Get("MenuAutoCloseNotSelected", this._MenuAutoCloseNotSelected);
            this.MenuAutoCloseNotSelectedReselect = Get("MenuAutoCloseNotSelectedReselect", this._MenuAutoCloseNotSelectedReselect);
            this.MenuInstanceClose = Get("MenuInstanceClose", this._MenuInstanceClose);
            this.MenuSelectFirst = Get("MenuSelectFirst", this._MenuSelectFirst);
            this.MenuSetContentHeight = Get("MenuSetContentHeight", this._MenuSetContentHeight);

            this.OpenWindowName = Get("OpenWindowName", this._OpenWindowName);
            this.SortAllAlpha = Get("SortAllAlpha", this._SortAllAlpha);
            this.AutoExpandToWeb = Get("AutoExpandToWeb", this._AutoExpandToWeb);
            this.ExpandSelected = Get("ExpandSelected", this._ExpandSelected);

            this.HideUpper = Get("HideUpper", this._HideUpper);
            this.HideSame = Get("HideSame", this._HideSame);

            this.ShowLines = Get("ShowLines", this._ShowLines);

            this.ShowIcons = Get("ShowIcons", this._ShowIcons);
            this.ShowIconsLevel = Get("ShowIconsLevel", this._ShowIconsLevel);
            this.ShowIconsLevelDownUp = Get("ShowIconsLevelDownUp", this._ShowIconsLevelDownUp);

            this.ShowIconsWeb = Get("ShowIconsWeb", this._ShowIconsWeb);
            this.ShowIconsDoc = Get("ShowIconsDoc", this._ShowIconsDoc);

            this.LargeIcons = Get("LargeIcons", this._LargeIcons);

            this.ShowWebTitle = Get("ShowWebTitle", this._ShowWebTitle);

            this.ShowHTML = Get("ShowHTML", this._ShowHTML);
            this.ShowDescription = Get("ShowDescription", this._ShowDescription);

            this.ShowFileAsItem = Get("ShowFileAsItem", this._ShowFileAsItem);
            this.ShowFolderAsItem = Get("ShowFolderAsItem", this._ShowFolderAsItem);

            this.PopupToolbar = Get("PopupToolbar", this._PopupToolbar);
            this.HideToolbar = Get("HideToolbar", this._HideToolbar);

            this.NoAjaxLoader = Get("NoAjaxLoader", this._NoAjaxLoader);

            this.ShowListChildren = Get("ShowListChildren", this._ShowListChildren);
            this.ShowListLevel = Get("ShowListLevel", this._ShowListLevel);
            this.ShowListLevelDownUp = Get("ShowListLevelDownUp", this._ShowListLevelDownUp);

            this.ShowItemChildren = Get("ShowItemChildren", this._ShowItemChildren);

            this.ShowWebChildren = Get("ShowWebChildren", this._ShowWebChildren);
            this.ShowWebLevel = Get("ShowWebLevel", this._ShowWebLevel);
            this.ShowWebLevelDownUp = Get("ShowWebLevelDownUp", this._ShowWebLevelDownUp);

            this.ShowDocLibChildren = Get("ShowDocLibChildren", this._ShowDocLibChildren);
            this.ShowDocLevel = Get("ShowDocLevel", this._ShowDocLevel);
            this.ShowDocLevelDownUp = Get("ShowDocLevelDownUp", this._ShowDocLevelDownUp);

            this.ShowFileChildren = Get("ShowFileChildren", this._ShowFileChildren);
            this.ShowFolderChildren = Get("ShowFolderChildren", this._ShowFolderChildren);
            this.HideEmptyFolders = Get("HideEmptyFolders", this._HideEmptyFolders);

            this.ShowGlobalNav = Get("ShowGlobalNav", this._ShowGlobalNav);
            this.ShowGlobalNavLevel = Get("ShowGlobalNavLevel", this._ShowGlobalNavLevel);
            this.ShowGlobalNavDownUp = Get("ShowGlobalNavDownUp", this._ShowGlobalNavDownUp);

            this.ShowQuickNav = Get("ShowQuickNav", this._ShowQuickNav);
            this.ShowQuickNavLevel = Get("ShowQuickNavLevel", this._ShowQuickNavLevel);
            this.ShowQuickNavDownUp = Get("ShowQuickNavDownUp", this._ShowQuickNavDownUp);

            this.ExcludeFilter = Get("ExcludeFilter", this._ExcludeFilter);
            this.ExcludeFilterURL = Get("ExcludeFilterURL", this._ExcludeFilterURL);

            this.StateSave = Get("StateSave", this._StateSave);
            this.StateReadonly = Get("StateReadonly", this._StateReadonly);

            this.FilterSave = Get("FilterSave", this._FilterSave);
            this.FilterReadonly = Get("FilterReadonly", this._FilterReadonly);

            this.SortSave = Get("SortSave", this._SortSave);
            this.SortReadonly = Get("SortReadonly", this._SortReadonly);

            this.DisableDefaultStyles = Get("DisableDefaultStyles", this._DisableDefaultStyles);
            this.DisableSharePointStyles = Get("DisableSharePointStyles", this._DisableSharePointStyles);

            this.StylesOuterArea = Get("StylesOuterArea", this._StylesOuterArea);

            this.ElevatedView = Get("ElevatedView", this._ElevatedView);
            this.AllowConfig = Get("AllowConfig", this._AllowConfig);
            this.AllowFilter = Get("AllowFilter", this._AllowFilter);
            this.AllowSort = Get("AllowSort", this._AllowSort);

            // Rebuilt from 27 on every read, so a flag turned back on restores its bits. Traces:
            // ShowDocLibChildren false gives 27 & ~24 = 3. ShowFolderChildren false gives 27 & ~14
            // = 17, since 4 is not set in 27. ShowListChildren false gives 25, and ShowWebChildren
            // false gives 26. When several are false, the masks combine.
            this._FilterValue = 27;
            if (!this.ShowDocLibChildren) { this._FilterValue &= ~(uint)(8 + 16); }
            if (!this.ShowFolderChildren) { this._FilterValue &= ~(uint)(8 + 4 + 2); }
            if (!this.ShowListChildren) { this._FilterValue &= ~(uint)(2); }
            if (!this.ShowWebChildren) { this._FilterValue &= ~(uint)(1); }

        }

        /// <summary>
        /// Returns the config list from the given web, creating it when the name lookup throws
        /// ArgumentException. On the lookup path, it also checks once per instance that the
        /// item-added event receiver is registered.
        /// </summary>
        private SPList EnsureConfigList(SPWeb ElevatedWeb)
        {
            SPList CList;
            try
            {
                CList = ElevatedWeb.Lists[ConfigListName];
                if (checkAddEventReceiver)
                {
                    // Cleared before the search, so even a failed registration is not retried by
                    // this instance.
                    this.checkAddEventReceiver = false;
                    string ClassEvent = "dalroTo.ConfigItemEventReceiver";
                    bool found = false;
                    foreach (SPEventReceiverDefinition def in CList.EventReceivers)
                    {
                        // Only the receiver class name is compared; its assembly and event type
                        // are not checked.
                        if (def.Class == ClassEvent) { found = true; break; }
                    }

                    if (!found)
                    {
                        ElevatedWeb.AllowUnsafeUpdates = true;
                        SPEventReceiverDefinition definition = CList.EventReceivers.Add();
                        definition.Class = ClassEvent;
                        // The receiver is tied to the assembly that contains this class.
                        definition.Assembly = this.GetType().Assembly.FullName;
                        definition.SequenceNumber = 5001;
                        // Only ItemAdded is registered, so the receiver runs when UpdateList adds
                        // the XML row, not when ClearConfig deletes rows.
                        definition.Type = SPEventReceiverType.ItemAdded;
                        definition.Update();
                        ElevatedWeb.AllowUnsafeUpdates = false;
                    }
                }

            }
            catch (ArgumentException)
            {
                // This branch is reached when no list with that title exists. A list created here
                // gets no event receiver in this call; because checkAddEventReceiver stays true, a
                // later call from this instance adds it.
                ElevatedWeb.AllowUnsafeUpdates = true;
                Guid newGuid = ElevatedWeb.Lists.Add(ConfigListName, "", SPListTemplateType.GenericList);
                CList = ElevatedWeb.Lists[newGuid];
                CList.Hidden = true;

                CList.Fields.Add("WebPart", SPFieldType.Text, true);

                CList.Fields.Add("Property", SPFieldType.Text, true);

                // Value is a multi-line Note field so that it can hold the whole XML document.
                // WebPart and Property are single-line text.
                CList.Fields.Add("Value", SPFieldType.Note, true);

                CList.Update();

                SPView defaultView = CList.DefaultView;
                SPViewFieldCollection collViewFields = defaultView.ViewFields;
                collViewFields.Add("WebPart");
                collViewFields.Add("Property");
                collViewFields.Add("Value");
                defaultView.Update();


                SPField field = CList.Fields["WebPart"];
                // WebPart is indexed because every read, write and clear filters on it with an Eq
                // query.
                field.Indexed = true;
                field.Update();

                field = CList.Fields["Property"];
                field.Indexed = true;
                field.Update();

                ElevatedWeb.AllowUnsafeUpdates = false;

            }



            return CList;
        }

        /// <summary>
        /// Serializes this object with JavaScriptSerializer. The registered ConfigConverter gets
        /// the full flag and so decides the JSON shape and which members appear.
        /// </summary>
        public string GetConfigJSON(bool full)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            js.RegisterConverters(new JavaScriptConverter[] { new ConfigConverter { FullSerialization = full } });
            return js.Serialize(this);
        }

        /// <summary>
        /// Null or empty input leaves every setting unchanged. Otherwise the JSON is read as a
        /// JsonDictionary, and its dictionary is applied by the overload below. Nothing is stored
        /// until WriteConfig runs.
        /// </summary>
        public void SetConfigJSON(string config)
        {
            if (String.IsNullOrEmpty(config)) { return; }

            MemoryStream stream1 = new MemoryStream(UTF8Encoding.UTF8.GetBytes(config));
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(JsonDictionary));
            JsonDictionary d = ser.ReadObject(stream1) as JsonDictionary;

            SetConfigJSON(d.GetDictionary);

        }

        /// <summary>
        /// For each public property whose name appears as a key, the dictionary value is assigned
        /// by reflection. A value whose runtime type does not fit the property, for example a
        /// string for a bool, throws in SetValue, and the inner catch skips that property. An empty
        /// dictionary returns at once, and unknown keys are ignored.
        /// </summary>
        public void SetConfigJSON(Dictionary<string, object> dict)
        {
            if (dict.Count == 0) { return; }

            try
            {
                System.Type T = this.GetType();
                System.Reflection.PropertyInfo[] PI = T.GetProperties();

                foreach (System.Reflection.PropertyInfo i in PI)
                {
                    try
                    {
                        if (dict.ContainsKey(i.Name))
                        {
                            // No conversion is done: the object from the dictionary must already
                            // be of the property's type, such as an int for NodeIndent.
                            // FilterValue has no setter, so setting it fails and is skipped.
                            i.SetValue(this, dict[i.Name], null);
                        }
                    }
                    catch { }
                }

            }
            catch { }
        }

        #endregion
    }
}
