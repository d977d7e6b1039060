/*
 * Fetches the user's download preferences from the server's download-center CGI and copies them
 * into the caller's PreferenceData. One request, authorised by the session id, returns JSON, and
 * each key is converted into its matching field. Only when the request succeeds are the scheduler
 * and the search site list filled as well, through two further calls. The request's error code is
 * returned in every case.
 */
using System;
using BaseCGI;

namespace DownloadAssistant.Kernel
{
    public partial class CgiCtrl : BaseCGI.BaseCGI
    {
        /// <summary>
        /// data is passed by ref so the writes reach the caller's instance; on failure it is
        /// returned unchanged.
        /// </summary>
        public Int64 GetPreference(ref PreferenceData data)
        {
            string url = "/apps/download-center/btdlm.cgi?act=get-user-pref";
            // The only parameter is the session id, so with SID "abc" the body is "sid=abc".
            string parms = string.Format("sid={0}", this.SID);

            BaseCGI.CGIResult result = Send_Request(this.WebSite, url, parms, null);
            // Any code other than SUCCESS skips every assignment and the two nested fetches, but
            // the code is still returned.
            if (BaseCGI.CGIErrorCode.SUCCESS == result.ErrorCode)
            {
                // If TryGetValue yields null, the Convert calls give an empty string, false or 0
                // instead of throwing. A string that can't be parsed, such as "yes" for a bool,
                // throws FormatException.
                data.DefaultDLDir = HomeDirPath2Text(Convert.ToString(TryGetValue(result.JsonData, "default_dl_dir")));
                data.EnablePushNotfy = Convert.ToBoolean(TryGetValue(result.JsonData, "enable_apns"));
                data.EnableAutoRemove = Convert.ToBoolean(TryGetValue(result.JsonData, "enable_auto_remove"));
                data.EnableDHT = Convert.ToBoolean(TryGetValue(result.JsonData, "enable_dht"));
                data.EnableEncryption = Convert.ToBoolean(TryGetValue(result.JsonData, "enable_encryption"));
                data.EnableGuide = Convert.ToBoolean(TryGetValue(result.JsonData, "enable_guide"));
                data.EnableHttpFtpSpeedLimit = Convert.ToBoolean(TryGetValue(result.JsonData, "enable_http_ftp_speed_limit"));
                data.EnableIncomplete = Convert.ToBoolean(TryGetValue(result.JsonData, "enable_incomplete"));
                data.EnableMaxDLRate = Convert.ToBoolean(TryGetValue(result.JsonData, "enable_max_dl_rate"));
                data.EnableMaxUPRate = Convert.ToBoolean(TryGetValue(result.JsonData, "enable_max_up_rate"));
                data.EnableShareRatio = Convert.ToBoolean(TryGetValue(result.JsonData, "enable_share_ratio"));
                data.EnableWatchDir = Convert.ToBoolean(TryGetValue(result.JsonData, "enable_watch"));
                data.HttpFtpSpeedLimit = Convert.ToInt32(TryGetValue(result.JsonData, "http_ftp_speed_limit"));
                data.IgnoreOtherUser = Convert.ToBoolean(TryGetValue(result.JsonData, "ignore_other_user"));
                data.IncompleteDir = Convert.ToString(TryGetValue(result.JsonData, "incomplete_dir"));
                data.MaxConn = Convert.ToInt32(TryGetValue(result.JsonData, "max_conn"));
                data.MaxConnPerPeer = Convert.ToInt32(TryGetValue(result.JsonData, "max_conn_per_peer"));
                data.MaxDLNumber = Convert.ToInt32(TryGetValue(result.JsonData, "max_dl_number"));
                data.MaxDLRate = Convert.ToInt32(TryGetValue(result.JsonData, "max_dl_rate"));
                data.MaxUPRate = Convert.ToInt32(TryGetValue(result.JsonData, "max_up_rate"));
                data.Port = Convert.ToInt32(TryGetValue(result.JsonData, "port"));
                data.ShareRatio = Convert.ToInt32(TryGetValue(result.JsonData, "share_ratio"));
                data.WatchDir = HomeDirPath2Text(Convert.ToString(TryGetValue(result.JsonData, "watch_dir")));
                data.WatchDirError = Convert.ToBoolean(TryGetValue(result.JsonData, "watch_dir_error"));

                // The fields are passed by ref, so these calls fill data's own Scheduler and
                // SearchSiteList.
                GetScheduler(ref data.Scheduler);
                GetSearchSiteList(ref data.SearchSiteList);
            }
            // The enum value is widened to Int64, so callers compare it with CGIErrorCode values.
            return (Int64)result.ErrorCode;
        }
    }
}
