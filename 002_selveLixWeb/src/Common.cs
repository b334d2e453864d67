/*
 * Holds the per-request state the tree controls share: configuration, the current webs, list and
 * folder, the expand list, the handlers for recent items, filters and sorting, and caches of
 * opened sites and webs. Init resets the main tree and the tree and web lists. AddATree then
 * builds and registers each Tree, and Cleanup disposes the trees and every cached web and site at
 * the end. The level tests turn configuration into whether children of webs, lists, document
 * libraries or navigation show at a given depth. The path tests tell how a list or folder relates
 * to the current selection.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Web;
using selveLix;

namespace dalroTo
{
	class Common
	{
		public ConfigHandler configh;
		public MainTree maintree;
		public SPWeb selectedRootWeb;
		public SPWeb thisweb;
		public SPWeb topweb;
		public Collection<Tree> trees = new Collection<Tree>();
		public Collection<string> thiswebs = new Collection<string>();

		public HttpContext thisContext;

		public Label _eventsString = new Label();

		public MRUHandler mruh;
		public FilterHandler filterh;
		public SortHandler sorth;

		public System.Globalization.CultureInfo cult;
		public string expandlist = "";
		public string CurrentListID = "";
		public string CurrentFolderPath = "";

		public string WPID;
		public MainTreeNode NewExpandedNode;
		public bool RequestFromFolder;

		/// <summary>
		/// Keyed by the site GUID string passed to GetCachedSite; the sites are owned here and
		/// disposed by Cleanup.
		/// </summary>
		Dictionary<string, SPSite> cachedsites = new Dictionary<string, SPSite>();
		/// <summary>
		/// Keyed by the combined site-and-web ID string; also holds webs handed in through
		/// AddWebToCache, all disposed by Cleanup.
		/// </summary>
		Dictionary<string, SPWeb> cachedwebs = new Dictionary<string, SPWeb>();

		/// <summary>
		/// Set when the instance is created, so RenderTime measures from construction.
		/// </summary>
		public DateTime StartTime = DateTime.Now;

		public bool filterselect;

		/// <summary>
		/// Disposes the trees first, then the webs before the sites they were opened from; each
		/// disposal failure is swallowed so the rest still run, and the dictionaries are not
		/// emptied.
		/// </summary>
		public void Cleanup()
		{
			foreach (Tree tree in trees)
			{
				tree.Dispose();
			}
			foreach (KeyValuePair<string, SPWeb> kvp in cachedwebs)
			{
				try
				{
					if (kvp.Value != null)
					{
						kvp.Value.Dispose();
					}
				}
				catch { }
			}

			foreach (KeyValuePair<string, SPSite> kvp in cachedsites)
			{
				try
				{
					if (kvp.Value != null)
					{
						kvp.Value.Dispose();
					}
				}
				catch { }
			}
		}

		/// <summary>
		/// Children show only if enabled; DownUp 0 hides them above the configured level, DownUp 1
		/// shows them only up to it, and any other value shows them at every level. Example with
		/// ShowWebLevel 2: DownUp 0 gives false at level 1 and true at 3, while DownUp 1 gives true
		/// at 1 and false at 3.
		/// </summary>
		public bool ShowWebChildren_OnThisLevel(int level)
		{
			bool showChildren = configh.ShowWebChildren;
			if (showChildren)
			{
				int downup = configh.ShowWebLevelDownUp;
				if (downup == 0 && configh.ShowWebLevel > level)
				{
					return false;
				}
				if (configh.ShowWebLevelDownUp == 1)
				{
					return configh.ShowWebLevel >= level;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Same rule as ShowWebChildren_OnThisLevel, driven by the list settings; the next three
		/// methods repeat it for document libraries, global and quick navigation.
		/// </summary>
		public bool ShowListChildren_OnThisLevel(int level)
		{
			bool showChildren = configh.ShowListChildren;
			if (showChildren)
			{
				int downup = configh.ShowListLevelDownUp;
				if (downup == 0 && configh.ShowListLevel > level)
				{
					return false;
				}
				if (configh.ShowListLevelDownUp == 1)
				{
					return configh.ShowListLevel >= level;
				}
				return true;
			}
			return false;
		}

		public bool ShowDocLibChildren_OnThisLevel(int level)
		{
			bool showChildren = configh.ShowDocLibChildren;
			if (showChildren)
			{
				int downup = configh.ShowDocLevelDownUp;
				if (downup == 0 && configh.ShowDocLevel > level)
				{
					return false;
				}
				if (configh.ShowDocLevelDownUp == 1)
				{
					return configh.ShowDocLevel >= level;
				}
				return true;
			}
			return false;
		}

		public bool ShowGlobalNav_OnThisLevel(int level)
		{
			bool showChildren = configh.ShowGlobalNav;
			if (showChildren)
			{
				int downup = configh.ShowGlobalNavDownUp;
				if (downup == 0 && configh.ShowGlobalNavLevel > level)
				{
					return false;
				}
				if (configh.ShowGlobalNavDownUp == 1)
				{
					return configh.ShowGlobalNavLevel >= level;
				}
				return true;
			}
			return false;
		}

		public bool ShowQuickNav_OnThisLevel(int level)
		{
			bool showChildren = configh.ShowQuickNav;
			if (showChildren)
			{
				int downup = configh.ShowQuickNavDownUp;
				if (downup == 0 && configh.ShowQuickNavLevel > level)
				{
					return false;
				}
				if (configh.ShowQuickNavDownUp == 1)
				{
					return configh.ShowQuickNavLevel >= level;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// IDs is the 32-character site GUID followed by the 32-character web GUID, both without
		/// dashes; the web is opened from the cached site and stored under the full string, so a
		/// second call returns the same instance.
		/// </summary>
		public SPWeb GetCachedWeb(string IDs)
		{
			if (!cachedwebs.ContainsKey(IDs))
			{
				cachedwebs.Add(IDs, GetCachedSite(IDs.Substring(0, 32)).OpenWeb(new Guid(IDs.Substring(32, 32))));
			}
			return cachedwebs[IDs];
		}

		public SPSite GetCachedSite(string ID)
		{
			if (cachedsites.ContainsKey(ID))
			{
				return cachedsites[ID];
			}
			else
			{
				// Opens the site in the zone of the current request's site, so this needs
				// SPContext.Current.
				cachedsites.Add(ID, new SPSite(new Guid(ID), SPContext.Current.Site.Zone));
				return cachedsites[ID];
			}
		}

		public void AddWebToCache(string ID, SPWeb web)
		{
			// The first web stored under an ID is kept; a later one for the same ID is not added.
			if (!cachedwebs.ContainsKey(ID))
			{
				cachedwebs.Add(ID, web);
			}
		}

		/// <summary>
		/// Returns 2 when testvalue is the current list and no folder is selected, 1 when it is the
		/// current list with a folder selected, and 0 otherwise, including when no list is current.
		/// </summary>
		public int IsListID(string testvalue)
		{
			if (!String.IsNullOrEmpty(CurrentListID))
			{
				if (CurrentListID == testvalue)
				{
					if (String.IsNullOrEmpty(CurrentFolderPath))
					{
						return 2;
					}
					else
					{
						return 1;
					}
				}
			}
			return 0;
		}

		public int IsFolderInCurrentFolderPath(string testvalue)
		{
			if (!String.IsNullOrEmpty(CurrentFolderPath))
			{
				int n = CurrentFolderPath.IndexOf(testvalue);
				// Matches only whole path segments from the start: with CurrentFolderPath "/a/b",
				// "/a" gives 1, "/a/b" gives 2 and "/ab" gives 0.
				if (n == 0 && (CurrentFolderPath.Length == testvalue.Length || CurrentFolderPath[testvalue.Length] == '/'))
				{
					if (CurrentFolderPath.Length == testvalue.Length)
					{
						return 2;
					}
					else
					{
						return 1;
					}
				}
			}
			return 0;
		}

		public bool expandTo(string testvalue)
		{
			// Plain substring test anywhere in expandlist.
			return expandlist.IndexOf(testvalue) > -1;
		}

		public bool IsNewExpandTo(string testvalue)
		{
			if (String.IsNullOrEmpty(expandlist))
			{
				return false;
			}
			else
			{
				// True only when testvalue first appears right after the first "RE"; for
				// expandlist "xREabc" and "abc", n is 1 and n2 is 3, so true. A match at index 0
				// returns false.
				int n = expandlist.IndexOf("RE");
				int n2 = expandlist.IndexOf(testvalue);
				if (n2 != 0)
				{
					return n2 == (n + 2);
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Disposes any previous main tree before replacing it and empties the tree and web lists,
		/// so it must precede the AddATree calls for a new render.
		/// </summary>
		public void Init()
		{
			if (maintree != null)
			{
				maintree.Dispose();
				maintree = null;
			}
			maintree = new MainTree(this);
			maintree.EnableViewState = false;
			trees.Clear();
			thiswebs.Clear();
		}

		public void AddATree(NodeResponse noderesponse, SPWeb selectedWeb, string ListID, int mode)
		{
			// The tree is added only after its Init returns, and from then on Cleanup disposes it.
			var newTree = new Tree(this);
			newTree.Init(noderesponse, selectedWeb, ListID, mode);
			trees.Add(newTree);
		}

		public string GetCurrentUser()
		{
			string user = thisContext.User.Identity.Name;
			// Empty or missing identity names, as for unauthenticated requests, become
			// "anonymous".
			if (user == null || user.Length == 0)
			{
				user = "anonymous";
			}
			return user;
		}

		public void AddEventString(string ev)
		{
			if (Static.showevents)
			{
				// Entries build up as " / a / b" in call order.
				_eventsString.Text += " / " + ev;
			}
		}
		public string RenderTime()
		{
			TimeSpan ts = DateTime.Now - StartTime;
			// Seconds since StartTime, formatted with the current culture; 1500 ms gives "Runtime:
			// 1.5".
			return "Runtime: " + (ts.TotalMilliseconds / 1000.0).ToString();
		}
	}
}
