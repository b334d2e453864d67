/*
 * Keeps an in-memory copy of sort entries that are stored in a hidden SharePoint list, with one
 * record per pair of WebPart and User column values. Each record packs its entries into the Node
 * column as key[data] pairs separated by semicolons. The constructor picks those two filter values
 * from the save mode and loads the cache. IsNodeInSortList and GetSortList read the cache, while
 * AddToSortList, ClearAll and Refresh write to or reread the list and then reload it. List access
 * runs with elevated privileges against the root web of the chosen site, EnsureSortList creates or
 * upgrades the list on demand, and rwLock serializes the public methods that touch the shared set
 * and dictionary.
 */
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading;

namespace dalroTo
{
    internal class SortHandler
    {
        // name of the list that stores item Sortlist
        private const String SortListName = @"dalroTo_Sort";

        // Navigation Settings context
        private Guid thisSiteGuid;
        private string _WebPart;
        private string _User;
        /// <summary>
        /// Save mode: 1 shares entries across users, 2 across web parts, 3 across both, and 4 turns
        /// saving off and uses NONE for both filters; any other value keeps per-user, per-web-part
        /// records.
        /// </summary>
        private int StateSave;
        /// <summary>
        /// When true, AddToSortList ignores every call, though ClearAll still writes to the list.
        /// </summary>
        private bool StateReadonly;

        // strings used to filter queries to access Sort list
        private String WebPartContext;
        /// <summary>
        /// Together with WebPartContext, this is the value matched in the list's User column and
        /// stored on newly created records.
        /// </summary>
        private String UserContext;

        // in memory Sorts
        private HashSet<string> SortCache = new HashSet<string>();
        // <key, clicked>
        private Dictionary<string, string> sortdata = new Dictionary<string, string>();

        /// <summary>
        /// Held around every cache reload and read made after construction, so a reader never sees
        /// the set or dictionary half refilled.
        /// </summary>
        private Object rwLock = new Object();
        /// <summary>
        /// Cleared by the first EnsureSortList call that finds an existing list, so the receiver
        /// and field checks run once per handler instance.
        /// </summary>
        private bool checkAddEventReceiver = true;

        public SortHandler(String SiteID, String WebPart, String User, int SSave, bool Sreadonly)
        {
            String sSiteID = SiteID;
            // A configured global site ID replaces the caller's, so every handler then uses that
            // one site's list; new Guid throws if the chosen string is not a valid GUID.
            if (!String.IsNullOrEmpty(Static.GlobalSortSiteID))
            {
                sSiteID = Static.GlobalSortSiteID;
            }
            thisSiteGuid = new Guid(sSiteID);
            _WebPart = WebPart;
            _User = User;
            StateSave = SSave;
            StateReadonly = Sreadonly;

            // WebPart Admin Settings Override States
            WebPartContext = _WebPart; // Priority To: Save Per User Per WebPart as safe fallback
            // For example, StateSave 3 yields AllWebParts here and AllUsers below, so one record
            // serves every user on every web part.
            if (StateSave == 2 || StateSave == 3) WebPartContext = "AllWebParts";
            if (StateSave == 4) WebPartContext = "NONE";
            // WebPart User Settings Override States
            UserContext = _User; // Priority To: Save Per User Per WebPart as safe fallback
            if (StateSave == 1 || StateSave == 3) UserContext = "AllUsers";
            if (StateSave == 4)
            {
                UserContext = "NONE";
            }
            // Get Sorts
            GetCache();
        }
        /// <summary>
        /// Answers from the cached keys only, without querying the list; changes written by other
        /// handlers show up only after a Refresh or a write through this one.
        /// </summary>
        public bool IsNodeInSortList(String Node)
        {
            bool lockTaken = false;
            bool retVal;
            try
            {
                Monitor.Enter(rwLock, ref lockTaken);
                retVal = SortCache.Contains(Node);
            }
            finally
            {
                if (lockTaken) Monitor.Exit(rwLock);
            }
            return retVal;
        }
        /// <summary>
        /// Replaces both the key set and the per-key data with what the list holds now.
        /// </summary>
        public void Refresh()
        {
            // Get Sorts
            bool lockTaken = false;
            try
            {
                Monitor.Enter(rwLock, ref lockTaken);
                GetCache();
            }
            finally
            {
                if (lockTaken) Monitor.Exit(rwLock);
            }
        }
        /// <summary>
        /// Blanks the Node value of the first matching record instead of deleting it, removes any
        /// further matches, then reloads the cache; neither mode 4 nor read-only stops it.
        /// </summary>
        public void ClearAll()
        {
            // clear sort list

            SPSecurity.CodeToRunElevated FctClear = null;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(rwLock, ref lockTaken);
                if (FctClear == null)
                {
                    FctClear = new SPSecurity.CodeToRunElevated(() =>
                    {
                        using (SPSite site = new SPSite(thisSiteGuid))
                        {
                            using (SPWeb webElevated = site.OpenWeb(site.RootWeb.ID))
                            {
                                SPList oList = EnsureSortList(webElevated);
                                SPQuery oQuery = new SPQuery();
                                oQuery.Query = @"<Where><Eq><FieldRef Name='WebPart'/><Value Type='Text'>" + SecurityElement.Escape(WebPartContext) + @"</Value></Eq></Where>";
                                // A handler without a user (the settings page, the deleted web part) clears every user's items
                                SPListItemCollection listItems = String.IsNullOrEmpty(UserContext) ? oList.GetItems(oQuery) : GetQueryCollection(webElevated);
                                webElevated.AllowUnsafeUpdates = true;
                                if (listItems.Count > 0)
                                {
                                    SPListItem targetItem = listItems[0];
                                    targetItem["Node"] = "";
                                    // SystemUpdate saves without changing the record's modified
                                    // time or editor.
                                    targetItem.SystemUpdate();

                                    // delete duplicates
                                    while (listItems.Count > 1)
                                    {
                                        // Always removes the second entry, so the loop stops only
                                        // once the collection holds one item, leaving the blanked
                                        // record as the survivor.
                                        listItems[1].Delete();
                                    }
                                }
                                webElevated.AllowUnsafeUpdates = false;
                            }
                        }
                    });
                }
                SPSecurity.RunWithElevatedPrivileges(FctClear);
                GetCache();
            }
            finally
            {
                if (lockTaken) Monitor.Exit(rwLock);
            }
        }
        /// <summary>
        /// Clears both caches and refills them from every matching record; every caller other than
        /// the constructor already holds rwLock. With duplicate records, keys are merged, and for a
        /// repeated key the later record's data wins.
        /// </summary>
        private void GetCache()
        {
            SortCache.Clear();
            sortdata.Clear();

            SPSecurity.RunWithElevatedPrivileges(
            delegate ()
            {
                using (SPSite site = new SPSite(thisSiteGuid))
                {
                    using (SPWeb webElevated = site.OpenWeb(site.RootWeb.ID))
                    {
                        GetQueryCollectionToHashSet(webElevated, SortCache);
                    }
                }
            });
        }
        /// <summary>
        /// Mode 4 or read-only makes the call a no-op, leaving both the list and the cache
        /// untouched.
        /// </summary>
        public void AddToSortList(String Node, String data)
        {
            if (StateSave == 4 || StateReadonly)
            {
                // WebPart Save Nodes NONE
                // WebPart Readonly === true
                return;
            }
            AddRemove(Node, data);
        }
        /// <summary>
        /// Node may hold several keys separated by semicolons, and each one gets the same data. For
        /// example, Node "a;b" with data "x/y" stores a[x/y] and b[x/y] alongside the keys already
        /// saved.
        /// </summary>
        private void AddRemove(String Node, String data)
        {
            // elevate privileges to execute update

            HashSet<string> newItems = new HashSet<string>(Node.Split(new char[] { ';' }));
            // Allows up to 10 attempts, 100 ms apart. Only a failed SystemUpdate on an existing
            // record causes a retry, and the tenth failure reloads the cache and rethrows.
            int loopCount = 0;
            Boolean success = false;

            SPSecurity.CodeToRunElevated FctAddRemove = null;

            while (!success && loopCount < 10)
            {
                loopCount = loopCount + 1;
                // sleep for a bit and try again!
                if (loopCount > 1) Thread.Sleep(100);

                bool lockTaken = false;
                try
                {
                    // The lock is taken per attempt, so other callers can proceed during the sleep
                    // between attempts.
                    Monitor.Enter(rwLock, ref lockTaken);
                    if (FctAddRemove == null)
                    {
                        // Built once and reused across attempts. The lambda captures loopCount and
                        // success, so it sees the current attempt number, and setting success ends
                        // the loop.
                        FctAddRemove = new SPSecurity.CodeToRunElevated(() =>
                        {
                            using (SPSite site = new SPSite(thisSiteGuid))
                            {
                                using (SPWeb webElevated = site.OpenWeb(site.RootWeb.ID))
                                {
                                    // execute add/update query
                                    SPListItemCollection listItems = GetQueryCollection(webElevated);
                                    if (listItems.Count > 0)
                                    {
                                        webElevated.AllowUnsafeUpdates = true;

                                        // updates sort
                                        SPListItem item = listItems[0];

                                        // Rereads the list first, so keys saved by others since
                                        // the last read are merged in rather than overwritten.
                                        GetCache();
                                        SortCache.UnionWith(newItems);
                                        foreach (string newNode in newItems) SetData(newNode, data);
                                        string UpdatedNewItems = GetHashSetToString();
                                        item["Node"] = UpdatedNewItems;
                                        try
                                        {
                                            item.SystemUpdate();
                                            // let read loop know you are done
                                            success = true;
                                            // delete duplicates
                                            while (listItems.Count > 1)
                                            {
                                                // Duplicates are removed only after the update of
                                                // the first record succeeds.
                                                listItems[1].Delete();
                                            }
                                        }
                                        catch { if (loopCount == 10) { GetCache(); throw; } }
                                        webElevated.AllowUnsafeUpdates = false;
                                    }
                                    else
                                    {
                                        // With no matching record yet, the merged keys are written
                                        // to a new record that carries this handler's two filter
                                        // values.
                                        GetCache();
                                        SortCache.UnionWith(newItems);
                                        foreach (string newNode in newItems) SetData(newNode, data);
                                        SPList oList = EnsureSortList(webElevated);

                                        webElevated.AllowUnsafeUpdates = true;

                                        // adds new item
                                        SPListItem newItem = oList.Items.Add();
                                        newItem["WebPart"] = WebPartContext;
                                        newItem["User"] = UserContext;
                                        newItem["Node"] = GetHashSetToString();
                                        // An exception from Update here is not caught, so it
                                        // leaves AddRemove at once without a retry.
                                        newItem.Update();

                                        // let read loop know you are done
                                        success = true;

                                        webElevated.AllowUnsafeUpdates = false;
                                    }
                                }
                            }
                        });
                    }
                    SPSecurity.RunWithElevatedPrivileges(FctAddRemove);
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(rwLock);
                }
            }
        }
        /// <summary>
        /// Looks up the data stored for key and puts its slash-separated parts at the front of the
        /// caller's list. For example, data "x/y" turns a list [z] into [x, y, z]; an unknown key
        /// or empty data leaves the list unchanged.
        /// </summary>
        public void GetSortList(String key, List<String> list)
        {
            string Clicked;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(rwLock, ref lockTaken);
                Clicked = GetData(key);
                if (!String.IsNullOrEmpty(Clicked)) list.InsertRange(0, Clicked.Split(new char[] { '/' }));
            }
            finally
            {
                if (lockTaken) Monitor.Exit(rwLock);
            }
        }
        /// <summary>
        /// Returns an empty string for a missing key, which GetHashSetToString then writes as empty
        /// brackets.
        /// </summary>
        private String GetData(String key)
        {
            if (sortdata.ContainsKey(key))
            {
                return sortdata[key];
            }
            return "";
        }
        /// <summary>
        /// Adds or overwrites, so the last value written for a key wins.
        /// </summary>
        private void SetData(String key, String data)
        {
            if (sortdata.ContainsKey(key))
            {
                sortdata[key] = data;
            }
            else
            {
                sortdata.Add(key, data);
            }
        }
        /// <summary>
        /// Serializes every cached key as key[data], joined by semicolons in the set's enumeration
        /// order. For keys a and b with data "x/y" and nothing, the result is a[x/y];b[], and an
        /// empty set gives an empty string.
        /// </summary>
        private String GetHashSetToString()
        {
            String retVal = "";
            String clicked = "";
            foreach (String KeyData in SortCache)
            {
                clicked = "[" + GetData(KeyData) + "]";
                if (String.IsNullOrEmpty(retVal))
                {
                    retVal = KeyData + clicked;
                }
                else
                {
                    retVal = retVal + ";" + KeyData + clicked;
                }
            }
            return retVal;
        }
        /// <summary>
        /// Parses each record's Node text into keys and data: the key is the text before the first
        /// '[' and the data lies between that and the first ']'. For example, "a[x/y];b[]" adds a
        /// with x/y and b with an empty string. Records with an empty Node add nothing.
        /// </summary>
        private void GetQueryCollectionToHashSet(SPWeb ElevatedWeb, HashSet<string> hashset)
        {
            SPListItemCollection listItems = GetQueryCollection(ElevatedWeb);
            if (listItems.Count > 0)
            {
                foreach (SPListItem item in listItems)
                {
                    // load items into in memory sort
                    if (!String.IsNullOrEmpty((String)item["Node"]))
                    {
                        String[] items = ((String)item["Node"]).Split(new char[] { ';' });
                        String sRetVal = "";
                        int startbracket = 0;
                        int endbracket = 0;
                        foreach (String TreeData in items)
                        {
                            startbracket = TreeData.IndexOf(@"[");
                            endbracket = TreeData.IndexOf(@"]");
                            sRetVal = TreeData.Substring(0, startbracket);
                            hashset.Add(sRetVal);
                            SetData(sRetVal, TreeData.Substring(startbracket + 1, endbracket - startbracket - 1));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Matches records on both WebPart and User, and both values are XML-escaped before they go
        /// into the CAML text.
        /// </summary>
        private SPListItemCollection GetQueryCollection(SPWeb ElevatedWeb)
        {
            // get query items collection
            SPList oList = EnsureSortList(ElevatedWeb);
            SPQuery oQuery = new SPQuery();
            oQuery.Query = @"<Where><And><Eq><FieldRef Name='WebPart'/><Value Type='Text'>" + SecurityElement.Escape(WebPartContext) + @"</Value></Eq><Eq><FieldRef Name='User'/><Value Type='Text'>" + SecurityElement.Escape(UserContext) + @"</Value></Eq></And></Where>";
            // get query collection items
            return oList.GetItems(oQuery);
        }
        /// <summary>
        /// Looking up a missing list by title throws ArgumentException, and that exception is what
        /// sends control to the creation branch.
        /// </summary>
        private SPList EnsureSortList(SPWeb ElevatedWeb)
        {
            // Ensure the sort list exists and returns it for convenience
            try
            {
                SPList oList = ElevatedWeb.Lists[SortListName];
                if (checkAddEventReceiver)
                {
                    // Cleared before the checks run, so even if they throw, this instance does not
                    // repeat them.
                    this.checkAddEventReceiver = false;
                    string className = "dalroTo.SortItemEventReceiver";

                    bool receiverExists = false;
                    foreach (SPEventReceiverDefinition e in oList.EventReceivers)
                    {
                        if (e.Class == className)
                        {
                            receiverExists = true;
                            break;
                        }
                    }

                    if (!receiverExists)
                    {
                        ElevatedWeb.AllowUnsafeUpdates = true;
                        SPEventReceiverDefinition event_definition = oList.EventReceivers.Add();
                        event_definition.Class = className;
                        event_definition.Assembly = this.GetType().Assembly.FullName;
                        // The receiver is registered for ItemUpdated only, with its class name and
                        // this assembly's full name so SharePoint can load it.
                        event_definition.SequenceNumber = 15001;
                        event_definition.Type = SPEventReceiverType.ItemUpdated;
                        event_definition.Update();
                        ElevatedWeb.AllowUnsafeUpdates = false;
                    }

                    SPField nodeField = oList.Fields["Node"];

                    // Upgrades a list created with a single-line Node column to multi-line text;
                    // the index is turned off and saved before the type changes.
                    if (nodeField.Type == SPFieldType.Text)
                    {
                        ElevatedWeb.AllowUnsafeUpdates = true;
                        nodeField.Indexed = false;
                        nodeField.Update();
                        nodeField.Type = SPFieldType.Note;
                        nodeField.Update();
                        ElevatedWeb.AllowUnsafeUpdates = false;
                    }
                }
                return oList;
            }
            catch (ArgumentException)
            {
                // instantiate list
                ElevatedWeb.AllowUnsafeUpdates = true;
                // A newly created list returns without the receiver and field checks.
                // checkAddEventReceiver stays true, so the next lookup of the existing list
                // performs them.
                Guid listID = ElevatedWeb.Lists.Add(SortListName, "", SPListTemplateType.GenericList);
                SPList oList = ElevatedWeb.Lists[listID];
                // Hidden from the site's user interface, and all three columns are required.
                oList.Hidden = true;
                oList.Fields.Add("WebPart", SPFieldType.Text, true);
                oList.Fields.Add("User", SPFieldType.Text, true);
                oList.Fields.Add("Node", SPFieldType.Note, true);
                oList.Update();

                SPView oView = oList.DefaultView;
                SPViewFieldCollection oViewFields = oView.ViewFields;
                oViewFields.Add("WebPart");
                oViewFields.Add("User");
                oViewFields.Add("Node");
                oView.Update();

                // WebPart and User are indexed because every query filters on them.
                SPField oField = oList.Fields["WebPart"];
                oField.Indexed = true;
                oField.Update();
                oField = oList.Fields["User"];
                oField.Indexed = true;
                oField.Update();
                ElevatedWeb.AllowUnsafeUpdates = false;
                return oList;
            }
        }
    }
}
