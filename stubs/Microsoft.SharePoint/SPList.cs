// Stand-in for SharePoint's lists, fields, views, folders, files and items (Microsoft.SharePoint).
// Lists come from the farm file or are created at run time (Lists.Add); their items, folders and
// files are kept in memory. Item changes fire the list's registered event receivers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public enum SPListTemplateType { GenericList = 100, DocumentLibrary = 101 }

    public enum SPFieldType { Text = 2, Note = 3 }

    public enum SPFileSystemObjectType { File = 0, Folder = 1 }

    public class SPListCollection : IEnumerable
    {
        readonly SPWeb web;
        readonly List<SPList> lists = new List<SPList>();

        internal SPListCollection(SPWeb web) { this.web = web; }
        internal void Add(SPList list) { lists.Add(list); }

        public SPList this[string title]
        {
            get { return lists.FirstOrDefault(l => l.Title == title) ?? throw new ArgumentException("No list " + title); }
        }

        public SPList this[Guid id]
        {
            get { return lists.FirstOrDefault(l => l.ID == id) ?? throw new ArgumentException("No list " + id); }
        }

        public Guid Add(string title, string description, SPListTemplateType template)
        {
            // The description argument is ignored in this stub and the list keeps none; SharePoint
            // stores it as the list's description.
            SPList list = new SPList(web, new XElement("List", new XAttribute("Id", Guid.NewGuid()), new XAttribute("Title", title),
                new XAttribute("Url", "Lists/" + title), new XAttribute("Template", template)));
            lists.Add(list);
            return list.ID;
        }

        public IEnumerator GetEnumerator() { return lists.ToList().GetEnumerator(); }
    }

    public class SPList
    {
        internal readonly List<SPListItem> items = new List<SPListItem>();
        int nextId = 1;

        internal SPList(SPWeb web, XElement e)
        {
            ParentWeb = web;
            Title = (string)e.Attribute("Title");
            ID = StableId.Of(e, web.ID + "/" + Title);
            Hidden = (bool?)e.Attribute("Hidden") ?? false;
            BaseTemplate = (SPListTemplateType)Enum.Parse(typeof(SPListTemplateType), (string)e.Attribute("Template") ?? "GenericList");
            string url = (string)e.Attribute("Url") ?? ("Lists/" + Title);
            RootFolder = new SPFolder(this, null, web.ServerRelativeUrl.TrimEnd('/') + "/" + url) { Name = url.Substring(url.LastIndexOf('/') + 1), UniqueId = StableId.Of(ID + "/root") };
            Fields = new SPFieldCollection();
            Fields.Add("Title", SPFieldType.Text, false);
            EventReceivers = new SPEventReceiverDefinitionCollection(this);
            DefaultView = new SPView();
            RootFolder.Load(e);
        }

        public Guid ID { get; private set; }
        public string Title { get; set; }
        public bool Hidden { get; set; }
        public SPListTemplateType BaseTemplate { get; private set; }
        public SPWeb ParentWeb { get; private set; }
        public SPFolder RootFolder { get; private set; }
        public SPFieldCollection Fields { get; private set; }
        public SPListItemCollection Items { get { return new SPListItemCollection(this, () => items.ToList()); } }
        public SPEventReceiverDefinitionCollection EventReceivers { get; private set; }
        public SPView DefaultView { get; private set; }

        public string ImageUrl
        {
            get { return BaseTemplate == SPListTemplateType.DocumentLibrary ? "/_layouts/15/images/itdl.png" : "/_layouts/15/images/itgen.png"; }
        }

        public SPListItemCollection GetItems(SPQuery query)
        {
            return new SPListItemCollection(this, () => items.Where(i => query.Matches(i)).ToList());
        }

        /// <summary>
        /// Does nothing in this stub, where changes to Title or Hidden take effect at once;
        /// SharePoint saves list property changes only on Update.
        /// </summary>
        public void Update() { }

        internal SPListItem NewItem(SPFolder folder)
        {
            return new SPListItem(this, folder);
        }

        // Changing items needs the right to edit them, unless the code runs elevated
        static void CheckEdit()
        {
            if ((SPUserRights.Current & SPBasePermissions.EditListItems) == 0) throw new UnauthorizedAccessException("Access denied");
        }

        internal void Store(SPListItem item)
        {
            CheckEdit();
            Save(item);
        }

        internal void Save(SPListItem item)
        {
            bool added = item.ID == 0;
            if (added)
            {
                item.ID = nextId++;
                items.Add(item);
            }
            EventReceivers.Fire(added ? SPEventReceiverType.ItemAdded : SPEventReceiverType.ItemUpdated, item);
        }

        /// <summary>
        /// Removing an item fires no event receivers in this stub, unlike SharePoint, which raises
        /// ItemDeleting and ItemDeleted.
        /// </summary>
        internal void Remove(SPListItem item)
        {
            CheckEdit();
            items.RemoveAll(i => i.ID == item.ID);
        }
    }

    public class SPField
    {
        public string Title { get; internal set; }
        public SPFieldType Type { get; set; }
        public bool Indexed { get; set; }
        /// <summary>
        /// Does nothing in this stub, where a change to Type or Indexed shows at once; SharePoint
        /// saves field changes only on Update.
        /// </summary>
        public void Update() { }
    }

    public class SPFieldCollection : IEnumerable
    {
        readonly List<SPField> fields = new List<SPField>();

        public string Add(string name, SPFieldType type, bool required)
        {
            // The required argument is ignored, so no field here is required; SharePoint sets the
            // new field's Required from it.
            fields.Add(new SPField { Title = name, Type = type });
            return name;
        }

        public SPField this[string name]
        {
            get { return fields.FirstOrDefault(f => f.Title == name) ?? throw new ArgumentException("No field " + name); }
        }

        public IEnumerator GetEnumerator() { return fields.GetEnumerator(); }
    }

    public class SPView
    {
        public SPViewFieldCollection ViewFields { get; } = new SPViewFieldCollection();
        /// <summary>
        /// Does nothing in this stub; SharePoint saves added view fields only when the view's
        /// Update runs.
        /// </summary>
        public void Update() { }
    }

    public class SPViewFieldCollection
    {
        readonly List<string> names = new List<string>();
        public void Add(string name) { names.Add(name); }
    }

    public class SPListItem
    {
        readonly Dictionary<string, object> values;
        SPListItemCollection owner;

        internal SPListItem(SPList list, SPFolder folder) : this(list, folder, new Dictionary<string, object>())
        {
            UniqueId = Guid.NewGuid();
        }

        SPListItem(SPList list, SPFolder folder, Dictionary<string, object> values)
        {
            ParentList = list;
            ParentFolder = folder;
            this.values = values;
        }

        // The stored item as one collection holds it: an object of its own over the stored values
        internal SPListItem HeldBy(SPListItemCollection collection)
        {
            return new SPListItem(ParentList, ParentFolder, values) { ID = ID, UniqueId = UniqueId, FileSystemObjectType = FileSystemObjectType, owner = collection };
        }

        public int ID { get; internal set; }
        public Guid UniqueId { get; internal set; }
        internal SPList ParentList { get; private set; }
        internal SPFolder ParentFolder { get; private set; }
        public SPFileSystemObjectType FileSystemObjectType { get; internal set; }

        public string Title { get { return this["Title"] as string; } }

        public object this[string field]
        {
            get { object v; return values.TryGetValue(field, out v) ? v : null; }
            set { values[field] = value; }
        }

        public void Update() { ParentList.Store(this); }
        /// <summary>
        /// Runs the same edit check and ItemUpdated receivers as Update in this stub. SharePoint's
        /// SystemUpdate leaves the Modified and Editor fields and the version unchanged, which is
        /// how it differs from Update there.
        /// </summary>
        public void SystemUpdate() { ParentList.Store(this); }

        public void Delete()
        {
            ParentList.Remove(this);
            if (owner != null) owner.Forget(this);
        }
    }

    public class SPListItemCollection : IEnumerable
    {
        readonly SPList list;
        readonly Func<List<SPListItem>> select;
        List<SPListItem> items;

        internal SPListItemCollection(SPList list, Func<List<SPListItem>> select)
        {
            this.list = list;
            this.select = select;
        }

        List<SPListItem> Current
        {
            get
            {
                if (items == null) items = select().Select(i => i.HeldBy(this)).ToList();
                return items;
            }
        }

        internal void Forget(SPListItem item) { Current.Remove(item); }

        public int Count { get { return Current.Count; } }
        public SPListItem this[int index] { get { return Current[index]; } }

        // A new item in the list's root folder; it is stored by its Update
        public SPListItem Add() { return list.NewItem(list.RootFolder); }

        public IEnumerator GetEnumerator() { return Current.ToList().GetEnumerator(); }
    }

    // A CAML query: <Where> with <Eq> on text fields, combined by <And>; Folder limits it to one folder
    public class SPQuery
    {
        public string Query { get; set; }
        public SPFolder Folder { get; set; }

        internal bool Matches(SPListItem item)
        {
            if (Folder != null && item.ParentFolder != Folder) return false;
            if (String.IsNullOrEmpty(Query)) return true;
            XElement where = XElement.Parse(Query);
            return where.Elements().All(c => Matches(c, item));
        }

        static bool Matches(XElement condition, SPListItem item)
        {
            switch (condition.Name.LocalName)
            {
                case "And": return condition.Elements().All(c => Matches(c, item));
                case "Eq":
                    string field = (string)condition.Element("FieldRef").Attribute("Name");
                    return Convert.ToString(item[field]) == condition.Element("Value").Value;
                // Only And and Eq are understood in this stub, and any other CAML element, such as
                // Or or Neq, throws; SharePoint supports those.
                default: throw new NotSupportedException("CAML " + condition.Name.LocalName);
            }
        }
    }

    public class SPFolder
    {
        readonly SPList list;
        internal readonly SPFolderCollection subFolders = new SPFolderCollection();
        internal readonly SPFileCollection files = new SPFileCollection();

        internal SPFolder(SPList list, SPFolder parent, string serverRelativeUrl)
        {
            this.list = list;
            ParentFolder = parent;
            ServerRelativeUrl = serverRelativeUrl;
        }

        // Folders, files and items of the farm file below this folder
        internal void Load(XElement e)
        {
            foreach (XElement c in e.Elements())
            {
                string name = (string)c.Attribute("Name") ?? (string)c.Attribute("Title");
                string path = ServerRelativeUrl + "/" + name;
                SPListItem item = list.NewItem(this);
                item.UniqueId = StableId.Of(c, path);
                item["Title"] = name;
                switch (c.Name.LocalName)
                {
                    case "Folder":
                        SPFolder folder = new SPFolder(list, this, path) { Name = name, UniqueId = item.UniqueId, Item = item };
                        item.FileSystemObjectType = SPFileSystemObjectType.Folder;
                        subFolders.Add(folder);
                        list.Save(item);
                        folder.Load(c);
                        break;
                    case "File":
                        files.Add(new SPFile { Name = name, ServerRelativeUrl = path, UniqueId = item.UniqueId });
                        list.Save(item);
                        break;
                    case "Item":
                        list.Save(item);
                        break;
                }
            }
        }

        internal IEnumerable<SPFolder> SelfAndBelow()
        {
            yield return this;
            foreach (SPFolder f in subFolders)
                foreach (SPFolder g in f.SelfAndBelow()) yield return g;
        }

        public Guid UniqueId { get; internal set; }
        public string Name { get; internal set; }
        public string ServerRelativeUrl { get; private set; }
        public string Url { get { return ServerRelativeUrl.Substring(list.ParentWeb.ServerRelativeUrl.TrimEnd('/').Length + 1); } }
        public SPFolder ParentFolder { get; private set; }
        public SPFolderCollection SubFolders { get { return subFolders; } }
        public SPFileCollection Files { get { return files; } }
        public SPListItem Item { get; internal set; }
        public bool Exists { get { return list != null; } }
        public Guid ParentListId { get { return list.ID; } }

        public Guid ContainingDocumentLibrary
        {
            get { return list.BaseTemplate == SPListTemplateType.DocumentLibrary ? list.ID : Guid.Empty; }
        }

        public int ItemCount { get { return list.items.Count(i => i.ParentFolder == this); } }
    }

    public class SPFolderCollection : IEnumerable
    {
        readonly List<SPFolder> folders = new List<SPFolder>();
        internal void Add(SPFolder f) { folders.Add(f); }
        public IEnumerator GetEnumerator() { return folders.GetEnumerator(); }
    }

    public class SPFile
    {
        public string Name { get; internal set; }
        public string ServerRelativeUrl { get; internal set; }
        public Guid UniqueId { get; internal set; }
    }

    public class SPFileCollection : IEnumerable
    {
        readonly List<SPFile> files = new List<SPFile>();
        internal void Add(SPFile f) { files.Add(f); }
        public IEnumerator GetEnumerator() { return files.GetEnumerator(); }
    }
}
