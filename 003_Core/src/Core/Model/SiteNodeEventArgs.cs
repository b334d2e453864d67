/*
 * Event payload pairing a NodeResponse with the INodesRequest it belongs to.
 */
using System;
namespace selveLix{
    public class SiteNodeEventArgs:EventArgs
    {
        public NodeResponse NodeResponse{get;set;}
        public INodesRequest Request{get;set;}
    }
}
