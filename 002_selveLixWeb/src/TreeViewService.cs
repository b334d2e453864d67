/*
 * Exposes the navigation tree as nine WCF calls answering JSON, each handing its arguments
 * unchanged to a new jalneraTreeCollection, so the service object keeps nothing between calls.
 * Every call but SetConfig is a GET that reads its parameters from the query string and passes its
 * own operation name as the first argument. SetConfig is a POST that takes id and config from a
 * JSON body. ASP.NET compatibility is allowed, not required, so the service runs with or without
 * it.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using selveLix;

namespace dalroTo
{
    // The tree's data service, /_vti_bin/jalneraNav/TreeViewService.svc: each call goes to jalneraTreeCollection
    [ServiceContract]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class TreeViewService
    {
        /// <summary>
        /// A filterselect, startindex or maxitems missing from the query reaches
        /// jalneraTreeCollection as false or 0, and a missing string as null.
        /// </summary>
        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        public List<Jnode> JNodes(string id, string node, string cururl, bool filterselect, int startindex, int maxitems, string config)
        {
            return new jalneraTreeCollection().JNodes("JNodes", id, node, cururl, filterselect, startindex, maxitems, config);
        }

        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        public void CloseNode(string id, string node, string config)
        {
            new jalneraTreeCollection().CloseNode("CloseNode", id, node, config);
        }

        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        public void Filter(string id, string node, string state, string config)
        {
            new jalneraTreeCollection().Filter("Filter", id, node, state, config);
        }

        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        public void ClearFilter(string id, string config)
        {
            new jalneraTreeCollection().ClearFilter("ClearFilter", id, config);
        }

        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        public void Sort(string id, string node, string sortnode, bool filterselect, string config)
        {
            new jalneraTreeCollection().Sort("Sort", id, node, sortnode, filterselect, config);
        }

        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        public void ClearSort(string id, string config)
        {
            new jalneraTreeCollection().ClearSort("ClearSort", id, config);
        }

        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        public string GetConfig(string id)
        {
            return new jalneraTreeCollection().GetConfig("GetConfig", id);
        }

        /// <summary>
        /// With a wrapped request the body is one JSON object whose members id and config become
        /// the parameters; config is read as a JsonDictionary, so any JSON object is taken for it.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        public void SetConfig(string id, JsonDictionary config)
        {
            new jalneraTreeCollection().SetConfig(id, config);
        }

        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        public List<Jnode> WebGlobalPortalNodes()
        {
            return new jalneraTreeCollection().WebGlobalPortalNodes("WebGlobalPortalNodes");
        }
    }
}
