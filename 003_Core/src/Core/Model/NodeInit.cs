/*
 * Public-field bag of inputs for INodesConfig.CreateNode, carrying the request, ids, urls and a
 * NodeResponse list.
 */
using System;
using System.Collections.Generic;

namespace selveLix {
    public class NodeInit {
        public string id;
        public Guid SiteId;
        public Guid WebId;
        public string title;
        public string url;
        public string icon;
        public string description;
        public string CollectionUrl;
        public string AppUrl;
        public bool HasChildren;
        public List<NodeResponse> tolist;
        public INodesRequest Request;
        public object ProviderInternalObject;
        /// <summary>
        /// Uninitialized fields stay null, Guid.Empty, false or 0.
        /// </summary>
        public int sortindex;
    }
}
