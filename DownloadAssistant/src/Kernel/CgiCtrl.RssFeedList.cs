/*
 * Requests the RSS feed list from the download-center CGI for the current session and copies each
 * returned item, except those with id -1, into a caller-supplied list as an RSSFeedData entry.
 */
using System;
using System.Collections.Generic;

using BaseCGI;

namespace DownloadAssistant.Kernel
{
    public partial class CgiCtrl : BaseCGI.BaseCGI
    {
        /// <summary>
        /// Returns the raw CGI error code as a long, and lsData is refilled only when that code is
        /// SUCCESS.
        /// </summary>
        public long GetRssFeedsList(ref List<RSSFeedData> lsData, string sortby = "", string orderby = "")
        {
            string cgiFile = "/apps/download-center/btdlm.cgi?act=rss-feed-list";
            string Parameter = string.Format("sid={0}", this.SID);

            // Empty sortby and orderby are still sent, producing "&sortby=&orderby=".
            Parameter += string.Format("&sortby={0}", sortby);
            Parameter += string.Format("&orderby={0}", orderby);

            CGIResult Rst = Send_Request(this.WebSite, cgiFile, Parameter, null);

            // clear 
            lsData.Clear();

            // The list was cleared before this check, so a failed request leaves it empty rather
            // than holding earlier results.
            if (CGIErrorCode.SUCCESS == Rst.ErrorCode)
            {
                dynamic result = Rst.JsonData["items"];

                for (int i = 0; i < result.Count; i++)
                {
                    // Items whose id is -1 are dropped, so ids 3, -1 and 7 yield two entries.
                    if (Convert.ToInt32(result[i]["id"]) != -1)
                    {
                        RSSFeedData item = new RSSFeedData();

                        item.ID = Convert.ToInt32(result[i]["id"]);
                        item.Name = Convert.ToString(result[i]["title"]);
                        item.Url = Convert.ToString(result[i]["url"]);
                        item.LastTime = Convert.ToString(result[i]["last_update"]);
                        item.IsUpdate = Convert.ToBoolean(result[i]["is_updating"]);
                        item.UpdateInterval = Convert.ToInt32(result[i]["update_interval"]);
                        item.ErrorCode = Convert.ToInt32(result[i]["error-code"]);

                        lsData.Add(item);
                    }
                }
            }

            // Callers compare this against CGIErrorCode.SUCCESS to tell success from failure.
            return (long)Rst.ErrorCode;
        }
          
    }
}
