/*
 * Wraps a Jnode with site, web and provider data, and orders responses so lists of them can be
 * sorted.
 */
using System;
namespace selveLix
{
    public class NodeResponse:IComparable<NodeResponse>
    {
        public Jnode Node{get;set;}
        public Guid SiteId{get;set;}
        public Guid WebId{get;set;}
        public object ProviderInternalObject{get;set;}
        public int sortindex{get;set;}
        public int CompareTo(NodeResponse other){
            // Title breaks ties only when both indexes are int.MaxValue: "Alpha" sorts before
            // "Beta", while MaxValue against 5 sorts after.
            if(sortindex==int.MaxValue && other.sortindex==int.MaxValue){
                return Node.title.CompareTo(other.Node.title);
            }
            else{
                return sortindex.CompareTo(other.sortindex);
            }
        }
    }
}
