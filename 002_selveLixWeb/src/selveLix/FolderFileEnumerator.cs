/*
 * Builds navigation nodes for a SharePoint folder and its contents and hands them to SiteNodeEvent
 * subscribers. GetNodes either continues from a folder carried in the request or decodes folder,
 * web and site GUIDs from the request ids and loads the site and web through SiteCache. The test
 * and showroot flags, set beforehand, change the call into only reporting child existence through
 * hasItems, or into emitting one node for the folder itself.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using dalroTo;


namespace selveLix
{
    internal partial class jalneraFolderFileEnumerator : ISiteEnumerator
    {
        public INodesConfig Config { get; set; }
        public Common SiteCache { get; set; }
        public bool test { get; set; }
        public bool showroot { get; set; }
        public bool hasItems { get; set; }
        string selectedSiteUrl;
        string selectedWebUrl;
        SPWeb web;
        bool postbackflagchecked;


        public event EventHandler<SiteNodeEventArgs> SiteNodeEvent;


        public void Cleanup()
        {

        }

        /// <summary>
        /// Any exception is caught and its message is stored in Request.EndRequestError, so
        /// failures reach the caller through the request rather than as a throw.
        /// </summary>
        public void GetNodes(INodesRequest Request)
        {
            try
            {
                // Copying the event to a local keeps the null check and the later invocations on
                // the same delegate; with no subscriber nothing is computed.
                var handler = SiteNodeEvent;
                if (handler == null)
                    return;

                if (Request.ProviderInternalObject != null)
                    AddFoldersFiles((SPFolder)Request.ProviderInternalObject, Request);

                if (Request.Ids.Count > 0 && Request.ProviderInternalObject == null)
                {
                    // The first id, without its one-character prefix, must be the folder's GUID
                    // text.
                    var folderid = Request.Ids[0].Substring(1);

                    string webid = "";
                    for (int i = 0; i < Request.Ids.Count; i++)
                        if (Request.Ids[i].StartsWith("W"))
                        {
                            webid = Request.Ids[i].Substring(1);
                            break;
                        }

                    // Without a W id, the last id is read as one prefix character, a 32-character
                    // site GUID and a 32-character web GUID, so it must be at least 65 characters
                    // long.
                    if (String.IsNullOrEmpty(webid))
                        webid = Request.Ids[Request.Ids.Count - 1].Substring(33, 32);

                    var siteid = Request.Ids[Request.Ids.Count - 1].Substring(1, 32);

                    var site = SiteCache.GetCachedSite(siteid);
                    web = SiteCache.GetCachedWeb(siteid + webid);
                    var folder = web.GetFolder(new Guid(folderid));

                    selectedSiteUrl = site.MakeFullUrl("/");
                    selectedWebUrl = web.Url;

                    if (test)
                    {
                        hasItems = TestFolderHasItems(folder);
                        return;
                    }

                    if (showroot)
                    {
                        var ResponseList = new List<NodeResponse>();

                        CheckPostbackFlag("F" + folder.UniqueId.ToString("N"));

                        Config.CreateNode(new NodeInit
                        {
                            id = "F" + folder.UniqueId.ToString("N"),
                            SiteId = Guid.Empty,
                            WebId = Guid.Empty,
                            title = folder.Name,
                            url = selectedSiteUrl + folder.ServerRelativeUrl,
                            icon = web.Lists[folder.ParentListId].ImageUrl,
                            CollectionUrl = "",
                            AppUrl = "",
                            HasChildren = TestFolderHasItems(folder),
                            tolist = ResponseList,
                            Request = Request,
                            ProviderInternalObject = folder,
                            sortindex = -1
                        });

                        ResponseList.ForEach(item => handler(this, new SiteNodeEventArgs { NodeResponse = item, Request = Request }));
                        return;
                    }

                    AddFoldersFiles(folder, Request);
                }
            }
            catch (Exception ex)
            {
                Request.EndRequestError = ex.Message;
            }
        }

        /// <summary>
        /// Only the first call per instance checks anything; if the id occurs in
        /// SiteCache.thiswebs, SetPostback=true is added, creating the dictionary when null and
        /// keeping any existing entry.
        /// </summary>
        private void CheckPostbackFlag(string id)
        {
            if (postbackflagchecked)
                return;

            postbackflagchecked = true;

            if (SiteCache.thiswebs.IndexOf(id) > -1)
            {
                if (Config.ConfigProperties == null)
                    Config.ConfigProperties = new Dictionary<string, string>();
                if (Config.ConfigProperties.ContainsKey("SetPostback"))
                    return;
                Config.ConfigProperties.Add("SetPostback", "true");
            }
        }

        /// <summary>
        /// Reports whether the folder would show any child node under the configh flags. Example:
        /// ItemCount 5 with 2 subfolders in a document library, ShowFolderChildren off and
        /// ShowFileChildren on, gives 5 - 2 = 3 files, so true.
        /// </summary>
        private bool TestFolderHasItems(SPFolder folder)
        {
            var folderCount = folder.ItemCount;

            if (folderCount <= 0)
                return false;

            // When every kind of child is shown, any positive count suffices, so enumerating
            // subfolders is skipped.
            if (SiteCache.configh.ShowItemChildren && SiteCache.configh.ShowFileChildren && SiteCache.configh.ShowFolderChildren)
                return true;

            int subfolders = 0;
            // Only subfolders that have a list item are counted, so they can be subtracted from
            // ItemCount to leave files or items.
            foreach (SPFolder subfolder in folder.SubFolders)
                if (subfolder.Item != null)
                {
                    subfolders++;
                }

            if (SiteCache.configh.ShowFolderChildren && subfolders > 0)
                return true;

            var isLibrary = folder.ContainingDocumentLibrary != Guid.Empty;

            if (isLibrary && SiteCache.configh.ShowFileChildren && folderCount - subfolders > 0)
                return true;

            if (isLibrary)
                return false;

            if (SiteCache.configh.ShowItemChildren == false)
                return false;

            if ((folderCount - subfolders) <= 0)
                return false;

            return true;
        }
    }
}
