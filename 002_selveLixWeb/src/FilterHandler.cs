using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.SharePoint;

namespace dalroTo
{
	class FilterHandler
	{
		private const string MRUListName = "dalroTo_Filter";

		private Guid thisSiteGuid;
		private string _WebPart;
		private string _User;
		private int StateSave;
		private bool StateReadonly;
		private string WebPartContext;
		private string UserContext;
		private HashSet<string> MRUCache;
		private object rwLock;
		private bool checkAddEventReceiver;

		public FilterHandler(string SiteID, string WebPart, string User, int SSave, bool Sreadonly)
		{
			MRUCache = new HashSet<string>();
			rwLock = new object();
			checkAddEventReceiver = true;

			string siteid = SiteID;
			if (!String.IsNullOrEmpty(Static.GlobalFilterSiteID))
			{
				siteid = Static.GlobalFilterSiteID;
			}
			thisSiteGuid = new Guid(siteid);

			_WebPart = WebPart;
			_User = User;

			StateSave = SSave;
			StateReadonly = Sreadonly;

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
				visible = MRUCache.Contains(Node);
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
							SPList MyMRUList = EnshureMRUList(ElevatedWeb);
							SPQuery MyQuery = new SPQuery();
							MyQuery.Query = "<Where><Eq><FieldRef Name='WebPart'/><Value Type='Text'>" + System.Security.SecurityElement.Escape(WebPartContext) + "</Value></Eq></Where>";
							// A handler without a user (the settings page, the deleted web part) clears every user's items
							SPListItemCollection MyCollection = String.IsNullOrEmpty(UserContext) ? MyMRUList.GetItems(MyQuery) : GetQueryCollection2(ElevatedWeb);
							ElevatedWeb.AllowUnsafeUpdates = true;
							if (MyCollection.Count > 0)
							{
								SPListItem MyAlertItem = MyCollection[0];
								MyAlertItem["Node"] = "";
								MyAlertItem.SystemUpdate();
								while (MyCollection.Count > 1)
								{
									MyCollection[1].Delete();
								}
							}
							ElevatedWeb.AllowUnsafeUpdates = false;
						}
					}
				});
				GetCache();
			}
		}

		private void GetCache()
		{
			MRUCache.Clear();
			Microsoft.SharePoint.SPSecurity.RunWithElevatedPrivileges(delegate()
			{
				using (SPSite sitecoll = new SPSite(thisSiteGuid))
				{
					using (SPWeb ElevatedWeb = sitecoll.OpenWeb(sitecoll.RootWeb.ID))
					{
						GetQueryCollectionToHashSet(ElevatedWeb, MRUCache);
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
			var newItems = new HashSet<string>(Node.Split((char)26));
			bool success = false;
			int i = 0;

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
								SPListItemCollection MyCollection = GetQueryCollection2(ElevatedWeb);
								if (MyCollection.Count > 0)
								{
									ElevatedWeb.AllowUnsafeUpdates = true;
									SPListItem MyAlertItem = MyCollection[0];

									GetCache();
									if (remove)
									{
										MRUCache.ExceptWith(newItems);
									}
									else
									{
										MRUCache.UnionWith(newItems);
									}
									string scache = GetHashSetToString(MRUCache);

									MyAlertItem["Node"] = scache;
									try
									{
										MyAlertItem.SystemUpdate();
										success = true;
										while (MyCollection.Count > 1)
										{
											MyCollection[1].Delete();
										}
									}
									catch { }
									ElevatedWeb.AllowUnsafeUpdates = false;
								}
								else
								{
									GetCache();
									if (remove)
									{
										MRUCache.ExceptWith(newItems);
									}
									else
									{
										MRUCache.UnionWith(newItems);
									}

									SPList MyMRUList = EnshureMRUList(ElevatedWeb);

									ElevatedWeb.AllowUnsafeUpdates = true;
									SPListItem MyAlertItem = MyMRUList.Items.Add();
									MyAlertItem["WebPart"] = WebPartContext;
									MyAlertItem["User"] = UserContext;
									MyAlertItem["Node"] = GetHashSetToString(MRUCache);
									MyAlertItem.Update();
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
			SPListItemCollection MyCollection = GetQueryCollection2(ElevatedWeb);
			foreach (SPListItem MyAlertItem in MyCollection)
			{
				if (!String.IsNullOrEmpty((string)MyAlertItem["Node"]))
				{
					string[] arr = ((string)MyAlertItem["Node"]).Split((char)26);
					foreach (var item in arr)
					{
						hashset.Add(item);
					}
				}
			}
		}

		private SPListItemCollection GetQueryCollection2(SPWeb ElevatedWeb)
		{
			SPList MyMRUList = EnshureMRUList(ElevatedWeb);
			SPQuery MyQuery = new SPQuery();
			MyQuery.Query = "<Where><And><Eq><FieldRef Name='WebPart'/><Value Type='Text'>" + System.Security.SecurityElement.Escape(WebPartContext) + "</Value></Eq><Eq><FieldRef Name='User'/><Value Type='Text'>" + System.Security.SecurityElement.Escape(UserContext) + "</Value></Eq></And></Where>";
			return MyMRUList.GetItems(MyQuery);
		}

		private SPList EnshureMRUList(SPWeb ElevatedWeb)
		{
			try
			{
				SPList MyMRUList = ElevatedWeb.Lists[MRUListName];
				while (checkAddEventReceiver)
				{
					checkAddEventReceiver = false;
					string assemblyname = "dalroTo.FilterItemEventReceiver";
					bool listreceiverfound = false;
					foreach (SPEventReceiverDefinition item in MyMRUList.EventReceivers)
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
						SPEventReceiverDefinition eventReceiverDef = MyMRUList.EventReceivers.Add();
						eventReceiverDef.Class = assemblyname;
						eventReceiverDef.Assembly = GetType().Assembly.FullName;
						eventReceiverDef.SequenceNumber = 51000;
						eventReceiverDef.Type = SPEventReceiverType.ItemUpdated;
						eventReceiverDef.Update();
						ElevatedWeb.AllowUnsafeUpdates = false;
					}

					SPField TheField = MyMRUList.Fields["Node"];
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

				return MyMRUList;
			}
			catch
			{
				ElevatedWeb.AllowUnsafeUpdates = true;
				Guid newList = ElevatedWeb.Lists.Add(MRUListName, "", SPListTemplateType.GenericList);
				SPList MyMRUList = ElevatedWeb.Lists[newList];
				MyMRUList.Hidden = true;
				MyMRUList.Fields.Add("WebPart", SPFieldType.Text, true);
				MyMRUList.Fields.Add("User", SPFieldType.Text, true);
				MyMRUList.Fields.Add("Node", SPFieldType.Note, true);
				MyMRUList.Update();

				SPView MyView = MyMRUList.DefaultView;
				SPViewFieldCollection DefViewFields = MyView.ViewFields;
				DefViewFields.Add("WebPart");
				DefViewFields.Add("User");
				DefViewFields.Add("Node");
				MyView.Update();

				SPField TheField = MyMRUList.Fields["WebPart"];
				TheField.Indexed = true;
				TheField.Update();

				TheField = MyMRUList.Fields["User"];
				TheField.Indexed = true;
				TheField.Update();
				ElevatedWeb.AllowUnsafeUpdates = false;

				return MyMRUList;
			}
		}
	}
}
