/*
 * Keeps the set of filtered node IDs for a web part and user in a hidden list on the root web of a
 * site collection. In memory the set is a HashSet, and in the list it is one Node text joined by
 * character 26. The constructor picks the site and the WebPart and User keys from the save mode,
 * then loads the cache. Lookups read the cache, while adds, removes and clearing read the list
 * again, change it and write it back as one item. All list access runs with elevated privileges,
 * and rwLock keeps cache reads and rewrites from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.SharePoint;

namespace dalroTo
{
	class FilterHandler
	{
		private const string FilterListName = "dalroTo_Filter";

		private Guid thisSiteGuid;
		private string _WebPart;
		private string _User;
		private int StateSave;
		private bool StateReadonly;
		private string WebPartContext;
		private string UserContext;
		/// <summary>
		/// Snapshot of the Node values of every matching list item; guarded by rwLock.
		/// </summary>
		private HashSet<string> FilterCache;
		private object rwLock;
		/// <summary>
		/// Makes EnsureFilterList check the event receiver and the Node field type only once per
		/// handler.
		/// </summary>
		private bool checkAddEventReceiver;

		public FilterHandler(string SiteID, string WebPart, string User, int SSave, bool Sreadonly)
		{
			FilterCache = new HashSet<string>();
			rwLock = new object();
			checkAddEventReceiver = true;

			string siteid = SiteID;
			// A configured global site ID overrides the caller's, so all filters then live in that
			// one site collection.
			if (!String.IsNullOrEmpty(Static.GlobalFilterSiteID))
			{
				siteid = Static.GlobalFilterSiteID;
			}
			thisSiteGuid = new Guid(siteid);

			_WebPart = WebPart;
			_User = User;

			StateSave = SSave;
			StateReadonly = Sreadonly;

			// Save modes: 2 and 3 share one record across web parts, 1 and 3 share one across
			// users, and 4 uses the key "NONE" and blocks writes; other values key by this web
			// part and user.
			WebPartContext = _WebPart;
			if (StateSave == 2 || StateSave == 3)
			{
				WebPartContext = "AllWebParts";
			}
			if (StateSave == 4)
			{
				WebPartContext = "NONE";
			}

			UserContext = _User;
			if (StateSave == 1 || StateSave == 3)
			{
				UserContext = "AllUsers";
			}
			if (StateSave == 4)
			{
				UserContext = "NONE";
			}

			GetCache();
		}

		public bool IsNodeInFilterList(string Node)
		{
			bool visible;
			lock (rwLock)
			{
				visible = FilterCache.Contains(Node);
			}
			return visible;
		}

		public void Refresh()
		{
			lock (rwLock)
			{
				GetCache();
			}
		}

		public void ClearAll()
		{
			lock (rwLock)
			{
				Microsoft.SharePoint.SPSecurity.RunWithElevatedPrivileges(delegate()
				{
					using (SPSite sitecoll = new SPSite(thisSiteGuid))
					{
						using (SPWeb ElevatedWeb = sitecoll.OpenWeb(sitecoll.RootWeb.ID))
						{
							SPList MyFilterList = EnsureFilterList(ElevatedWeb);
							SPQuery MyQuery = new SPQuery();
							MyQuery.Query = "<Where><Eq><FieldRef Name='WebPart'/><Value Type='Text'>" + System.Security.SecurityElement.Escape(WebPartContext) + "</Value></Eq></Where>";
							// A handler without a user (the settings page, the deleted web part) clears every user's items
							SPListItemCollection MyCollection = String.IsNullOrEmpty(UserContext) ? MyFilterList.GetItems(MyQuery) : GetQueryCollection(ElevatedWeb);
							ElevatedWeb.AllowUnsafeUpdates = true;
							// The first item is kept with an empty Node and any others are
							// deleted, leaving one record.
							if (MyCollection.Count > 0)
							{
								SPListItem MyFilterItem = MyCollection[0];
								MyFilterItem["Node"] = "";
								MyFilterItem.SystemUpdate();
								while (MyCollection.Count > 1)
								{
									MyCollection[1].Delete();
								}
							}
							ElevatedWeb.AllowUnsafeUpdates = false;
						}
					}
				});
				// Reloads the cache so later lookups see the cleared list.
				GetCache();
			}
		}

		private void GetCache()
		{
			FilterCache.Clear();
			Microsoft.SharePoint.SPSecurity.RunWithElevatedPrivileges(delegate()
			{
				using (SPSite sitecoll = new SPSite(thisSiteGuid))
				{
					using (SPWeb ElevatedWeb = sitecoll.OpenWeb(sitecoll.RootWeb.ID))
					{
						GetQueryCollectionToHashSet(ElevatedWeb, FilterCache);
					}
				}
			});
		}

		public void RemoveFromFilterList(string Node)
		{
			if (StateSave == 4 || StateReadonly) { return; }

			AddRemove(Node, true);
		}

		public void AddToFilterList(string Node)
		{
			if (StateSave == 4 || StateReadonly) { return; }

			AddRemove(Node, false);
		}

		private void AddRemove(string Node, bool remove)
		{
			// Node may carry several IDs separated by character 26; all are added or removed
			// together.
			var newItems = new HashSet<string>(Node.Split((char)26));
			bool success = false;
			int i = 0;

			// Up to 10 attempts with a 50 ms pause between them; a failed SystemUpdate is retried,
			// and on the tenth failure the cache is reloaded and the exception rethrown.
			while (!success && i < 10)
			{
				i++;
				if (i > 1) Thread.Sleep(50);

				lock (rwLock)
				{
					Microsoft.SharePoint.SPSecurity.RunWithElevatedPrivileges(delegate()
					{
						using (SPSite sitecoll = new SPSite(thisSiteGuid))
						{
							using (SPWeb ElevatedWeb = sitecoll.OpenWeb(sitecoll.RootWeb.ID))
							{
								SPListItemCollection MyCollection = GetQueryCollection(ElevatedWeb);
								if (MyCollection.Count > 0)
								{
									ElevatedWeb.AllowUnsafeUpdates = true;
									SPListItem MyFilterItem = MyCollection[0];

									// The cache is reloaded from the list inside the lock before
									// the change is applied, so edits saved by other handlers
									// since the last load are kept.
									GetCache();
									if (remove)
									{
										FilterCache.ExceptWith(newItems);
									}
									else
									{
										FilterCache.UnionWith(newItems);
									}
									string scache = GetHashSetToString(FilterCache);

									MyFilterItem["Node"] = scache;
									try
									{
										MyFilterItem.SystemUpdate();
										success = true;
										// Deleting index 1 repeatedly shrinks the collection until
										// only the first matching item remains.
										while (MyCollection.Count > 1)
										{
											MyCollection[1].Delete();
										}
									}
									catch { if (i == 10) { GetCache(); throw; } }
									ElevatedWeb.AllowUnsafeUpdates = false;
								}
								else
								{
									// No matching item yet: a new one is created with the same
									// WebPart and User keys this handler queries by.
									GetCache();
									if (remove)
									{
										FilterCache.ExceptWith(newItems);
									}
									else
									{
										FilterCache.UnionWith(newItems);
									}

									SPList MyFilterList = EnsureFilterList(ElevatedWeb);

									ElevatedWeb.AllowUnsafeUpdates = true;
									SPListItem MyFilterItem = MyFilterList.Items.Add();
									MyFilterItem["WebPart"] = WebPartContext;
									MyFilterItem["User"] = UserContext;
									MyFilterItem["Node"] = GetHashSetToString(FilterCache);
									MyFilterItem.Update();
									success = true;
									ElevatedWeb.AllowUnsafeUpdates = false;
								}
							}
						}
					});
				}
			}
		}

		private string GetHashSetToString(HashSet<string> hashset)
		{
			// An empty set yields an empty string; {"a","b"} gives "a", character 26, "b" in the
			// set's enumeration order.
			string s = "";
			foreach (var item in hashset)
			{
				if (String.IsNullOrEmpty(s))
				{
					s = item;
				}
				else
				{
					s = s + (char)26 + item;
				}
			}
			return s;
		}

		private void GetQueryCollectionToHashSet(SPWeb ElevatedWeb, HashSet<string> hashset)
		{
			SPListItemCollection MyCollection = GetQueryCollection(ElevatedWeb);
			foreach (SPListItem MyFilterItem in MyCollection)
			{
				// Items with an empty Node add nothing; IDs repeated across items collapse in the
				// set.
				if (!String.IsNullOrEmpty((string)MyFilterItem["Node"]))
				{
					string[] arr = ((string)MyFilterItem["Node"]).Split((char)26);
					foreach (var item in arr)
					{
						hashset.Add(item);
					}
				}
			}
		}

		private SPListItemCollection GetQueryCollection(SPWeb ElevatedWeb)
		{
			SPList MyFilterList = EnsureFilterList(ElevatedWeb);
			SPQuery MyQuery = new SPQuery();
			// Both values are XML-escaped before going into the CAML query, so characters such as
			// < or & in the keys keep the query well formed.
			MyQuery.Query = "<Where><And><Eq><FieldRef Name='WebPart'/><Value Type='Text'>" + System.Security.SecurityElement.Escape(WebPartContext) + "</Value></Eq><Eq><FieldRef Name='User'/><Value Type='Text'>" + System.Security.SecurityElement.Escape(UserContext) + "</Value></Eq></And></Where>";
			return MyFilterList.GetItems(MyQuery);
		}

		private SPList EnsureFilterList(SPWeb ElevatedWeb)
		{
			try
			{
				// The indexer throws ArgumentException when no list has this title, which sends
				// control to the creation branch.
				SPList MyFilterList = ElevatedWeb.Lists[FilterListName];
				// The flag is cleared first, so this body runs at most once per handler.
				while (checkAddEventReceiver)
				{
					checkAddEventReceiver = false;
					string assemblyname = "dalroTo.FilterItemEventReceiver";
					bool listreceiverfound = false;
					foreach (SPEventReceiverDefinition item in MyFilterList.EventReceivers)
					{
						if (item.Class == assemblyname)
						{
							listreceiverfound = true;
							break;
						}
					}
					if (!listreceiverfound)
					{
						ElevatedWeb.AllowUnsafeUpdates = true;
						// Registers this assembly's ItemUpdated receiver when no receiver with
						// that class name is present.
						SPEventReceiverDefinition eventReceiverDef = MyFilterList.EventReceivers.Add();
						eventReceiverDef.Class = assemblyname;
						eventReceiverDef.Assembly = GetType().Assembly.FullName;
						eventReceiverDef.SequenceNumber = 51000;
						eventReceiverDef.Type = SPEventReceiverType.ItemUpdated;
						eventReceiverDef.Update();
						ElevatedWeb.AllowUnsafeUpdates = false;
					}

					SPField TheField = MyFilterList.Fields["Node"];
					// An existing Text Node field is unindexed and turned into a Note field:
					// single-line text holds at most 255 characters, and multi-line fields cannot
					// be indexed.
					if (TheField.Type == SPFieldType.Text)
					{
						ElevatedWeb.AllowUnsafeUpdates = true;
						TheField.Indexed = false;
						TheField.Update();
						TheField.Type = SPFieldType.Note;
						TheField.Update();
						ElevatedWeb.AllowUnsafeUpdates = false;
					}
				}

				return MyFilterList;
			}
			catch (ArgumentException)
			{
				ElevatedWeb.AllowUnsafeUpdates = true;
				// A newly created list skips the receiver check; the flag stays set, so the next
				// call that finds the list registers it.
				Guid newList = ElevatedWeb.Lists.Add(FilterListName, "", SPListTemplateType.GenericList);
				SPList MyFilterList = ElevatedWeb.Lists[newList];
				MyFilterList.Hidden = true;
				MyFilterList.Fields.Add("WebPart", SPFieldType.Text, true);
				MyFilterList.Fields.Add("User", SPFieldType.Text, true);
				MyFilterList.Fields.Add("Node", SPFieldType.Note, true);
				MyFilterList.Update();

				SPView MyView = MyFilterList.DefaultView;
				SPViewFieldCollection DefViewFields = MyView.ViewFields;
				DefViewFields.Add("WebPart");
				DefViewFields.Add("User");
				DefViewFields.Add("Node");
				MyView.Update();

				// WebPart and User are indexed because every query filters on them.
				SPField TheField = MyFilterList.Fields["WebPart"];
				TheField.Indexed = true;
				TheField.Update();

				TheField = MyFilterList.Fields["User"];
				TheField.Indexed = true;
				TheField.Update();
				ElevatedWeb.AllowUnsafeUpdates = false;

				return MyFilterList;
			}
		}
	}
}
