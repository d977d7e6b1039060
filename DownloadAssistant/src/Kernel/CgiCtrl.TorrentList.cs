/*
 * Fetches the torrent list from the download-center CGI and merges it into a caller-supplied
 * TorrentListData. Existing TorrenInfo objects are reused rather than replaced, so the caller's
 * references to them stay valid across refreshes. On success the summary counters are copied, and
 * each returned file is matched, moved to the server's order and overwritten. Stale trailing
 * entries are then removed, and the CGI error code is returned in every case.
 */
using System;
using System.Linq;

namespace DownloadAssistant.Kernel
{
    public partial class CgiCtrl : BaseCGI.BaseCGI
    {
        public Int64 GetTorrentList(ref TorrentListData data, string filter = "", string sortby = "position", string orderby = "asc")
        {
            //傳送 request
            String Target_CGI = "/apps/download-center/btdlm.cgi?act=torrent-list";
            String Cgi_Query = String.Format("sid={0}", base.SID);
            Target_CGI += String.Format("&filter={0}&sortby={1}&orderby={2}", filter, sortby, orderby);
            BaseCGI.CGIResult result = base.Send_Request(WebSite, Target_CGI, Cgi_Query);

            // On any other error code, data is left exactly as it was passed in.
            if (result.ErrorCode == BaseCGI.CGIErrorCode.SUCCESS)
            {
                data.Active = Convert.ToInt32(result.JsonData["active"]);
                data.All = Convert.ToInt32(result.JsonData["all"]);
                data.Completed = Convert.ToInt32(result.JsonData["completed"]);
                data.Downloading = Convert.ToInt32(result.JsonData["downloading"]);
                data.TotalDownloadSpeed = Convert.ToString(result.JsonData["total_download_speed"]);
                data.TotalUploadSpeed = Convert.ToString(result.JsonData["total_upload_speed"]);
                data.Filter = filter;
                data.Sortby = sortby;
                data.Orderby = orderby;

                var jt_Files = result.JsonData["files"];
                for (var i = 0; i < jt_Files.Count; i++)
                {
                    int fileID = Convert.ToInt32(jt_Files[i]["id"]);
                    string fileType = Convert.ToString(jt_Files[i]["type"]);
                    // Entries are matched on both ID and Type, so the same ID with a different
                    // type is treated as a separate torrent.
                    var r_TorrentInfo = data.TorrentFiles.FirstOrDefault(x => ((x.ID == fileID) && (x.Type == fileType)));
                    if (r_TorrentInfo == null)
                    {
                        r_TorrentInfo = new TorrenInfo();
                        // Inserting at i puts the entry in the server's order, because every slot
                        // before i was already placed by earlier iterations.
                        data.TorrentFiles.Insert(i, r_TorrentInfo);
                    }
                    else
                    {
                        // For example, if the list holds [3,7] and the server sends [7,3], then at
                        // i=0 entry 7 moves from index 1 to 0, giving [7,3], and at i=1 entry 3 is
                        // reinserted where it already sits.
                        int Index = data.TorrentFiles.IndexOf(r_TorrentInfo);
                        data.TorrentFiles.RemoveAt(Index);
                        data.TorrentFiles.Insert(i, r_TorrentInfo);
                    }
                    r_TorrentInfo.Download_Rate = Convert.ToString(jt_Files[i]["download"]);
                    r_TorrentInfo.Download_Dir = HomeDirPath2Text(Convert.ToString(jt_Files[i]["download_dir"]));
                    r_TorrentInfo.ETA = Convert.ToString(jt_Files[i]["eta"]);
                    r_TorrentInfo.ID = fileID;
                    r_TorrentInfo.Name = Convert.ToString(jt_Files[i]["name"]);
                    r_TorrentInfo.Owner = Convert.ToString(jt_Files[i]["owner"]);
                    r_TorrentInfo.Percent = Convert.ToString(jt_Files[i]["percent"]);
                    r_TorrentInfo.Position = Convert.ToInt32(jt_Files[i]["position"]);
                    r_TorrentInfo.Share_Ratio = Convert.ToDouble(jt_Files[i]["share_ratio"]);
                    r_TorrentInfo.Size = Convert.ToString(jt_Files[i]["size"]);
                    r_TorrentInfo.Status = Convert.ToString(jt_Files[i]["status"]);
                    r_TorrentInfo.Type = fileType;
                    r_TorrentInfo.Upload_Rate = Convert.ToString(jt_Files[i]["upload"]);
                    r_TorrentInfo.ErrorCode = Convert.ToInt32(jt_Files[i]["error"]);
                    // complete_time may be absent, so TryGetValue falls back to its default;
                    // queuePosition_active falls back to -1.
                    r_TorrentInfo.Complete_Time = Convert.ToInt32(TryGetValue(jt_Files[i], "complete_time"));
                    r_TorrentInfo.QueuePosition_Active = Convert.ToInt32(TryGetValue(jt_Files[i], "queuePosition_active", -1));
                }

                // After the loop, the first jt_Files.Count entries mirror the response, and
                // anything beyond them is a torrent the server no longer reports. An empty
                // response clears the list.
                while (jt_Files.Count < data.TorrentFiles.Count)
                {
                    data.TorrentFiles.RemoveAt(jt_Files.Count);
                }
            }
            //return request Error Code
            return (Int64)result.ErrorCode;
        }
    }
}
