using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;

namespace dalroTo
{
	// The tree control of one request, with the request's common tools
	class MainTree : SPTreeView
	{
		public Common CommonTools { get; private set; }

		public MainTree(Common co)
		{
			CommonTools = co;
		}
	}

	class MainTreeNode : TreeNode
	{
	}
}
