namespace dalroTo {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resource1 {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource1() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("dalroTo.Resource1", typeof(Resource1).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AutoExpandToWeb {
            get {
                return ResourceManager.GetString("AutoExpandToWeb", resourceCulture);
            }
        }
        
        internal static string btnClearFilter {
            get {
                return ResourceManager.GetString("btnClearFilter", resourceCulture);
            }
        }
        
        internal static string btnClearSort {
            get {
                return ResourceManager.GetString("btnClearSort", resourceCulture);
            }
        }
        
        internal static string btnFilter {
            get {
                return ResourceManager.GetString("btnFilter", resourceCulture);
            }
        }
        
        internal static string btnRefresh {
            get {
                return ResourceManager.GetString("btnRefresh", resourceCulture);
            }
        }
        
        internal static string btnSettings {
            get {
                return ResourceManager.GetString("btnSettings", resourceCulture);
            }
        }
        
        internal static string CancelButton {
            get {
                return ResourceManager.GetString("CancelButton", resourceCulture);
            }
        }
        
        internal static string ClickOnNodeTitle {
            get {
                return ResourceManager.GetString("ClickOnNodeTitle", resourceCulture);
            }
        }
        
        internal static string ClickOpenOnly {
            get {
                return ResourceManager.GetString("ClickOpenOnly", resourceCulture);
            }
        }
        
        internal static string ClientSideSelect {
            get {
                return ResourceManager.GetString("ClientSideSelect", resourceCulture);
            }
        }
        
        internal static string ClientSideSelectPath {
            get {
                return ResourceManager.GetString("ClientSideSelectPath", resourceCulture);
            }
        }
        
        internal static string CloseOnOpen {
            get {
                return ResourceManager.GetString("CloseOnOpen", resourceCulture);
            }
        }
        
        internal static string CommonOptionsText {
            get {
                return ResourceManager.GetString("CommonOptionsText", resourceCulture);
            }
        }
        
        internal static string CommonOptionsTitle {
            get {
                return ResourceManager.GetString("CommonOptionsTitle", resourceCulture);
            }
        }
        
        internal static string CommonOptionsViewText {
            get {
                return ResourceManager.GetString("CommonOptionsViewText", resourceCulture);
            }
        }
        
        internal static string CommonOptionsViewTitle {
            get {
                return ResourceManager.GetString("CommonOptionsViewTitle", resourceCulture);
            }
        }
        
        internal static string ContextGlobal1 {
            get {
                return ResourceManager.GetString("ContextGlobal1", resourceCulture);
            }
        }
        
        internal static string ContextGlobal2 {
            get {
                return ResourceManager.GetString("ContextGlobal2", resourceCulture);
            }
        }
        
        internal static string ContextGlobal3 {
            get {
                return ResourceManager.GetString("ContextGlobal3", resourceCulture);
            }
        }
        
        internal static string ContextGlobal4 {
            get {
                return ResourceManager.GetString("ContextGlobal4", resourceCulture);
            }
        }
        
        internal static string ContextGlobal5 {
            get {
                return ResourceManager.GetString("ContextGlobal5", resourceCulture);
            }
        }
        
        internal static string ContextWebPart {
            get {
                return ResourceManager.GetString("ContextWebPart", resourceCulture);
            }
        }
        
        internal static string DisableDefaultStyles {
            get {
                return ResourceManager.GetString("DisableDefaultStyles", resourceCulture);
            }
        }
        
        internal static string DisableSharePointStyles {
            get {
                return ResourceManager.GetString("DisableSharePointStyles", resourceCulture);
            }
        }
        
        internal static string DocumentLibraries {
            get {
                return ResourceManager.GetString("DocumentLibraries", resourceCulture);
            }
        }
        
        internal static string Down {
            get {
                return ResourceManager.GetString("Down", resourceCulture);
            }
        }
        
        internal static string ElevatedView {
            get {
                return ResourceManager.GetString("ElevatedView", resourceCulture);
            }
        }
        
        internal static string ElevatedViewHeader {
            get {
                return ResourceManager.GetString("ElevatedViewHeader", resourceCulture);
            }
        }
        
        internal static string ElevatedViewText {
            get {
                return ResourceManager.GetString("ElevatedViewText", resourceCulture);
            }
        }
        
        internal static string ElevatedViewTitle {
            get {
                return ResourceManager.GetString("ElevatedViewTitle", resourceCulture);
            }
        }
        
        internal static string EmbedCode {
            get {
                return ResourceManager.GetString("EmbedCode", resourceCulture);
            }
        }
        
        internal static string EmbedText {
            get {
                return ResourceManager.GetString("EmbedText", resourceCulture);
            }
        }
        
        internal static string EmbedTitle {
            get {
                return ResourceManager.GetString("EmbedTitle", resourceCulture);
            }
        }
        
        internal static string ExcludeFilter {
            get {
                return ResourceManager.GetString("ExcludeFilter", resourceCulture);
            }
        }
        
        internal static string ExcludeFilterURL {
            get {
                return ResourceManager.GetString("ExcludeFilterURL", resourceCulture);
            }
        }
        
        internal static string ExColSymbolsArrow {
            get {
                return ResourceManager.GetString("ExColSymbolsArrow", resourceCulture);
            }
        }
        
        internal static string ExColSymbolsBig1 {
            get {
                return ResourceManager.GetString("ExColSymbolsBig1", resourceCulture);
            }
        }
        
        internal static string ExColSymbolsDefault {
            get {
                return ResourceManager.GetString("ExColSymbolsDefault", resourceCulture);
            }
        }
        
        internal static string ExColSymbolsLines {
            get {
                return ResourceManager.GetString("ExColSymbolsLines", resourceCulture);
            }
        }
        
        internal static string ExColSymbolsNone {
            get {
                return ResourceManager.GetString("ExColSymbolsNone", resourceCulture);
            }
        }
        
        internal static string ExColSymbolsSharePoint {
            get {
                return ResourceManager.GetString("ExColSymbolsSharePoint", resourceCulture);
            }
        }
        
        internal static string ExColSymbolsSimple {
            get {
                return ResourceManager.GetString("ExColSymbolsSimple", resourceCulture);
            }
        }
        
        internal static string ExpandSelected {
            get {
                return ResourceManager.GetString("ExpandSelected", resourceCulture);
            }
        }
        
        internal static string ExpandTo {
            get {
                return ResourceManager.GetString("ExpandTo", resourceCulture);
            }
        }
        
        internal static string ExpColSymbols {
            get {
                return ResourceManager.GetString("ExpColSymbols", resourceCulture);
            }
        }
        
        internal static string Files {
            get {
                return ResourceManager.GetString("Files", resourceCulture);
            }
        }
        
        internal static string FilterClear {
            get {
                return ResourceManager.GetString("FilterClear", resourceCulture);
            }
        }
        
        internal static string FilterClearGlobal {
            get {
                return ResourceManager.GetString("FilterClearGlobal", resourceCulture);
            }
        }
        
        internal static string FilterMaintenance {
            get {
                return ResourceManager.GetString("FilterMaintenance", resourceCulture);
            }
        }
        
        internal static string FilterReadonly {
            get {
                return ResourceManager.GetString("FilterReadonly", resourceCulture);
            }
        }
        
        internal static string FilterSave {
            get {
                return ResourceManager.GetString("FilterSave", resourceCulture);
            }
        }
        
        internal static string FilterSaveDisabled {
            get {
                return ResourceManager.GetString("FilterSaveDisabled", resourceCulture);
            }
        }
        
        internal static string FilterSaveGlobalAll {
            get {
                return ResourceManager.GetString("FilterSaveGlobalAll", resourceCulture);
            }
        }
        
        internal static string FilterSaveGlobalUser {
            get {
                return ResourceManager.GetString("FilterSaveGlobalUser", resourceCulture);
            }
        }
        
        internal static string FilterSaveInstanceAll {
            get {
                return ResourceManager.GetString("FilterSaveInstanceAll", resourceCulture);
            }
        }
        
        internal static string FilterSaveInstanceUser {
            get {
                return ResourceManager.GetString("FilterSaveInstanceUser", resourceCulture);
            }
        }
        
        internal static string FilterSaveText {
            get {
                return ResourceManager.GetString("FilterSaveText", resourceCulture);
            }
        }
        
        internal static string FilterSaveTitle {
            get {
                return ResourceManager.GetString("FilterSaveTitle", resourceCulture);
            }
        }
        
        internal static string FilterText {
            get {
                return ResourceManager.GetString("FilterText", resourceCulture);
            }
        }
        
        internal static string FilterTitle {
            get {
                return ResourceManager.GetString("FilterTitle", resourceCulture);
            }
        }
        
        internal static string Folders {
            get {
                return ResourceManager.GetString("Folders", resourceCulture);
            }
        }
        
        internal static string GlobalNav {
            get {
                return ResourceManager.GetString("GlobalNav", resourceCulture);
            }
        }
        
        internal static string HideEmptyFolders {
            get {
                return ResourceManager.GetString("HideEmptyFolders", resourceCulture);
            }
        }
        
        internal static string HideSame {
            get {
                return ResourceManager.GetString("HideSame", resourceCulture);
            }
        }
        
        internal static string HideToolbar {
            get {
                return ResourceManager.GetString("HideToolbar", resourceCulture);
            }
        }
        
        internal static string HideUpper {
            get {
                return ResourceManager.GetString("HideUpper", resourceCulture);
            }
        }
        
        internal static string HoverOpen {
            get {
                return ResourceManager.GetString("HoverOpen", resourceCulture);
            }
        }
        
        internal static string HoverTitle {
            get {
                return ResourceManager.GetString("HoverTitle", resourceCulture);
            }
        }
        
        internal static string Integration {
            get {
                return ResourceManager.GetString("Integration", resourceCulture);
            }
        }
        
        internal static string IntegrationLeftBottom {
            get {
                return ResourceManager.GetString("IntegrationLeftBottom", resourceCulture);
            }
        }
        
        internal static string IntegrationLeftReplace {
            get {
                return ResourceManager.GetString("IntegrationLeftReplace", resourceCulture);
            }
        }
        
        internal static string IntegrationLeftTop {
            get {
                return ResourceManager.GetString("IntegrationLeftTop", resourceCulture);
            }
        }
        
        internal static string IntegrationStandard {
            get {
                return ResourceManager.GetString("IntegrationStandard", resourceCulture);
            }
        }
        
        internal static string IntegrationTopAfter {
            get {
                return ResourceManager.GetString("IntegrationTopAfter", resourceCulture);
            }
        }
        
        internal static string IntegrationTopBefore {
            get {
                return ResourceManager.GetString("IntegrationTopBefore", resourceCulture);
            }
        }
        
        internal static string IntegrationTopReplace {
            get {
                return ResourceManager.GetString("IntegrationTopReplace", resourceCulture);
            }
        }
        
        internal static string Items {
            get {
                return ResourceManager.GetString("Items", resourceCulture);
            }
        }
        
        internal static string LargeIcons {
            get {
                return ResourceManager.GetString("LargeIcons", resourceCulture);
            }
        }
        
        internal static string LinkFileOnly {
            get {
                return ResourceManager.GetString("LinkFileOnly", resourceCulture);
            }
        }
        
        internal static string Lists {
            get {
                return ResourceManager.GetString("Lists", resourceCulture);
            }
        }
        
        internal static string MaxDepth {
            get {
                return ResourceManager.GetString("MaxDepth", resourceCulture);
            }
        }
        
        internal static string MaxDepthAll {
            get {
                return ResourceManager.GetString("MaxDepthAll", resourceCulture);
            }
        }
        
        internal static string MenuAutoClose {
            get {
                return ResourceManager.GetString("MenuAutoClose", resourceCulture);
            }
        }
        
        internal static string MenuAutoCloseNotSelected {
            get {
                return ResourceManager.GetString("MenuAutoCloseNotSelected", resourceCulture);
            }
        }
        
        internal static string MenuAutoCloseNotSelectedReselect {
            get {
                return ResourceManager.GetString("MenuAutoCloseNotSelectedReselect", resourceCulture);
            }
        }
        
        internal static string MenuAutoOpen {
            get {
                return ResourceManager.GetString("MenuAutoOpen", resourceCulture);
            }
        }
        
        internal static string MenuBehaviourTitle {
            get {
                return ResourceManager.GetString("MenuBehaviourTitle", resourceCulture);
            }
        }
        
        internal static string MenuInstanceClose {
            get {
                return ResourceManager.GetString("MenuInstanceClose", resourceCulture);
            }
        }
        
        internal static string MenuSelectFirst {
            get {
                return ResourceManager.GetString("MenuSelectFirst", resourceCulture);
            }
        }
        
        internal static string MenuSetContentHeight {
            get {
                return ResourceManager.GetString("MenuSetContentHeight", resourceCulture);
            }
        }
        
        internal static string Mode {
            get {
                return ResourceManager.GetString("Mode", resourceCulture);
            }
        }
        
        internal static string ModeCollections {
            get {
                return ResourceManager.GetString("ModeCollections", resourceCulture);
            }
        }
        
        internal static string ModeFarm {
            get {
                return ResourceManager.GetString("ModeFarm", resourceCulture);
            }
        }
        
        internal static string ModeSingle {
            get {
                return ResourceManager.GetString("ModeSingle", resourceCulture);
            }
        }
        
        internal static string NameNewWindow {
            get {
                return ResourceManager.GetString("NameNewWindow", resourceCulture);
            }
        }
        
        internal static string NoAjaxLoader {
            get {
                return ResourceManager.GetString("NoAjaxLoader", resourceCulture);
            }
        }
        
        internal static string NodeIndent {
            get {
                return ResourceManager.GetString("NodeIndent", resourceCulture);
            }
        }
        
        internal static string NodeIndentLarge {
            get {
                return ResourceManager.GetString("NodeIndentLarge", resourceCulture);
            }
        }
        
        internal static string NodeIndentMiddle {
            get {
                return ResourceManager.GetString("NodeIndentMiddle", resourceCulture);
            }
        }
        
        internal static string NodeIndentNone {
            get {
                return ResourceManager.GetString("NodeIndentNone", resourceCulture);
            }
        }
        
        internal static string NodeIndentSmal {
            get {
                return ResourceManager.GetString("NodeIndentSmal", resourceCulture);
            }
        }
        
        internal static string NoList {
            get {
                return ResourceManager.GetString("NoList", resourceCulture);
            }
        }
        
        internal static string OKButton {
            get {
                return ResourceManager.GetString("OKButton", resourceCulture);
            }
        }
        
        internal static string OnOpenTitle {
            get {
                return ResourceManager.GetString("OnOpenTitle", resourceCulture);
            }
        }
        
        internal static string OpenLinks {
            get {
                return ResourceManager.GetString("OpenLinks", resourceCulture);
            }
        }
        
        internal static string OpenLinksNew {
            get {
                return ResourceManager.GetString("OpenLinksNew", resourceCulture);
            }
        }
        
        internal static string OpenLinksSame {
            get {
                return ResourceManager.GetString("OpenLinksSame", resourceCulture);
            }
        }
        
        internal static string OpenLinksSamePostback {
            get {
                return ResourceManager.GetString("OpenLinksSamePostback", resourceCulture);
            }
        }
        
        internal static string OptionsContextDescription {
            get {
                return ResourceManager.GetString("OptionsContextDescription", resourceCulture);
            }
        }
        
        internal static string OptionsContextText {
            get {
                return ResourceManager.GetString("OptionsContextText", resourceCulture);
            }
        }
        
        internal static string OptionsContextTitle {
            get {
                return ResourceManager.GetString("OptionsContextTitle", resourceCulture);
            }
        }
        
        internal static string OtherVisualOptions {
            get {
                return ResourceManager.GetString("OtherVisualOptions", resourceCulture);
            }
        }
        
        internal static string PopupToolbar {
            get {
                return ResourceManager.GetString("PopupToolbar", resourceCulture);
            }
        }
        
        internal static string QuickNav {
            get {
                return ResourceManager.GetString("QuickNav", resourceCulture);
            }
        }
        
        internal static string RightAdmin {
            get {
                return ResourceManager.GetString("RightAdmin", resourceCulture);
            }
        }
        
        internal static string RightChange {
            get {
                return ResourceManager.GetString("RightChange", resourceCulture);
            }
        }
        
        internal static string RightRead {
            get {
                return ResourceManager.GetString("RightRead", resourceCulture);
            }
        }
        
        internal static string RightsConfig {
            get {
                return ResourceManager.GetString("RightsConfig", resourceCulture);
            }
        }
        
        internal static string RightsFilter {
            get {
                return ResourceManager.GetString("RightsFilter", resourceCulture);
            }
        }
        
        internal static string RightsSort {
            get {
                return ResourceManager.GetString("RightsSort", resourceCulture);
            }
        }
        
        internal static string RightsText {
            get {
                return ResourceManager.GetString("RightsText", resourceCulture);
            }
        }
        
        internal static string RightsTitle {
            get {
                return ResourceManager.GetString("RightsTitle", resourceCulture);
            }
        }
        
        internal static string RootCollection {
            get {
                return ResourceManager.GetString("RootCollection", resourceCulture);
            }
        }
        
        internal static string RootList {
            get {
                return ResourceManager.GetString("RootList", resourceCulture);
            }
        }
        
        internal static string ShowCollectionURL {
            get {
                return ResourceManager.GetString("ShowCollectionURL", resourceCulture);
            }
        }
        
        internal static string ShowCollectionURLApp {
            get {
                return ResourceManager.GetString("ShowCollectionURLApp", resourceCulture);
            }
        }
        
        internal static string ShowDescription {
            get {
                return ResourceManager.GetString("ShowDescription", resourceCulture);
            }
        }
        
        internal static string ShowFileAsItem {
            get {
                return ResourceManager.GetString("ShowFileAsItem", resourceCulture);
            }
        }
        
        internal static string ShowFolderAsItem {
            get {
                return ResourceManager.GetString("ShowFolderAsItem", resourceCulture);
            }
        }
        
        internal static string ShowHTML {
            get {
                return ResourceManager.GetString("ShowHTML", resourceCulture);
            }
        }
        
        internal static string ShowIcons {
            get {
                return ResourceManager.GetString("ShowIcons", resourceCulture);
            }
        }
        
        internal static string ShowIconsDoc {
            get {
                return ResourceManager.GetString("ShowIconsDoc", resourceCulture);
            }
        }
        
        internal static string ShowIconsWeb {
            get {
                return ResourceManager.GetString("ShowIconsWeb", resourceCulture);
            }
        }
        
        internal static string ShowLines {
            get {
                return ResourceManager.GetString("ShowLines", resourceCulture);
            }
        }
        
        internal static string ShowNodes {
            get {
                return ResourceManager.GetString("ShowNodes", resourceCulture);
            }
        }
        
        internal static string ShowTopList {
            get {
                return ResourceManager.GetString("ShowTopList", resourceCulture);
            }
        }
        
        internal static string ShowTopWeb {
            get {
                return ResourceManager.GetString("ShowTopWeb", resourceCulture);
            }
        }
        
        internal static string ShowWebTitle {
            get {
                return ResourceManager.GetString("ShowWebTitle", resourceCulture);
            }
        }
        
        internal static string SortAllAlpha {
            get {
                return ResourceManager.GetString("SortAllAlpha", resourceCulture);
            }
        }
        
        internal static string SortClear {
            get {
                return ResourceManager.GetString("SortClear", resourceCulture);
            }
        }
        
        internal static string SortClearGlobal {
            get {
                return ResourceManager.GetString("SortClearGlobal", resourceCulture);
            }
        }
        
        internal static string SortMaintenance {
            get {
                return ResourceManager.GetString("SortMaintenance", resourceCulture);
            }
        }
        
        internal static string SortReadonly {
            get {
                return ResourceManager.GetString("SortReadonly", resourceCulture);
            }
        }
        
        internal static string SortSave {
            get {
                return ResourceManager.GetString("SortSave", resourceCulture);
            }
        }
        
        internal static string SortSaveDisabled {
            get {
                return ResourceManager.GetString("SortSaveDisabled", resourceCulture);
            }
        }
        
        internal static string SortSaveGlobalAll {
            get {
                return ResourceManager.GetString("SortSaveGlobalAll", resourceCulture);
            }
        }
        
        internal static string SortSaveGlobalUser {
            get {
                return ResourceManager.GetString("SortSaveGlobalUser", resourceCulture);
            }
        }
        
        internal static string SortSaveInstanceAll {
            get {
                return ResourceManager.GetString("SortSaveInstanceAll", resourceCulture);
            }
        }
        
        internal static string SortSaveInstanceUser {
            get {
                return ResourceManager.GetString("SortSaveInstanceUser", resourceCulture);
            }
        }
        
        internal static string SortSaveText {
            get {
                return ResourceManager.GetString("SortSaveText", resourceCulture);
            }
        }
        
        internal static string SortSaveTitle {
            get {
                return ResourceManager.GetString("SortSaveTitle", resourceCulture);
            }
        }
        
        internal static string StartLevel {
            get {
                return ResourceManager.GetString("StartLevel", resourceCulture);
            }
        }
        
        internal static string StartLevelOption0 {
            get {
                return ResourceManager.GetString("StartLevelOption0", resourceCulture);
            }
        }
        
        internal static string StartLevelOption1 {
            get {
                return ResourceManager.GetString("StartLevelOption1", resourceCulture);
            }
        }
        
        internal static string StateClear {
            get {
                return ResourceManager.GetString("StateClear", resourceCulture);
            }
        }
        
        internal static string StateClearGlobal {
            get {
                return ResourceManager.GetString("StateClearGlobal", resourceCulture);
            }
        }
        
        internal static string StateMaintenance {
            get {
                return ResourceManager.GetString("StateMaintenance", resourceCulture);
            }
        }
        
        internal static string StateReadonly {
            get {
                return ResourceManager.GetString("StateReadonly", resourceCulture);
            }
        }
        
        internal static string StateSave {
            get {
                return ResourceManager.GetString("StateSave", resourceCulture);
            }
        }
        
        internal static string StateSaveDisabled {
            get {
                return ResourceManager.GetString("StateSaveDisabled", resourceCulture);
            }
        }
        
        internal static string StateSaveGlobalAll {
            get {
                return ResourceManager.GetString("StateSaveGlobalAll", resourceCulture);
            }
        }
        
        internal static string StateSaveGlobalUser {
            get {
                return ResourceManager.GetString("StateSaveGlobalUser", resourceCulture);
            }
        }
        
        internal static string StateSaveInstanceAll {
            get {
                return ResourceManager.GetString("StateSaveInstanceAll", resourceCulture);
            }
        }
        
        internal static string StateSaveInstanceUser {
            get {
                return ResourceManager.GetString("StateSaveInstanceUser", resourceCulture);
            }
        }
        
        internal static string StateText {
            get {
                return ResourceManager.GetString("StateText", resourceCulture);
            }
        }
        
        internal static string StateTitle {
            get {
                return ResourceManager.GetString("StateTitle", resourceCulture);
            }
        }
        
        internal static string StylesDefault {
            get {
                return ResourceManager.GetString("StylesDefault", resourceCulture);
            }
        }
        
        internal static string StylesLoadLargeDoc {
            get {
                return ResourceManager.GetString("StylesLoadLargeDoc", resourceCulture);
            }
        }
        
        internal static string StylesLoadLargeIcons1 {
            get {
                return ResourceManager.GetString("StylesLoadLargeIcons1", resourceCulture);
            }
        }
        
        internal static string StylesLoadLargeWeb {
            get {
                return ResourceManager.GetString("StylesLoadLargeWeb", resourceCulture);
            }
        }
        
        internal static string StylesLoadMy {
            get {
                return ResourceManager.GetString("StylesLoadMy", resourceCulture);
            }
        }
        
        internal static string StylesLoadSmalIcons1 {
            get {
                return ResourceManager.GetString("StylesLoadSmalIcons1", resourceCulture);
            }
        }
        
        internal static string StylesLoadSmalIcons2 {
            get {
                return ResourceManager.GetString("StylesLoadSmalIcons2", resourceCulture);
            }
        }
        
        internal static string StylesLoadTemplate {
            get {
                return ResourceManager.GetString("StylesLoadTemplate", resourceCulture);
            }
        }
        
        internal static string StylesOuterArea {
            get {
                return ResourceManager.GetString("StylesOuterArea", resourceCulture);
            }
        }
        
        internal static string StylesText {
            get {
                return ResourceManager.GetString("StylesText", resourceCulture);
            }
        }
        
        internal static string StylesTitle {
            get {
                return ResourceManager.GetString("StylesTitle", resourceCulture);
            }
        }
        
        internal static string ThisWebsiteCollection {
            get {
                return ResourceManager.GetString("ThisWebsiteCollection", resourceCulture);
            }
        }
        
        internal static string TopNode {
            get {
                return ResourceManager.GetString("TopNode", resourceCulture);
            }
        }
        
        internal static string TopNodeClosed {
            get {
                return ResourceManager.GetString("TopNodeClosed", resourceCulture);
            }
        }
        
        internal static string Up {
            get {
                return ResourceManager.GetString("Up", resourceCulture);
            }
        }
        
        internal static string ViewName {
            get {
                return ResourceManager.GetString("ViewName", resourceCulture);
            }
        }
        
        internal static string ViewOptionsText {
            get {
                return ResourceManager.GetString("ViewOptionsText", resourceCulture);
            }
        }
        
        internal static string ViewOptionsTitle {
            get {
                return ResourceManager.GetString("ViewOptionsTitle", resourceCulture);
            }
        }
        
        internal static string ViewRenderAs {
            get {
                return ResourceManager.GetString("ViewRenderAs", resourceCulture);
            }
        }
        
        internal static string ViewRenderAsFlyout {
            get {
                return ResourceManager.GetString("ViewRenderAsFlyout", resourceCulture);
            }
        }
        
        internal static string ViewRenderAsMenu {
            get {
                return ResourceManager.GetString("ViewRenderAsMenu", resourceCulture);
            }
        }
        
        internal static string ViewRenderAsTreeView {
            get {
                return ResourceManager.GetString("ViewRenderAsTreeView", resourceCulture);
            }
        }
        
        internal static string Websites {
            get {
                return ResourceManager.GetString("Websites", resourceCulture);
            }
        }
    }
}
