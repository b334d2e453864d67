/*
 * Wraps the built-in farm enumerator: config, requests and cleanup pass straight through, and each
 * of its site node events is raised again with this object as sender, after the node's title has
 * been given the "Example: " prefix.
 */
using System;
using selveLix;

namespace ExampleSiteEnumerator
{
    // The farm's site collections as the built-in enumerator lists them, each title marked "Example: "
    public class ExampleSiteEnumerator : ISiteEnumerator
    {
        readonly SiteEnumeratorFarm farm = new SiteEnumeratorFarm();

        public event EventHandler<SiteNodeEventArgs> SiteNodeEvent;

        public ExampleSiteEnumerator()
        {
            farm.SiteNodeEvent += (sender, e) =>
            {
                e.NodeResponse.Node.title = "Example: " + e.NodeResponse.Node.title;
                SiteNodeEvent(this, e);
            };
        }

        public INodesConfig Config
        {
            get { return farm.Config; }
            set { farm.Config = value; }
        }

        public void GetNodes(INodesRequest Request) { farm.GetNodes(Request); }

        public void Cleanup() { farm.Cleanup(); }
    }
}
