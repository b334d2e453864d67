// Stand-in for SharePoint's permissions, elevation and item event receivers (Microsoft.SharePoint).
// The current user is the request's (HttpContext.Current.User); the farm file gives each user
// the rights it has (<User Login="..." Rights="Open, ViewListItems"/>). Elevated code has all rights.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    [Flags]
    public enum SPBasePermissions : ulong
    {
        ViewListItems = 0x1,
        EditListItems = 0x4,
        Open = 0x10000,
        ManagePermissions = 0x2000000,
        ManageWeb = 0x40000000,
        FullMask = 0x7FFFFFFFFFFFFFFF
    }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        [ThreadStatic] static int elevation;
        [ThreadStatic] static List<Action> afterEvents;

        internal static bool Elevated { get { return elevation > 0; } }

        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            elevation++;
            try { secureCode(); }
            finally
            {
                elevation--;
                List<Action> due = afterEvents;
                if (elevation == 0 && due != null)
                {
                    // Queued events fire here even when the elevated code threw, since this runs
                    // in finally, and an exception from one of them stops the rest; the list is
                    // detached first, so a later block starts with none.
                    afterEvents = null;
                    due.ForEach(fire => fire());
                }
            }
        }

        // SharePoint runs after-events (ItemAdded, ItemUpdated) asynchronously, after the change: here changes
        // made in elevated code fire them when the outermost elevated block has ended
        internal static void After(Action fire)
        {
            if (!Elevated) fire();
            else (afterEvents ?? (afterEvents = new List<Action>())).Add(fire);
        }
    }

    internal static class SPUserRights
    {
        public static string CurrentLogin
        {
            get
            {
                HttpContext context = HttpContext.Current;
                return context == null || context.User == null ? "" : context.User.Identity.Name;
            }
        }

        public static SPBasePermissions Current
        {
            // Inside any elevated block on this thread every check answers FullMask, whatever
            // object is checked; SharePoint instead runs the block as the system account, whose
            // rights reach only objects opened inside it.
            get { return SPSecurity.Elevated ? SPBasePermissions.FullMask : Of(CurrentLogin); }
        }

        // The rights of a user, whoever runs the code
        public static SPBasePermissions Of(string login)
        {
            SPFarm farm = SPFarm.Local;
            return farm != null && farm.Users.ContainsKey(login) ? farm.Users[login].Rights : 0;
        }
    }

    public class SPUser
    {
        public string LoginName { get; internal set; }
    }

    public enum SPEventReceiverType { ItemAdded = 10001, ItemUpdated = 10002 }

    public class SPEventReceiverDefinition
    {
        readonly SPEventReceiverDefinitionCollection owner;
        internal SPEventReceiverDefinition(SPEventReceiverDefinitionCollection owner) { this.owner = owner; }

        public string Class { get; set; }
        public string Assembly { get; set; }
        public int SequenceNumber { get; set; }
        public SPEventReceiverType Type { get; set; }

        public void Update() { owner.Register(this); }
    }

    public class SPEventReceiverDefinitionCollection : IEnumerable
    {
        readonly SPList list;
        readonly List<SPEventReceiverDefinition> receivers = new List<SPEventReceiverDefinition>();

        internal SPEventReceiverDefinitionCollection(SPList list) { this.list = list; }

        public SPEventReceiverDefinition Add() { return new SPEventReceiverDefinition(this); }

        internal void Register(SPEventReceiverDefinition d)
        {
            if (!receivers.Contains(d)) receivers.Add(d);
        }

        // Runs the receivers registered for the event, in their sequence
        internal void Fire(SPEventReceiverType type, SPListItem item)
        {
            foreach (SPEventReceiverDefinition d in receivers.Where(r => r.Type == type).OrderBy(r => r.SequenceNumber).ToList())
            {
                Type t = System.Reflection.Assembly.Load(d.Assembly).GetType(d.Class, true);
                SPItemEventReceiver receiver = (SPItemEventReceiver)Activator.CreateInstance(t, true);
                SPItemEventProperties properties = new SPItemEventProperties { ListItem = item, SiteId = list.ParentWeb.Site.ID };
                SPSecurity.After(() => t.GetMethod(type.ToString()).Invoke(receiver, new object[] { properties }));
            }
        }

        public IEnumerator GetEnumerator() { return receivers.GetEnumerator(); }
    }

    public class SPItemEventProperties
    {
        public SPListItem ListItem { get; internal set; }
        public Guid SiteId { get; internal set; }
    }

    public class SPItemEventReceiver
    {
        public virtual void ItemAdded(SPItemEventProperties properties) { }
        public virtual void ItemUpdated(SPItemEventProperties properties) { }
    }
}
