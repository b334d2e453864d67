/*
 * Enumerator contract pairing a config with a request-driven GetNodes call, a node event and
 * Cleanup.
 */
using System;
namespace selveLix{
    public interface ISiteEnumerator
    {
        event EventHandler<SiteNodeEventArgs> SiteNodeEvent;
        INodesConfig Config{get;set;}
        void GetNodes(INodesRequest Request);
        void Cleanup();
    }
}
