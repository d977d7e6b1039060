/*
 * Wraps two download-center btsearch CGI actions: one loads the categories for a search keyword
 * into a caller-supplied list, the other deletes a named search. Both send the session SID plus
 * the keyword or name to WebSite through Send_Request and return the CGI error code as a long.
 */
using System;
using System.Collections.Generic;

namespace DownloadAssistant.Kernel
{
    public partial class CgiCtrl :BaseCGI.BaseCGI
    {
        #region 搜索种子功能
        public long GetSearchTorrentCategory(string keyword, ref List<string> categoryList)
        {
            string task_path = "/apps/download-center/btsearch.cgi?act=torrent-search-category";
            string task_param = string.Format("sid={0}", SID);

            task_param += string.Format("&query={0}", keyword);

            BaseCGI.CGIResult result = this.Send_Request(WebSite, task_path, task_param, null);
            if (BaseCGI.CGIErrorCode.SUCCESS == result.ErrorCode)
            {
                // The list is cleared only on success, so after a failed request the caller's list
                // keeps its previous contents.
                categoryList.Clear();

                dynamic items = result.JsonData["items"];

                int index = 0;

                // Entries are copied in response order, and an empty items array leaves the list
                // empty.
                while (items.Count>index)
                {
                    string name = Convert.ToString(items[index]);
                    categoryList.Add(name);
                    ++index;
                }

            }

            // The error code is returned for success and failure alike, so callers must compare it
            // with SUCCESS.
            return (long)result.ErrorCode;
        }

        public long TorrentSearchDelete(string name)
        {
           
            string task_path = "/apps/download-center/btsearch.cgi?act=torrent-search-delete";
            string task_param = string.Format("sid={0}", SID);
            task_param += string.Format("&query={0}", name);


            BaseCGI.CGIResult result = this.Send_Request(WebSite, task_path, task_param, null);
  
            // No response data is read here; the error code is the only result.
            return (long)result.ErrorCode;
        }
        #endregion
    }
}
