/*
 * Submits a torrent or magnet link to the download center's CGI endpoint with the session id, then
 * fills the caller's UpTorrentData from the JSON reply. For a torrent link it copies name, size,
 * path and a per-file list with every file marked wanted; for a magnet link only the returned URL
 * is stored, as both path and name.
 */
using Utility;
using System;

namespace DownloadAssistant.Kernel
{
    public partial class CgiCtrl: BaseCGI.BaseCGI
    {

        public long AddTorrentUrl(string url,ref UpTorrentData data)
        {
            string act = "/apps/download-center/btdlm.cgi?act=torrent-add-url";
            string param = string.Format("sid={0}", SID);
            // Escaping keeps characters such as & and = inside the link from splitting the form
            // parameters.
            url = Uri.EscapeDataString(url);
            param += string.Format("&url={0}", url);
            var result = Send_Request(WebSite, act, param);
            if (BaseCGI.CGIErrorCode.SUCCESS == result.ErrorCode)
            {
                // The check runs on the escaped string, where the "magnet:" scheme reads "magnet%3A".
                if(!url.StartsWith("magnet%3A", StringComparison.OrdinalIgnoreCase))
                {
                    data.Name = Convert.ToString(result.JsonData["name"]);
                    data.Size = Convert.ToString(result.JsonData["total_size"]);
                    data.TorrentPath = Convert.ToString(result.JsonData["torrent"]);
                    // Clearing first stops entries from an earlier fill of the same object from
                    // remaining.
                    data.Content.Clear();
                    var files = result.JsonData["files"];
                    for (int i = 0; i < files.Count; i++)
                    {
                        TorrentContent content = new TorrentContent();
                        content.FileId = Convert.ToInt32(files[i]["file_id"]);
                        content.Name = Convert.ToString(files[i]["file_name"]);
                        content.LongSize = Convert.ToInt64(files[i]["file_isize"]);
                        content.FileSize = Convert.ToString(files[i]["file_size"]);
                        content.FileWanted = true;
                        data.Content.Add(content);
                    }
                }
                else
                {
                    data.TorrentPath = Convert.ToString(result.JsonData["url"]);
                    data.Name = data.TorrentPath;
                }
            }
            // The code is returned either way; on failure data is left untouched.
            return (long)(result.ErrorCode);
        }

    }
}
