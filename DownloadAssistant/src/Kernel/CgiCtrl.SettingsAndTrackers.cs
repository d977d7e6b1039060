/*
 * Builds and sends the download center's CGI requests for search sites, preferences, the
 * scheduler, trackers and torrent file retrieval. Each method puts the session id SID either in a
 * form payload or in the query string, sends it to WebSite through Send_Request, and returns the
 * CGIResult error code as an Int64. SetPreference also calls EnableSearchSite, so one preference
 * save makes one request for the preferences plus one request per search site. The two private
 * helpers convert between "/home/..." display paths and paths that include UserName.
 */
using System;
using System.IO;
using System.Collections.Generic;

using BaseCGI;
using NasScanManager;

namespace DownloadAssistant.Kernel
{
    public partial class CgiCtrl : BaseCGI.BaseCGI
    {
        public Int64 AddSearchSite(string filePath)
        {
            string cgiurl = "/apps/download-center/upload.cgi?act=torrent-add-search-engine";
            cgiurl += string.Format("&sid={0}", SID);
            try
            {
                // Opening and disposing the file at once checks that it exists and can be read;
                // any exception here returns -1 before the server is contacted.
                File.OpenRead(filePath).Dispose();
            }
            catch (System.Exception)
            {
                return -1;
            }
            
            // This stream is sent as the request body, carrying the search engine file to
            // upload.cgi.
            FileStream CgiFile = File.OpenRead(filePath);
            CGIResult result = Send_Request(WebSite, cgiurl, "", CgiFile);
            System.Int64 ret = 0;
            // The switch has only a default branch, so every code, SUCCESS included, is returned
            // as its numeric value.
            switch (result.ErrorCode)
            {
                default:
                    ret = (long)result.ErrorCode;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// The site name goes into the payload as given, with no escaping, unlike account and
        /// password in SetSearchSiteAccount.
        /// </summary>
        public Int64 DeleteSearchSite(string siteName)
        {
            string cgiurl = "/apps/download-center/btsearch.cgi?act=torrent-delete-search-engine";

            string payload = string.Format("sid={0}", SID);
            payload += string.Format("&name={0}", siteName);

            CGIResult result = Send_Request(WebSite, cgiurl, payload, null);
            System.Int64 ret = 0;
            switch (result.ErrorCode)
            {
                default:
                    ret = (long)result.ErrorCode;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Uses data.Name as input; only on SUCCESS is data.Account replaced with the JSON
        /// "account" field, and on any other code data is left as it was.
        /// </summary>
        public Int64 GetSearchSiteAccount(ref SearchSiteData data)
        {
            string cgiurl = "/apps/download-center/btsearch.cgi?act=torrent-get-search-engine";

            string payload = string.Format("sid={0}", SID);
            payload += string.Format("&name={0}", data.Name);

            CGIResult result = Send_Request(WebSite, cgiurl, payload, null);
            switch (result.ErrorCode)
            {
                case CGIErrorCode.SUCCESS:
                    data.Account = Convert.ToString(result.JsonData["account"]);
                    break;
                default:
                    break;
            }
            return (long)result.ErrorCode;
        }

        public Int64 SetSearchSiteAccount(string name, string account, string password)
        {
            string cgiurl = "/apps/download-center/btsearch.cgi?act=torrent-set-search-engine";

            string payload = string.Format("sid={0}", SID);
            payload += string.Format("&name={0}", name);
            // Escaping keeps characters such as '&' or '=' from splitting the form fields, so an
            // account "a&b" is sent as "a%26b".
            payload += string.Format("&account={0}", Uri.EscapeDataString(account));
            payload += string.Format("&passwd={0}", Uri.EscapeDataString(password));

            CGIResult result = Send_Request(WebSite, cgiurl, payload, null);
            System.Int64 ret = 0;
            switch (result.ErrorCode)
            {
                default:
                    ret = (long)result.ErrorCode;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Sends the same fields as SetSearchSiteAccount under a test action, so credentials can be
        /// checked without being saved.
        /// </summary>
        public Int64 TestSearchSiteAccount(string name, string account, string password)
        {
            string cgiurl = "/apps/download-center/btsearch.cgi?act=torrent-test-search-engine-account";

            string payload = string.Format("sid={0}", SID);
            payload += string.Format("&name={0}", name);
            payload += string.Format("&account={0}", Uri.EscapeDataString(account));
            payload += string.Format("&passwd={0}", Uri.EscapeDataString(password));

            CGIResult result = Send_Request(WebSite, cgiurl, payload, null);
            System.Int64 ret = 0;
            switch (result.ErrorCode)
            {
                default:
                    ret = (long)result.ErrorCode;
                    break;
            }

            return ret;
        }

        public Int64 SetPreference(PreferenceData data)
        {
            string cgiurl = "/apps/download-center/btdlm.cgi?act=set-pref";

            // Only the session id goes in the body; every preference field below is appended to
            // the query string of cgiurl.
            string payload = string.Format("sid={0}", SID);
            // Directory values pass through HomeDirText2Path, so "/home/Downloads" is sent with
            // the user name inserted; a null DefaultDLDir or WatchDir throws there.
            cgiurl += string.Format("&default_dl_dir={0}", HomeDirText2Path(data.DefaultDLDir));
            // Booleans are lowercased, so True is sent as "true" and False as "false".
            cgiurl += string.Format("&enable_apns={0}", data.EnablePushNotfy.ToString().ToLower());
            cgiurl += string.Format("&enable_auto_remove={0}", data.EnableAutoRemove.ToString().ToLower());
            cgiurl += string.Format("&enable_dht={0}", data.EnableDHT.ToString().ToLower());
            cgiurl += string.Format("&enable_encryption={0}", data.EnableEncryption.ToString().ToLower());
            cgiurl += string.Format("&enable_guide={0}", data.EnableGuide.ToString().ToLower());
            cgiurl += string.Format("&enable_http_ftp_speed_limit={0}", data.EnableHttpFtpSpeedLimit.ToString().ToLower());
            cgiurl += string.Format("&enable_max_dl_rate={0}", data.EnableMaxDLRate.ToString().ToLower());
            cgiurl += string.Format("&enable_max_up_rate={0}", data.EnableMaxUPRate.ToString().ToLower());
            cgiurl += string.Format("&enable_share_ratio={0}", data.EnableShareRatio.ToString().ToLower());
            cgiurl += string.Format("&enable_watch={0}", data.EnableWatchDir.ToString().ToLower());
            cgiurl += string.Format("&http_ftp_speed_limit={0}", data.HttpFtpSpeedLimit);
            cgiurl += string.Format("&ignore_other_user={0}", data.IgnoreOtherUser.ToString().ToLower());
            cgiurl += string.Format("&max_conn={0}", data.MaxConn);
            cgiurl += string.Format("&max_conn_per_peer={0}", data.MaxConnPerPeer);
            cgiurl += string.Format("&max_dl_number={0}", data.MaxDLNumber);
            cgiurl += string.Format("&max_dl_rate={0}", data.MaxDLRate);
            cgiurl += string.Format("&max_up_rate={0}", data.MaxUPRate);
            cgiurl += string.Format("&port={0}", data.Port);
            cgiurl += string.Format("&share_ratio={0}", data.ShareRatio);
            cgiurl += string.Format("&watch_dir={0}", HomeDirText2Path(data.WatchDir));
            CGIResult result = Send_Request(WebSite, cgiurl, payload, null);

            // Runs after the preference request and makes one request per search site; its result
            // is discarded, and the method returns the preference request's code.
            EnableSearchSite(data.SearchSiteList);

            return (long)result.ErrorCode;
        }

        public Int64 SetUserInitPref(string defDir)
        {
            string cgiurl = "/apps/download-center/btdlm.cgi?act=set-user-initial-pref";

            string payload = string.Format("sid={0}", SID);
            // The one initial preference is the default download directory, converted to a
            // per-user path like in SetPreference.
            cgiurl += string.Format("&default_dl_dir={0}", HomeDirText2Path(defDir));
            CGIResult result = Send_Request(WebSite, cgiurl, payload, null);

            return (long)result.ErrorCode;
        }

        public Int64 SetScheduler(SchedulerData data)
        {
            string cgiurl = "/apps/download-center/btdlm.cgi?act=torrent-scheduler-set";

            string payload = string.Format("sid={0}", SID);

            cgiurl += string.Format("&enable_scheduler={0}", data.EnableScheduler.ToString().ToLower());
            cgiurl += string.Format("&max_download_speed={0}", data.MaxDownloadSpeed);
            cgiurl += string.Format("&max_upload_speed={0}", data.MaxUploadSpeed);
            cgiurl += string.Format("&enable_max_download_speed={0}", data.EnableMaxDownloadSpeed.ToString().ToLower());
            cgiurl += string.Format("&enable_max_upload_speed={0}", data.EnableMaxUploadSpeed.ToString().ToLower());
            // Each name in SchedulerData.WeekDayName becomes its own parameter whose value is the
            // 24 hourly entries of that day's row, each followed by a comma, as
            // "&<day>=a0,a1,...,a23,". ArrynSche needs at least that many rows of 24 entries each,
            // or indexing throws.
            for (int i = 0; i < SchedulerData.WeekDayName.Length; i++)
            {
                cgiurl += string.Format("&{0}=", SchedulerData.WeekDayName[i]);
                for (int ii = 0; ii < 24; ii++)
                {
                    cgiurl += data.ArrynSche[i][ii] + ",";
                }                
            }
            CGIResult result = Send_Request(WebSite, cgiurl, payload, null);
            return (long)result.ErrorCode;
        }

        /// <summary>
        /// Sends one request per list entry in order, and result keeps only the last response, so
        /// the returned code is that of the final site. An empty list sends nothing and returns -1.
        /// </summary>
        public Int64 EnableSearchSite(List<SearchSiteData> data)
        {
            CGIResult result = null;
            foreach (SearchSiteData v in data)
            {
                string cgiurl = "/apps/download-center/btsearch.cgi?act=torrent-search-site-enable";

                string payload = string.Format("sid={0}", SID);
                // The enable flag is lowercased like the preference booleans, so each site is sent
                // as "&name=<Name>&enable=true" or "false".
                cgiurl += string.Format("&name={0}&enable={1}", v.Name, v.Enable.ToString().ToLower());
                result = Send_Request(WebSite, cgiurl, payload, null);  
            }
            if (null != result)
            {
                return (long)result.ErrorCode;
            }

            return -1;
        }

        /// <summary>
        /// Instead of calling Send_Request, builds the full URL and hands it to the shell, so the
        /// system's default handler for the URL fetches the file. The method does not wait and
        /// returns 0 whatever happens to the download.
        /// </summary>
        public Int64 DownloadTorrentOriginalFile(TorrenInfo data)
        {
            string cgiurl = "/apps/download-center/btdlm.cgi?act=torrent-get";
            // The leading '&' is there because the session id is appended to the query string
            // rather than sent as a body.
            string payload = string.Format("&sid={0}", SID);
            cgiurl += string.Format("&name={0}&torrentFile={1}", data.Name, data.TorrentFile);

            string FullUrl = WebSite + cgiurl + payload;

            var process = new System.Diagnostics.ProcessStartInfo(FullUrl) { UseShellExecute = true };
            System.Diagnostics.Process.Start(process);
            return 0;
        }

        /// <summary>
        /// The torrent id and tracker id go into the query string unescaped, and the server's code
        /// is returned as is.
        /// </summary>
        public Int64 TrackerRemove(string torrentID, string trackerID)
        {
            string cgiurl = "/apps/download-center/btdlm.cgi?act=tracker-remove";

            string payload = string.Format("sid={0}", SID);
            cgiurl += string.Format("&id={0}&tracker_id={1}", torrentID, trackerID);

            CGIResult result = Send_Request(WebSite, cgiurl, payload, null);
            System.Int64 ret = 0;
            switch (result.ErrorCode)
            {
                default:
                    ret = (long)result.ErrorCode;
                    break;
            }

            return ret;
        }

        public Int64 TrackerAdd(string torrentID, string trackerURLs)
        {
            string cgiurl = "/apps/download-center/btdlm.cgi?act=tracker-add";

            string payload = string.Format("sid={0}", SID);
            // Tracker URLs contain ':', '/', '?' and possibly '&', so they are escaped to stay one
            // query value.
            cgiurl += string.Format("&id={0}&tracker={1}", torrentID, Uri.EscapeDataString(trackerURLs));

            CGIResult result = Send_Request(WebSite, cgiurl, payload, null);
            System.Int64 ret = 0;
            switch (result.ErrorCode)
            {
                default:
                    ret = (long)result.ErrorCode;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Turns a display path into the stored path by inserting the user name after "/home"; any
        /// other path is returned unchanged. text must not be null, since Equals is called on it.
        /// </summary>
        string HomeDirText2Path(string text)
        {
            string path = text;
            if (text.Equals("/home", StringComparison.OrdinalIgnoreCase) || text.StartsWith("/home/", StringComparison.OrdinalIgnoreCase))
            {
                // Inserts the user name after the "/home" prefix, so "/home/Movies" for user "ann"
                // becomes "/home/ann/Movies". The prefix match ignores case, so "/HOME/x" matches
                // and keeps its own casing; "/homework" is another folder and stays as it is.
                path = text.Insert("/home".Length, @"/" + UserName);
            }
            return path;
        }

        /// <summary>
        /// Reverses HomeDirText2Path: a path under "/home/&lt;UserName&gt;" loses the user name
        /// segment, and any other path is returned unchanged.
        /// </summary>
        string HomeDirPath2Text(string path)
        {
            string text = path;
            // Matching against the full "/home/<UserName>" prefix, plus either an exact match or a
            // following slash, limits the change to this user's own folder.
            string userHome = "/home/" + UserName;
            if (path.Equals(userHome, StringComparison.OrdinalIgnoreCase) || path.StartsWith(userHome + "/", StringComparison.OrdinalIgnoreCase))
            {
                // Removes the user name and one slash, so "/home/ann/Movies" becomes
                // "/home/Movies", the reverse of HomeDirText2Path; "/home/annie" is another
                // user's folder and stays as it is.
                text = path.Remove("/home".Length, UserName.Length + 1);
            }
            return text;
        }
    }
}
