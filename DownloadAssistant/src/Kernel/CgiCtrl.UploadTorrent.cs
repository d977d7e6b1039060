/*
 * Uploads a local torrent file to the download-center upload CGI and, on success, fills the
 * caller's UpTorrentData with the torrent's name, size, stored path and per-file list, returning
 * the CGI error code as a long.
 */
using System;
using System.IO;
namespace DownloadAssistant.Kernel
{
    public partial class CgiCtrl : BaseCGI.BaseCGI
    {
        public long UploadTorrent(string filePath, ref UpTorrentData data)
        {
            string path = "/apps/download-center/upload.cgi?act=torrent-upload";
            path += string.Format("&sid={0}", base.SID);
            try
            {
                // Opening and disposing at once only checks that the file can be read; any failure
                // returns -1 before a request is sent.
                File.OpenRead(filePath).Dispose();
            }
            catch (Exception)
            {
                return -1L;
            }
            FileStream postDataStream = File.OpenRead(filePath);
            BaseCGI.CGIResult cgiResult = base.Send_Request(base.WebSite, path, "", postDataStream);
            if (BaseCGI.CGIErrorCode.SUCCESS == cgiResult.ErrorCode)
            {
                data.Name = Convert.ToString(cgiResult.JsonData["name"]);
                data.Size = Convert.ToString(cgiResult.JsonData["total_size"]);
                data.TorrentPath = Convert.ToString(cgiResult.JsonData["torrent"]);
                // Content is cleared only on success, so after a failed request data keeps
                // whatever it held before.
                data.Content.Clear();
                dynamic jsonData = cgiResult.JsonData["files"];
                // Each entry of the files array becomes one TorrentContent, marked as wanted by
                // default.
                for (int i = 0; i < jsonData.Count; i++)
                {
                    TorrentContent torrentContent = new TorrentContent();
                    torrentContent.FileId = Convert.ToInt32(jsonData[i]["file_id"]);
                    torrentContent.Name = Convert.ToString(jsonData[i]["file_name"]);
                    torrentContent.LongSize = Convert.ToInt64(jsonData[i]["file_isize"]);
                    torrentContent.FileSize = Convert.ToString(jsonData[i]["file_size"]);
                    torrentContent.FileWanted = true;
                    data.Content.Add(torrentContent);
                }
            }
            return (long)cgiResult.ErrorCode;
        }
    }
}
