/*
 * Builds a torrent-search request to the download-center CGI from the session ID, keyword, filter,
 * category and optional sort settings. It sends the request and, on success, turns each JSON item
 * into a TorrentSearchResult in the caller's list. The request's error code is returned whether or
 * not the request succeeded.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.IO;

using BaseCGI;
using NasScanManager;

namespace DownloadAssistant.Kernel
{
    public partial class CgiCtrl : BaseCGI.BaseCGI
    {
        /// <summary>
        /// Searches torrent sites for the keyword and fills resultList with the matches; returns
        /// the CGI error code as a long, so callers compare it against CGIErrorCode.SUCCESS.
        /// </summary>
        public long GetSearchTorrentResponse(string keyword, string filter, string category, string orderby, string sortby, ref List<TorrentSearchResult> resultList)
        {
            // cgi
            string cgi = "/apps/download-center/btsearch.cgi?act=torrent-search-response";
            // args
            string args = string.Format("sid={0}", base.SID);
            args += string.Format("&query={0}", keyword);
            args += string.Format("&filter={0}", filter);
            args += string.Format("&category={0}", category);
            // A null or empty orderby leaves the parameter out of the query.
            if (orderby != null && orderby != "")
            {
                args += string.Format("&orderby={0}", orderby);
            }
            if (sortby != null && sortby != "")
            {
                args += string.Format("&sortby={0}", sortby);
            }
            else
            {
                // Without sortby, the query falls back to seeds in descending order. For example,
                // category "c" ends the string with "&category=c&orderby=desc&sortby=seeds".
                args += string.Format("&orderby={0}", "desc");
                args += string.Format("&sortby={0}", "seeds");
            }
            // send request
            CGIResult r = Send_Request(WebSite, cgi, args, null);
            // check return value
            if (CGIErrorCode.SUCCESS == r.ErrorCode)
            {
                // The list is cleared only on success, so after a failed request it still holds
                // whatever the caller passed in.
                resultList.Clear();
                var obj = r.JsonData["items"];
                for (int index = 0; index < obj.Count; index++)
                {
                    TorrentSearchResult result = new TorrentSearchResult();
                    // Age, peers and seeds become integers and the other fields strings. The JSON
                    // "torrent" field fills TorrentPath.
                    result.Age = Convert.ToInt32(obj[index]["age"]);
                    result.Category = Convert.ToString(obj[index]["category"]);
                    result.Date = Convert.ToString(obj[index]["date"]);
                    result.Hash = Convert.ToString(obj[index]["hash"]);
                    result.Link = Convert.ToString(obj[index]["link"]);
                    result.Peers = Convert.ToInt32(obj[index]["peers"]);
                    result.Seeds = Convert.ToInt32(obj[index]["seeds"]);
                    result.Site = Convert.ToString(obj[index]["site"]);
                    result.Size = Convert.ToString(obj[index]["size"]);
                    result.Title = Convert.ToString(obj[index]["title"]);
                    result.TorrentPath = Convert.ToString(obj[index]["torrent"]);
                    resultList.Add(result);
                }
            }

            // Callers read the cast error code to learn whether resultList was refreshed.
            return (long)r.ErrorCode;
        }
    }
}
