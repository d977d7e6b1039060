/*
 * Asks the download-center CGI for one torrent's details and, on success, copies them into the
 * caller's TorrenInfo. The scalar fields are overwritten, while the TorrentContent and TrackerList
 * lists are matched to the response's file and tracker arrays in place: items are reused by index,
 * surplus items are trimmed and missing ones appended. The CGI error code is returned as a long,
 * and on failure the data is left untouched.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;

namespace DownloadAssistant.Kernel
{
    public partial class CgiCtrl : BaseCGI.BaseCGI
    {
        // torrent info
        public long GetTorrentInfo(int torrentID, ref TorrenInfo data)
        {
            string path = "/apps/download-center/btdlm.cgi?act=torrent-info";
            string parameter = string.Format("sid={0}", SID);
            // The session ID and torrent ID travel as the parameter string, so a stale SID fails
            // here rather than returning other data.
            parameter += string.Format("&id={0}", torrentID);
            BaseCGI.CGIResult result = Send_Request(WebSite, path, parameter, null);
            if (result.ErrorCode == BaseCGI.CGIErrorCode.SUCCESS) // 성공
            {
                // StrID comes from the requested ID, not from the response.
                data.StrID = Convert.ToString(torrentID);
                data.CreateDate = Convert.ToString(result.JsonData["create_date"]);
                data.File_Folder = HomeDirPath2Text(Convert.ToString(result.JsonData["download_dir"]));
                data.Downloaded = Convert.ToString(result.JsonData["downloaded"]);
                data.DownloadSpeed = Convert.ToString(result.JsonData["download_speed"]);
                data.Peers = Convert.ToInt32(result.JsonData["peers"]);
                data.RemainingTime = Convert.ToString(result.JsonData["remaining_time"]);
                data.Seeds = Convert.ToInt32(result.JsonData["seeds"]);
                data.Share_Ratio = Convert.ToDouble(result.JsonData["share_ratio"]);
                data.TimeElapsed = Convert.ToString(result.JsonData["time_elapsed"]);
                data.Uploaded = Convert.ToString(result.JsonData["uploaded"]);
                data.UploadedSpeed = Convert.ToString(result.JsonData["upload_speed"]);
                // Unlike the fields above, which index JsonData directly, these two are read
                // through TryGetValue.
                data.TorrentFile = Convert.ToString(TryGetValue(result.JsonData, "torrentFile"));
                data.Torrent_Path = Convert.ToString(TryGetValue(result.JsonData, "torrent_path"));

                var files = result.JsonData["files"];
                // Removing at index files.Count until the counts match drops the tail. For
                // example, 5 existing items and 3 files removes index 3 twice, leaving 3.
                while (files.Count < data.TorrentContent.Count)
                    data.TorrentContent.RemoveAt(files.Count);

                for (int i = 0; i < files.Count; i++)
                {
                    // After trimming, ElementAtOrDefault returns null only past the end, so
                    // appending keeps list position equal to i.
                    TorrentContent item = data.TorrentContent.ElementAtOrDefault<TorrentContent>(i);
                    if (item == null)
                    {
                        item = new TorrentContent();
                        data.TorrentContent.Add(item);
                    }
                    item.FileDownloaded         = Convert.ToString(files[i]["file_downloaded"]);
                    item.FileId                 = Convert.ToInt32(files[i]["file_id"]);
                    item.FilePercent            = Convert.ToString(files[i]["file_percent"]);
                    item.FileSize               = Convert.ToString(files[i]["file_size"]);
                    item.FileWanted             = Convert.ToBoolean(files[i]["file_wanted"]);
                    item.Name                   = Convert.ToString(files[i]["file_name"]);
                    item.LongSize               = Convert.ToInt64(files[i]["file_isize"]);
                    // Must follow FileDownloaded, since the size is derived from that string.
                    item.DownloadedSize         = CalculateSize(item.FileDownloaded);
                }

                // trackers
                var trackers = TryGetValue(result.JsonData, "tracker");

                // When TryGetValue yields null here, TrackerList keeps whatever the previous call
                // left in it.
                if (trackers != null)
                {
                    while (trackers.Count < data.TrackerList.Count)
                        data.TrackerList.RemoveAt(trackers.Count);

                    for (int i = 0; i < trackers.Count; i++)
                    {
                        TrackerData item = data.TrackerList.ElementAtOrDefault<TrackerData>(i);
                        if (item == null)
                        {
                            item = new TrackerData();
                            data.TrackerList.Add(item);
                        }
                        // If TryGetValue yields null for a key, Convert turns it into 0 for
                        // numbers or an empty string for text.
                        item.TrackerID              = Convert.ToInt32(TryGetValue(trackers[i], "tracker_id"));
                        item.TrackerName            = Convert.ToString(TryGetValue(trackers[i], "tracker_name"));
                        item.TrackerNextUpdate      = Convert.ToInt64(TryGetValue(trackers[i], "tracker_next_update"));
                        item.TrackerStatus          = Convert.ToString(TryGetValue(trackers[i], "tracker_stats"));
                        item.Seeds                  = Convert.ToInt32(TryGetValue(trackers[i], "seeds"));
                        item.Peers                  = Convert.ToInt32(TryGetValue(trackers[i], "peers"));
                    }
                }
            }

            // Reached on both success and failure, so callers must check this code before trusting
            // data.
            return (long)(result.ErrorCode);
        }
    }
}
