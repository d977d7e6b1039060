/*
 * Sends a torrent search request with the session ID and keyword, and on success stores the
 * returned search ID in the caller's data.
 */
using System;

using BaseCGI;

namespace DownloadAssistant.Kernel
{
    public partial class CgiCtrl : BaseCGI.BaseCGI
    {

    public long GetSearchTorrentResquest(string keyword, ref TorrentSearchData data)
        {
                string cgi = "/apps/download-center/btsearch.cgi?act=torrent-search-request";
                string composeStr = string.Format("sid={0}", this.SID);
                // The keyword is recorded before the request, so it is kept even when the request
                // fails.
                data.QuryName = keyword;
                composeStr += string.Format("&query={0}", keyword);
                CGIResult rt = this.Send_Request(this.WebSite, cgi, composeStr, null);
                if (rt.ErrorCode == CGIErrorCode.SUCCESS)
                {
                    data.SearchID = Convert.ToInt32(rt.JsonData["search_id"]);
                }
                // SearchID is left unchanged on failure, so callers should check this code first.
                return (long)rt.ErrorCode;
        } 
     }
}
