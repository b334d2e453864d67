using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading;

namespace dalroTo
{
	/// <summary>
	/// Keeps a set of node strings for one web part and user context. It is stored in a hidden list
	/// as a single item whose Node field holds the nodes joined by ';'.
	/// </summary>
	class MRUHandler
	{
		private const string MRUListName = "dalroTo_MRU";
		private Guid thisSiteGuid;

		string _WebPart;
		string _User;
		int StateSave;
		bool StateReadonly;

		string WebPartContext;
		string UserContext;

		HashSet<string> MRUCache = new HashSet<string>();
		object rwLock = new object();

		// The EventReceiver and the Node field of the list are checked only once per handler
		bool checkAddEventReceiver = true;

		/// <summary>
		/// SiteID, or the global MRU site ID, must be a GUID string. The context mapping matches
		/// the filter key: SSave 1 means all users, 2 all web parts, 3 both, and 4 "NONE".
		/// </summary>
		public MRUHandler(string SiteID, string WebPart, string User, int SSave, bool Sreadonly)
		{
			string s_SiteID = SiteID;
			if (!string.IsNullOrEmpty(Static.GlobalMRUSiteID))
			{
				s_SiteID = Static.GlobalMRUSiteID;
			}
			thisSiteGuid = new Guid(s_SiteID);

			this._WebPart = WebPart;
			this._User = User;
			this.StateSave = SSave;
			this.StateReadonly = Sreadonly;

			this.WebPartContext = _WebPart;
			if (this.StateSave == 2 || this.StateSave == 3)
			{
				this.WebPartContext = "AllWebParts";
			}
			if (this.StateSave == 4)
			{
				this.WebPartContext = "NONE";
			}

			this.UserContext = _User;
			if (this.StateSave == 1 || this.StateSave == 3)
			{
				this.UserContext = "AllUsers";
			}

			if (this.StateSave == 4)
			{
				this.UserContext = "NONE";
			}
			// The constructor already reads the list, creating it if needed.
			GetCache();
		}

		/// <summary>
		/// The lock keeps readers from seeing the cache between GetCache clearing it and refilling
		/// it.
		/// </summary>
		public bool IsNodeInMRUList(string Node)
		{
			bool Rc;
			lock (rwLock)
			{
				Rc = MRUCache.Contains(Node);
			}
			return Rc;
		}

		public void Refresh()
		{
			lock (rwLock)
			{
				GetCache();
			}
		}

		/// <summary>
		/// Clears the stored items whatever StateSave or StateReadonly say, then reloads the cache.
		/// </summary>
		public void ClearAll()
		{
			SPSecurity.CodeToRunElevated FctClear = new SPSecurity.CodeToRunElevated(ClearMRUItems);
			lock (rwLock)
			{
				SPSecurity.RunWithElevatedPrivileges(FctClear);
				GetCache();
			}
		}

		/// <summary>
		/// Takes no lock itself; callers hold rwLock, except the constructor. The cache is cleared
		/// first, so a failed read leaves it empty.
		/// </summary>
		private void GetCache()
		{
			MRUCache.Clear();
			SPSecurity.RunWithElevatedPrivileges(delegate ()
			{
				using (SPSite ElevatedSite = new SPSite(thisSiteGuid))
				using (SPWeb ElevatedWeb = ElevatedSite.OpenWeb(ElevatedSite.RootWeb.ID))
				{
					// Get the Cache from MRUListe and load it to HashSet MRUCache
					GetQueryCollectionToHashSet(ElevatedWeb, MRUCache);
				}
			});
		}

		public void RemoveFromMRUList(string Node)
		{
			// With SSave 4 or readonly, nothing is ever stored.
			if (this.StateSave == 4 || this.StateReadonly)
			{
				return;
			}
			AddRemove(Node, true);
		}

		public void AddToMRUList(string Node)
		{
			if (this.StateSave == 4 || this.StateReadonly)
			{
				return;
			}
			AddRemove(Node, false);
		}

		/// <summary>
		/// Node may carry several nodes separated by ';'. There are up to 10 attempts, 50 ms apart,
		/// stopping at the first success.
		/// </summary>
		private void AddRemove(string Node, bool remove)
		{
			int i = 0;
			bool success = false;
			HashSet<string> newItems;
			// Make Items to a HashSet of this items
			newItems = new HashSet<string>(Node.Split(';'));
			for (i = 0; i < 10; i++)
			{
				// Wait before every retry
				if (i > 0)
					Thread.Sleep(50);
				// This is a ResourceLock because SPSecurity.RunWithElevatedPrivileges is not thread-safe
				lock (rwLock)
				{
					SPSecurity.CodeToRunElevated FctAddRemove = delegate ()
					{
						using (SPSite ElevatedSite = new SPSite(thisSiteGuid))
						using (SPWeb ElevatedWeb = ElevatedSite.OpenWeb(ElevatedSite.RootWeb.ID))
						{
							// Get the original items from MRUListe
							SPListItemCollection itemColl = GetQueryCollection(ElevatedWeb);
							// The cache is reloaded inside the lock, so the change is applied to
							// the stored state rather than to a stale copy.
							if (itemColl.Count > 0)
							{
								// Allow Web change
								ElevatedWeb.AllowUnsafeUpdates = true;
								// we use the first item - there is no way to identify the real one - so we take the first
								SPListItem firstItem = itemColl[0];

								// Refresh the Cache
								GetCache();
								if (remove)
								{
									// Subtract new items from Cache
									MRUCache.ExceptWith(newItems);
								}
								else
								{
									// Add new items to Cache
									MRUCache.UnionWith(newItems);
								}
								// Convert the Cache (HasSet) to a string
								string CacheString = GetHashSetToString(MRUCache);
								// Store the Cache string 
								firstItem["Node"] = CacheString;
								try
								{
									// Store the data 
									firstItem.SystemUpdate();
									success = true;
									// If success then delete all other items in Collection
									// this is the case when old parallel threads had put more items to the list - they will be cleaned up
									while (itemColl.Count > 1)
									{
										// Index 1 is deleted repeatedly, so the loop ends only as
										// the collection shrinks with each delete.
										itemColl[1].Delete();
									}
								}
								catch
								{
									// Multithread conflict -> try again
								}
								// Deny Web change
								ElevatedWeb.AllowUnsafeUpdates = false;
							}
							else
							{
								// No item exists yet for this context
								// Refresh the Cache
								GetCache();
								if (remove)
								{
									// Subtract new items from Cache
									MRUCache.ExceptWith(newItems);
								}
								else
								{
									// Add new items to Cache
									MRUCache.UnionWith(newItems);
								}
								SPList mRUList = EnsureMRUList(ElevatedWeb);
								// Allow Web change
								ElevatedWeb.AllowUnsafeUpdates = true;
								// WebPart and User are written so that GetQueryCollection finds
								// this item next time.
								SPListItem newItem = mRUList.Items.Add();
								newItem["WebPart"] = WebPartContext;
								newItem["User"] = UserContext;
								// Convert the Cache (HasSet) to a string
								newItem["Node"] = GetHashSetToString(MRUCache);
								// Unlike the update branch, a failure here is not caught and ends
								// AddRemove with the exception.
								newItem.Update();
								success = true;
								// Deny Web change
								ElevatedWeb.AllowUnsafeUpdates = false;
							}
						}
					};
					// Execute in elevated context
					SPSecurity.RunWithElevatedPrivileges(FctAddRemove);
				}
				if (success)
				{
					break;
				}
			}
		}

		/// <summary>
		/// {"a","b"} gives "a;b", and an empty set gives "". An empty first element is dropped, so
		/// {"","a"} gives "a".
		/// </summary>
		private string GetHashSetToString(HashSet<string> hashset)
		{
			string rc = "";
			foreach (string item in hashset)
			{
				if (string.IsNullOrEmpty(rc))
				{
					rc = item;
				}
				else
				{
					rc = rc + ";" + item;
				}
			}
			return rc;
		}

		private void GetQueryCollectionToHashSet(SPWeb ElevatedWeb, HashSet<string> hashset)
		{
			SPListItemCollection itemColl = GetQueryCollection(ElevatedWeb);
			foreach (SPListItem item in itemColl)
			{
				// Every item of the context is merged into one set, and duplicates collapse.
				// "a;;b" also adds an empty entry.
				if (!string.IsNullOrEmpty((string)item["Node"]))
				{
					foreach (string subitem in ((string)item["Node"]).Split(';'))
					{
						hashset.Add(subitem);
					}
				}
			}
		}

		private SPListItemCollection GetQueryCollection(SPWeb ElevatedWeb)
		{
			// Get the list items of this WebPart and User context
			SPList mRUList = EnsureMRUList(ElevatedWeb);
			SPQuery query = new SPQuery();
			// Values are escaped so that names containing '<' or '&' cannot break the CAML.
			query.Query = "<Where><And><Eq><FieldRef Name='WebPart'/><Value Type='Text'>" + SecurityElement.Escape(WebPartContext) + "</Value></Eq><Eq><FieldRef Name='User'/><Value Type='Text'>" + SecurityElement.Escape(UserContext) + "</Value></Eq></And></Where>";
			return mRUList.GetItems(query);
		}

		// In the case that someone has deleted the Internal List we will create it. 
		private SPList EnsureMRUList(SPWeb ElevatedWeb)
		{
			try
			{
				// A missing list makes the indexer throw ArgumentException; the catch below
				// handles this by creating the list.
				SPList mRUList = ElevatedWeb.Lists[MRUListName];
				if (checkAddEventReceiver)
				{
					// The flag is cleared before the checks, so a failure further on is not
					// retried by this handler.
					checkAddEventReceiver = false;
					bool receiverExists = false;
					string receiverName = "dalroTo.MRUItemEventReceiver";

					foreach (SPEventReceiverDefinition receiver in mRUList.EventReceivers)
					{
						if (receiver.Class == receiverName)
						{
							receiverExists = true;
							break;
						}
					}
					if (!receiverExists)
					{
						ElevatedWeb.AllowUnsafeUpdates = true;
						SPEventReceiverDefinition receiverDef = mRUList.EventReceivers.Add();
						receiverDef.Class = receiverName;
						receiverDef.Assembly = this.GetType().Assembly.FullName;
						receiverDef.SequenceNumber = 10001;
						receiverDef.Type = SPEventReceiverType.ItemUpdated;
						receiverDef.Update();
						ElevatedWeb.AllowUnsafeUpdates = false;
					}
					// Lists with a single-line Node field are changed to a multi-line field,
					// because a single-line text field is limited to 255 characters.
					SPField fldNode = mRUList.Fields["Node"];
					if (fldNode.Type == SPFieldType.Text)
					{
						// The index is removed before the field becomes a multi-line field
						ElevatedWeb.AllowUnsafeUpdates = true;
						fldNode.Indexed = false;
						fldNode.Update();
						fldNode.Type = SPFieldType.Note;
						fldNode.Update();
						ElevatedWeb.AllowUnsafeUpdates = false;
					}
				}
				return mRUList;
			}
			catch (ArgumentException)
			{
				// First we should change AllowUnsafeUpdates in the failsafe approach
				ElevatedWeb.AllowUnsafeUpdates = true;
				// Create a new - hidden List
				Guid newListGuid = ElevatedWeb.Lists.Add(MRUListName, "", SPListTemplateType.GenericList);
				SPList mRUList = ElevatedWeb.Lists[newListGuid];
				mRUList.Hidden = true;
				mRUList.Fields.Add("WebPart", SPFieldType.Text, true);
				mRUList.Fields.Add("User", SPFieldType.Text, true);
				mRUList.Fields.Add("Node", SPFieldType.Note, true);
				mRUList.Update();
				SPView vw = mRUList.DefaultView;
				SPViewFieldCollection viewFields = vw.ViewFields;
				viewFields.Add("WebPart");
				viewFields.Add("User");
				viewFields.Add("Node");
				vw.Update();

				SPField fld;

				// Set index of WebPart Field, to allow indexed queries, which is required for a large list
				fld = mRUList.Fields["WebPart"];
				fld.Indexed = true;
				fld.Update();
				// Set index of User Field, to allow indexed queries, which is required for a large list
				fld = mRUList.Fields["User"];
				fld.Indexed = true;
				fld.Update();

				// Deny Web change
				ElevatedWeb.AllowUnsafeUpdates = false;

				return mRUList;
			}
		}

		private void ClearMRUItems()
		{
			using (SPSite ElevatedSite = new SPSite(thisSiteGuid))
			using (SPWeb ElevatedWeb = ElevatedSite.OpenWeb(ElevatedSite.RootWeb.ID))
			{
				SPList mRUList = EnsureMRUList(ElevatedWeb);
				SPQuery query = new SPQuery();
				// Matches every user of this web part context.
				query.Query = "<Where><Eq><FieldRef Name='WebPart'/><Value Type='Text'>" + SecurityElement.Escape(WebPartContext) + "</Value></Eq></Where>";
				// A handler without a user (the settings page, the deleted web part) clears every user's items
				SPListItemCollection itemcoll = string.IsNullOrEmpty(UserContext) ? mRUList.GetItems(query) : GetQueryCollection(ElevatedWeb);
				// Allow Web change
				ElevatedWeb.AllowUnsafeUpdates = true;
				if (itemcoll.Count > 0)
				{
					// Clear the first item and delete all other items
					SPListItem firstitem = itemcoll[0];
					// The first item is kept but emptied, and the rest are deleted.
					firstitem["Node"] = "";
					firstitem.SystemUpdate();
					while (itemcoll.Count > 1)
					{
						itemcoll[1].Delete();
					}
				}
				// Deny Web change
				ElevatedWeb.AllowUnsafeUpdates = false;
			}
		}
	}
}
