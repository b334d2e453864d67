// Stand-in for SharePoint's navigation of a web (Microsoft.SharePoint.Navigation): its quick launch
// and top navigation bar, from the farm file's <QuickLaunch> and <TopNavigationBar> nodes.
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Navigation
{
    public class SPNavigation
    {
        internal SPNavigation(SPWeb web, XElement e)
        {
            // Node ids are numbered from 1000 in file order in this stub, the quick launch first.
            // In SharePoint they are the ids stored for each node.
            int id = 1000;
            QuickLaunch = new SPNavigationNodeCollection(e.Element("QuickLaunch"), ref id);
            TopNavigationBar = new SPNavigationNodeCollection(e.Element("TopNavigationBar"), ref id);
        }

        public SPNavigationNodeCollection QuickLaunch { get; private set; }
        public SPNavigationNodeCollection TopNavigationBar { get; private set; }
    }

    public class SPNavigationNode
    {
        internal SPNavigationNode(XElement e, ref int id)
        {
            Id = id++;
            Title = (string)e.Attribute("Title");
            Url = (string)e.Attribute("Url") ?? "";
            IsVisible = !((bool?)e.Attribute("Hidden") ?? false);
            Children = new SPNavigationNodeCollection(e, ref id);
        }

        public int Id { get; private set; }
        public string Title { get; private set; }
        public string Url { get; private set; }
        public bool IsVisible { get; private set; }
        public SPNavigationNodeCollection Children { get; private set; }
    }

    public class SPNavigationNodeCollection : IEnumerable
    {
        readonly List<SPNavigationNode> nodes = new List<SPNavigationNode>();

        internal SPNavigationNodeCollection(XElement e, ref int id)
        {
            if (e == null) return;
            foreach (XElement n in e.Elements("Node")) nodes.Add(new SPNavigationNode(n, ref id));
        }

        public int Count { get { return nodes.Count; } }
        public IEnumerator GetEnumerator() { return nodes.GetEnumerator(); }
    }
}
