/*
 * Request contract bundling ids, paging and depth limits, sort keys, an opaque provider object,
 * and separate request and response string dictionaries.
 */
using System.Collections.Generic;

namespace selveLix {
    public interface INodesRequest {
        List<string> Ids { get; set; }
        int StartIndex { get; set; }
        int MaxItems { get; set; }
        int TreeDepth { get; set; }
        List<string> SortIndexList { get; set; }
        /// <summary>
        /// Typed as object, so implementers must cast it to their own type.
        /// </summary>
        object ProviderInternalObject { get; set; }
        Dictionary<string, string> RequestProperties { get; set; }
        Dictionary<string, string> ResponseProperties { get; set; }
        bool EndRequestIsSPSiteID { get; set; }
        int EndRequestMoreNodes { get; set; }
        string EndRequestError { get; set; }
    }
}
