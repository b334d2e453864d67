/*
 * Turns a folder's contents into tree nodes and raises SiteNodeEvent once per node.
 * AddFoldersFiles gathers sub-folders, then files, then list items outside document libraries, as
 * SiteCache.configh allows, each through AddNode. AddNode has Config.CreateNode put a node into
 * the shared ResponseList, which is then sorted, and each node is sent with the caller's Request.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;

namespace selveLix
{
    internal partial class jalneraFolderFileEnumerator
    {
        // The sub-folders, files and items of a folder as nodes, by ShowFolderChildren, ShowFileChildren and ShowItemChildren
        private void AddFoldersFiles(SPFolder folder, INodesRequest Request)
        {
            var handler = SiteNodeEvent;
            var list = web.Lists[folder.ParentListId];
            var ResponseList = new List<NodeResponse>();
            // One count runs across all three groups, and only nodes that are added take a number:
            // with two sub-folders and one file, the folders get 0 and 1 and the file gets 2.
            int sortindex = 0;

            if (SiteCache.configh.ShowFolderChildren)
                foreach (SPFolder subfolder in folder.SubFolders)
                {
                    if (subfolder.Item == null)
                        continue;
                    // F marks folder nodes, while files and items both get I; the N format prints
                    // the GUID as 32 hex digits without hyphens.
                    var id = "F" + subfolder.UniqueId.ToString("N");
                    CheckPostbackFlag(id);
                    AddNode(id, subfolder.Name, selectedSiteUrl + subfolder.ServerRelativeUrl, "/_layouts/15/images/folder.gif", TestFolderHasItems(subfolder), subfolder, ResponseList, Request, sortindex++);
                }

            if (SiteCache.configh.ShowFileChildren)
                foreach (SPFile file in folder.Files)
                    AddNode("I" + file.UniqueId.ToString("N"), file.Name, selectedSiteUrl + file.ServerRelativeUrl, "/_layouts/15/images/icgen.gif", false, null, ResponseList, Request, sortindex++);

            // The query limits items to this folder, items that are folders are skipped, and each
            // item links to DispForm.aspx with its ID under the list's root folder.
            if (SiteCache.configh.ShowItemChildren && folder.ContainingDocumentLibrary == Guid.Empty)
                foreach (SPListItem item in list.GetItems(new SPQuery { Folder = folder }))
                    if (item.FileSystemObjectType != SPFileSystemObjectType.Folder)
                        AddNode("I" + item.UniqueId.ToString("N"), item.Title, selectedWebUrl + "/" + list.RootFolder.Url + "/DispForm.aspx?ID=" + item.ID, list.ImageUrl, false, null, ResponseList, Request, sortindex++);

            ResponseList.Sort();
            ResponseList.ForEach(item => handler(this, new SiteNodeEventArgs { NodeResponse = item, Request = Request }));
        }

        private void AddNode(string id, string title, string url, string icon, bool haschildren, SPFolder folder, List<NodeResponse> tolist, INodesRequest Request, int sortindex)
        {
            // Only sub-folder nodes keep their SPFolder as ProviderInternalObject; SortAllAlpha
            // sets every sortindex to -1, which drops the gathering order.
            Config.CreateNode(new NodeInit
            {
                id = id,
                SiteId = Guid.Empty,
                WebId = Guid.Empty,
                title = title,
                url = url,
                icon = icon,
                CollectionUrl = "",
                AppUrl = "",
                HasChildren = haschildren,
                tolist = tolist,
                Request = Request,
                ProviderInternalObject = folder,
                sortindex = SiteCache.configh.SortAllAlpha ? -1 : sortindex
            });
        }
    }
}
