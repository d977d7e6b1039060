/*
 * Sends requests to the download-center CGI endpoints to delete, add and edit RSS filter rules,
 * and to read the torrent search index. Each method builds a form-style query string that starts
 * with the session ID from this.SID, sends it with Send_Request to WebSite, and returns the
 * result's error code as a 64-bit integer. Add and edit serialize the same RSSFilterData fields,
 * and edit also sends the rule ID. The search-index method copies the JSON "items" array into the
 * caller's list.
 */
using DownloadAssistant.Kernel;
using System;
using System.Dynamic;
using BaseCGI;
using Utility;
using System.Collections.Generic;
using System.Linq;
namespace DownloadAssistant.Kernel
{
    public partial class CgiCtrl : BaseCGI.BaseCGI
    {
        //刪除規則
        public Int64 RSSFilterDelete(int filterID)
        {
            string strDest = "/apps/download-center/btdlm.cgi?act=rss-filter-delete";
            // The delete request carries only the session ID and the rule ID, so the server
            // identifies the rule by filterID alone.
            string strReqData = String.Format("sid={0}", this.SID);
            strReqData += String.Format("&id={0}", filterID);

            var result = Send_Request(WebSite, strDest, strReqData);

            Int64 iRet = 0;

            // The switch has only a default branch, so every code, success included, is cast and
            // returned unchanged for the caller to interpret.
            switch (result.ErrorCode)
            {
                default:
                    iRet = (Int64)result.ErrorCode;
                    break;
            }

            return iRet;
        }
        //新增規則
        public Int64 RSSFilterAdd(RSSFilterData data)
        {
            string strDest = "/apps/download-center/btdlm.cgi?act=rss-filter-add";
            string strReqData = String.Format("sid={0}", this.SID);
            // feed_id ties the new rule to an existing feed, and each remaining field of data
            // becomes one name=value pair in the order written.
            strReqData += String.Format("&feed_id={0}", data.FeedID);
            strReqData += String.Format("&name={0}", data.Name);
            strReqData += String.Format("&include={0}", data.Include);
            strReqData += String.Format("&exclude={0}", data.Exclude);
            strReqData += String.Format("&time-limit={0}", data.TimeLimit);
            strReqData += String.Format("&tv_series_enabled={0}", data.TVEnable);
            strReqData += String.Format("&season_start={0}", data.SeasonStart);
            strReqData += String.Format("&season_end={0}", data.SeasonEnd);
            strReqData += String.Format("&episode_start={0}", data.EpisodeStart);
            strReqData += String.Format("&episode_end={0}", data.EpisodeEnd);
            strReqData += String.Format("&update_interval_enabled={0}", data.CheckInterval);
            strReqData += String.Format("&update_interval={0}", data.UpdateInterval);
            strReqData += String.Format("&season_end={0}", data.SeasonEnd);
            strReqData += String.Format("&save_as_enabled={0}", data.IsAuto);
            // The directory text in data.Dir goes through HomeDirText2Path before it is sent as
            // save_as, so the server receives the converted path rather than the display text.
            strReqData += String.Format("&save_as={0}", HomeDirText2Path(data.Dir));
            // A flag is sent for every name in TVQuality.NameList, not only the enabled ones. A
            // name counts as enabled when IndexOf finds it in data.EnableTVQuality. For example,
            // with names A and B where only B is found, the query ends "&A=false&B=true".
            for (int i = 0; i < TVQuality.NameList.Count(); i++)
            {
                //启用为true
                if (data.EnableTVQuality.IndexOf(TVQuality.NameList[i]) < 0)
                {
                    strReqData += String.Format("&{0}=false", TVQuality.NameList[i]);
                }
                else
                {
                    strReqData += String.Format("&{0}=true", TVQuality.NameList[i]);
                }
            }
            // Nothing is read from the response body; only its error code is used.
            var result = Send_Request(WebSite, strDest, strReqData);

            Int64 iRet = 0;
            switch (result.ErrorCode)
            {
                default:
                    iRet = (Int64)result.ErrorCode;
                    break;
            }
            return iRet;
        }
        //編輯規則,  data.ID=rule id
        public Int64 RSSFilterEdit(RSSFilterData data)
        {
            string strDest = "/apps/download-center/btdlm.cgi?act=rss-filter-edit";
            string strReqData = String.Format("sid={0}", this.SID);
            // The id parameter selects which existing rule is replaced. All other parameters match
            // those sent by RSSFilterAdd, so the two must be changed together.
            strReqData += String.Format("&id={0}", data.ID);
            strReqData += String.Format("&feed_id={0}", data.FeedID);
            strReqData += String.Format("&name={0}", data.Name);
            strReqData += String.Format("&include={0}", data.Include);
            strReqData += String.Format("&exclude={0}", data.Exclude);
            strReqData += String.Format("&time-limit={0}", data.TimeLimit);
            strReqData += String.Format("&tv_series_enabled={0}", data.TVEnable);
            strReqData += String.Format("&season_start={0}", data.SeasonStart);
            strReqData += String.Format("&season_end={0}", data.SeasonEnd);
            strReqData += String.Format("&episode_start={0}", data.EpisodeStart);
            strReqData += String.Format("&episode_end={0}", data.EpisodeEnd);
            strReqData += String.Format("&update_interval_enabled={0}", data.CheckInterval);
            strReqData += String.Format("&update_interval={0}", data.UpdateInterval);
            strReqData += String.Format("&season_end={0}", data.SeasonEnd);
            strReqData += String.Format("&save_as_enabled={0}", data.IsAuto);
            strReqData += String.Format("&save_as={0}", HomeDirText2Path(data.Dir ));
            // As in add, every quality name is sent explicitly, so the edited rule's quality flags
            // are fully overwritten.
            for (int i = 0; i < TVQuality.NameList.Count(); i++)
            {
                //启用为true
                if (data.EnableTVQuality.IndexOf(TVQuality.NameList[i]) < 0)
                {
                    strReqData += String.Format("&{0}=false", TVQuality.NameList[i]);
                }
                else
                {
                    strReqData += String.Format("&{0}=true", TVQuality.NameList[i]);
                }
            }

            var result = Send_Request(WebSite, strDest, strReqData);

            Int64 iRet = 0;
            switch (result.ErrorCode)
            {
                default:
                    iRet = (Int64)result.ErrorCode;
                    break;
            }
            return iRet;
            
        }

        /// <summary>
        /// lsItem is cleared and refilled only on SUCCESS; on any other code it is returned
        /// untouched, still holding the previous items.
        /// </summary>
        public long GetSearchTorrentResponseIndex(ref List<TorrentSearchData> lsItem)
        {
            string strDest = "/apps/download-center/btsearch.cgi?act=torrent-search-index";
            string strReqData = String.Format("sid={0}", this.SID );

            var result = Send_Request(WebSite, strDest, strReqData);
            switch (result.ErrorCode)
            {
                case BaseCGI.CGIErrorCode.SUCCESS:
                {
                    lsItem.Clear();

                    // items is accessed dynamically, so its shape is only checked at run time when
                    // each element's fields are read.
                    dynamic items = result.JsonData["items"];

                    int i = 0;
                    // Items are appended in the order the server returns them. An empty array
                    // leaves lsItem empty, because it was cleared above.
                    while (i < items.Count)
                    {
                        TorrentSearchData sData = new TorrentSearchData();
                        // Each field is converted with Convert, mapping finish, query, search_id
                        // and total into Finished, QuryName, SearchID and Total.
                        sData.Finished = Convert.ToBoolean(items[i]["finish"]);
                        sData.QuryName = Convert.ToString(items[i]["query"]);
                        sData.SearchID = Convert.ToInt32(items[i]["search_id"]);
                        sData.Total = Convert.ToInt32(items[i]["total"]);

                        lsItem.Add(sData);
                        i++;
                    }
                    break;
                }
                default:
                    break;
            }

            // The error code is returned on every path, so callers should compare it with SUCCESS
            // before relying on lsItem.
            return (Int64)result.ErrorCode;
        }
    }
}
