/*
 * Fetches the download center's RSS filter list through the CGI endpoint and turns each JSON item
 * into an RSSFilterData appended to the caller's list. The session ID is the only parameter sent.
 * Items are read only when the request reports success, and they are added in the order the server
 * returns them. The result code is returned either way, so callers must check it before relying on
 * the list, which stays as passed in when the request fails.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BaseCGI;

namespace DownloadAssistant.Kernel
{
    public partial class CgiCtrl : BaseCGI.BaseCGI
    {
        /// <summary>
        /// RSS Filter列表
        /// </summary>
        /// <param name="data">列表里存储的是RSSFilterData对象</param>
        /// <returns></returns>      
        public long RSSFilterList(ref List<RSSFilterData> data)
        {
            string cgiName = "/apps/download-center/btdlm.cgi?act=rss-filter-list";
            string strParam = "sid=" + SID;
            CGIResult result = Send_Request(WebSite, cgiName, strParam, null);
            // Any code other than success skips parsing entirely; existing entries in data are
            // kept, because the list is only appended to and never cleared.
            if (CGIErrorCode.SUCCESS == result.ErrorCode)
            {
                dynamic items = result.JsonData["items"];
                for (int i = 0; i < items.Count; ++i)
                {
                    RSSFilterData filter = new RSSFilterData();
                    filter.ID = Convert.ToInt32(items[i]["id"]);
                    filter.FeedID = Convert.ToInt32(items[i]["feed_id"]);
                    filter.Name = Convert.ToString(items[i]["name"]);
                    filter.LastCheck = Convert.ToString(items[i]["last_check"]);
                    // Unlike the other fields, "time-limit" is read through TryGetValue rather
                    // than by direct indexing.
                    filter.TimeLimit = Convert.ToInt32(TryGetValue(items[i], "time-limit"));
                    dynamic include = items[i]["include"];
                    for (int j = 0; j < include.Count; ++j)
                    {
                        // Keywords are joined with commas, and a separator is added only when
                        // another element follows: ["a","b","c"] gives "a,b,c", and an empty array
                        // adds nothing.
                        filter.Include += include[j] + (j + 1 < include.Count ? "," : "");
                    }
                    dynamic exclude = items[i]["exclude"];
                    for (int j = 0; j < exclude.Count; ++j)
                    {
                        filter.Exclude += exclude[j] + (j + 1 < exclude.Count ? "," : "");
                    }
                    dynamic quality = items[i]["quality"];
                    // Each name in TVQuality.NameList lands in exactly one of the two lists,
                    // chosen by that name's boolean in the quality object.
                    for (int j = 0; j < TVQuality.NameList.Count(); ++j)
                    {
                        if (Convert.ToBoolean(quality[TVQuality.NameList[j]]))
                        {
                            filter.EnableTVQuality.Add(TVQuality.NameList[j]);
                        }
                        else
                        {
                            filter.DisEnableTVQuality.Add(TVQuality.NameList[j]);
                        }
                    }
                    dynamic tv_series = items[i]["tv_series"];
                    filter.TVEnable = Convert.ToBoolean(tv_series["enabled"]);
                    filter.SeasonStart = Convert.ToInt32(tv_series["season_start"]);
                    filter.SeasonEnd = Convert.ToInt32(tv_series["season_end"]);
                    filter.EpisodeStart = Convert.ToInt32(tv_series["episode_start"]);
                    filter.EpisodeEnd = Convert.ToInt32(tv_series["episode_end"]);
                    dynamic check_interval = items[i]["check_interval"];
                    filter.CheckInterval = Convert.ToBoolean(check_interval["enabled"]);
                    filter.UpdateInterval = Convert.ToInt32(check_interval["update_interval"]);
                    dynamic save_as = items[i]["save_as"];
                    filter.IsAuto = Convert.ToBoolean(save_as["enabled"]);
                    // The server's download_dir is passed through HomeDirPath2Text before it is
                    // stored.
                    filter.Dir = HomeDirPath2Text(Convert.ToString(save_as["download_dir"]));
                    data.Add(filter);
                } //for
            } //if
            // The CGI error code is widened to long for the caller, whether or not parsing ran.
            return (long)result.ErrorCode;
        } //RSSFilterList
    }
}
