/*
 * Holds the parameters of one node request (ids, paging and depth) together with the values its
 * handler fills in. SortIndexList lazily derives the stored order for the requested level from the
 * sort handler reached through CommonTools.
 */
using System.Collections.Generic;

namespace selveLix
{
    class NodesRequest:INodesRequest
    {
        public List<string> Ids { get; set; }
        
        public int StartIndex { get; set; }
        public int MaxItems { get; set; }
        public int TreeDepth { get; set; }

        private List<string> _SortIndexList;
        private bool issortindexlistset = false;
        public List<string> SortIndexList
        {
            get {
                // Computed once, on first read; CommonTools must be set by then. With no ids the
                // list stays null, a root request uses the "ROOT" key, and any other request uses
                // the first id. The flag is set even when Ids is empty, so ids added later do not
                // change the result.
                if (!issortindexlistset)
                {
                    string sortKey = "";
                    if (Ids.Count != 0) 
                    {                        
                        if (isRootRequest)
                        {
                            sortKey = "ROOT";
                        }
                        else
                        {
                            sortKey = Ids[0];
                        }
                        _SortIndexList = new List<string>();
                        CommonTools.sorth.GetSortList(sortKey, _SortIndexList);
                        // An empty sort list becomes null, so callers get a list only when a
                        // stored order exists.
                        if (_SortIndexList.Count == 0){
                            _SortIndexList = null;
                        }                        
                    }
                    issortindexlistset = true;
                }
                return _SortIndexList;
            }
            set
            {
            } 
        }

        public object ProviderInternalObject { get; set; }

        public Dictionary<string, string> RequestProperties { get; set; }
        public Dictionary<string, string> ResponseProperties { get; set; }

        public dalroTo.Common CommonTools { get; set; }
        
        public bool EndRequestIsSPSiteID { get; set; }
        public int EndRequestMoreNodes { get; set; }
        public string EndRequestError { get; set; }
    
        public bool isRootRequest { get; set; }
    }
}
