/*
 * Builds a Jnode tree from the publishing global navigation provider when Static.ServerAvailable
 * is set, with the root node as the single top entry and child nodes converted recursively.
 */
using System.Collections.Generic;
using System.Web;
using Microsoft.SharePoint.Publishing.Navigation;
using selveLix;

namespace dalroTo
{
	class WebGlobalPortalNodes
	{
		public List<Jnode> pnodes { get; set; }
		public void Init()
		{
			if (Static.ServerAvailable)
			{
				PortalSiteMapProvider nodeProvider = PortalSiteMapProvider.GlobalNavSiteMapProvider;
				nodeProvider.EncodeOutput = true;
				nodeProvider.IncludeAuthoredLinks = true;
				nodeProvider.RequireUniqueKeysForNodes = true;

				pnodes = new List<Jnode>();
				AddNode(nodeProvider.RootNode, pnodes);
			}
		}
		private void AddNode(SiteMapNode node, List<Jnode> tolist)
		{
			// The id is the key's hash code as eight lowercase hex digits; children are attached
			// only when the node has any.
			var jnode = new Jnode
			{
				id = node.Key.GetHashCode().ToString("x8"),
				title = node.Title,
				description = node.Description,
				href = node.Url
			};

			if (node.HasChildNodes)
			{
				jnode.children = AddNodes(node.ChildNodes);
			}

			tolist.Add(jnode);
		}
		private List<Jnode> AddNodes(SiteMapNodeCollection nodes)
		{
			List<Jnode> tolist = new List<Jnode>();
			foreach (SiteMapNode node in nodes)
			{
				AddNode(node, tolist);
			}
			return tolist;
		}

	}
}
