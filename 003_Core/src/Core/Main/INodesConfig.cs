/*
 * Configuration contract: string properties plus a method that builds a node from a NodeInit.
 */
using System.Collections.Generic;
namespace selveLix {
    public interface INodesConfig {
        Dictionary<string, string> ConfigProperties { get; set; }
        void CreateNode(NodeInit init);
    }
}
