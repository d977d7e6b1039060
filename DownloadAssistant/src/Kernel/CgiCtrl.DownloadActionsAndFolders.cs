namespace DownloadAssistant.Kernel
{
    using System;
    using System.Collections.Generic;
    using BaseCGI;

    /// <summary>
    /// CGI 類別.
    /// </summary>
    public partial class CgiCtrl : BaseCGI
    {
        /// <summary>
        /// 停止下載.
        /// </summary>
        /// <param name="id">任務 ID.</param>
        /// <returns>0 成功.</returns>
        public Int64 DownloadStop(string id)
        {
            string cgi = "/apps/download-center/btdlm.cgi?act=download-stop";
            string postData = string.Format("sid={0}", this.SID); // Session ID.
            postData += string.Format("&id={0}", id);

            CGIResult result = this.Send_Request(this.WebSite, cgi, postData, null);

            // The request's error code is passed back unchanged, and 0 means the task stopped.
            return (Int64)result.ErrorCode;
        }

        /// <summary>
        /// 移除.
        /// </summary>
        /// <param name="id">任務 ID.</param>
        /// <param name="mode">mode = 0 => Remove task only.</param>
        /// <param name="mode">mode = 1 => Move data file to trash bin.</param>
        /// <param name="mode">mode = 2 => Remove task and permanently delete data file.</param>
        /// <returns>0 成功.</returns>
        public Int64 DownloadRemove(string id, Int32 mode)
        {
            string cgi = "/apps/download-center/btdlm.cgi?act=download-delete";
            string postData = string.Format("sid={0}", this.SID); // Session ID.
            postData += string.Format("&id={0}", id);
            // Mode is sent as given with no range check; the documented values are 0, 1 and 2.
            postData += string.Format("&mode={0}", mode);

            CGIResult result = this.Send_Request(this.WebSite, cgi, postData, null);

            return (Int64)result.ErrorCode;
        }

        /// <summary>
        /// 開始下載.
        /// </summary>
        /// <param name="id">任務 ID.</param>
        /// <returns>0 成功.</returns>
        public Int64 DownloadStart(string id)
        {
            string cgi = "/apps/download-center/btdlm.cgi?act=download-start";
            string postData = string.Format("sid={0}", this.SID); // Session ID.
            postData += string.Format("&id={0}", id);

            CGIResult result = this.Send_Request(this.WebSite, cgi, postData, null);

            return (Int64)result.ErrorCode;
        }

        /// <summary>
        /// 列出指定路徑下所有資料夾.
        /// </summary>
        /// <param name="node">指定路徑.</param>
        /// <param name="folderList">資料夾清單.</param>
        /// <returns>0 成功.</returns>
        public Int64 GetTreeList(string node, ref List<string> folderList)
        {
            string cgi = "/portal/apis/fileExplorer/fileExplorer.cgi?act=get_tree";
            string postData = string.Format("sid={0}", this.SID); // Session ID.
            // An empty node asks for the top-level share folders with the home folder included;
            // any other node, null too, goes through HomeDirText2Path first.
            if (node == string.Empty)
            {
                postData += string.Format("&node={0}", "share_folders");
                postData += string.Format("&showhome={0}", "true");
            }
            else
            {
                postData += string.Format("&node={0}", this.HomeDirText2Path(node));
            }

            CGIResult result = this.Send_Request(this.WebSite, cgi, postData, null);

            switch (result.ErrorCode)
            {
                case CGIErrorCode.SUCCESS:
                    {
                        // The list is cleared only on success, so on any error the caller's list
                        // keeps its earlier contents.
                        folderList.Clear();
                        // The reply key follows the request: the top-level query is read from
                        // "share_folders", a sub-folder query from "datas".
                        var tree = result.JsonData[node == string.Empty ? "share_folders" : "datas"];
                        for (int i = 0; i < tree.Count; i++)
                        {
                            // Only entries whose cls is 2 are added; all other entries are
                            // skipped.
                            if (Convert.ToInt32(tree[i]["cls"]) == 2)
                            {
                                string path = Convert.ToString(tree[i]["text"]);
                                string id = Convert.ToString(tree[i]["id"]);
                                // Each item is "text,converted id", e.g. "Music," plus
                                // HomeDirPath2Text of the id, so callers split on the first comma.
                                folderList.Add(path + "," + HomeDirPath2Text(id));
                            }
                        }

                        break;
                    }

                default:
                    break;
            }

            // The device's error code is returned on every path, and 0 means success.
            return (Int64)result.ErrorCode;
        }

        /// <summary>
        /// 創建目錄.
        /// </summary>
        /// <param name="path">目錄路徑.</param>
        /// <param name="folderName">目錄名稱.</param>
        /// <returns>0 成功.</returns>
        public Int64 CreateFolder(string path, string folderName)
        {
            string cgi = "/portal/apis/fileExplorer/fileExplorer.cgi?act=createdir";
            string postData = string.Format("sid={0}", this.SID); // Session ID.
            // The path goes through HomeDirText2Path like GetTreeList's node, since callers pass
            // the folder as shown; the folder name goes as given.
            postData += string.Format("&dest_path={0}", this.HomeDirText2Path(path));
            postData += string.Format("&dest_folder={0}", folderName);

            CGIResult result = this.Send_Request(this.WebSite, cgi, postData, null);

            return (Int64)result.ErrorCode;
        }
    }
}
