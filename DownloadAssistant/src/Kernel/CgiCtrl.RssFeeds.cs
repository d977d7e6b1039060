/*
 * Adds, edits and deletes RSS feed subscriptions by sending requests to the download-center CGI
 * endpoint. Each method builds a parameter string that starts with the session id, sends it
 * through Send_Request to WebSite, and returns 0 on success or the numeric CGIErrorCode otherwise.
 */
using System;

namespace DownloadAssistant.Kernel
{
    public partial class CgiCtrl : BaseCGI.BaseCGI
    {
        /// <summary>
        /// Add a new rss subcription.
        /// </summary>
        /// <param name="name">Feed's name.</param>
        /// <param name="url">Feed's url.</param>
        /// <param name="update_interval">Automatic update interval in minutes.</param>
        /// <returns></returns>
        public long RssFeedAdd(string name, string url, int update_interval)
        {
            string act = "/apps/download-center/btdlm.cgi?act=rss-feed-add";
            string param = String.Format("sid={0}", SID);
            // Escaping keeps characters such as & or = inside the feed URL from splitting it into
            // extra request parameters.
            url = Uri.EscapeDataString(url);
            // A null name is sent as an empty title instead of making EscapeDataString throw.
            param += String.Format("&title={0}", Uri.EscapeDataString(name ?? String.Empty));
            param += String.Format("&url={0}", url);
            // The interval is an int in minutes, so it goes into the string unescaped.
            param += String.Format("&update_interval={0}", update_interval);
            BaseCGI.CGIResult result = this.Send_Request(WebSite, act, param);

            // Zero signals success; any other result is the CGIErrorCode cast to long, so callers
            // test for nonzero rather than for a particular code.
            long errcode = 0;
            if (result.ErrorCode != BaseCGI.CGIErrorCode.SUCCESS)
            {
                errcode = (long)result.ErrorCode;
            }
            
            return errcode;
        }

        /// <summary>
        /// Edit a certain rss subscription.
        /// </summary>
        /// <param name="data">Feed's ID, new name, new url and automatic update interval in minutes.</param>
        /// <returns></returns>
        public long RssFeedEdit(RSSFeedData data)
        {
            string act = "/apps/download-center/btdlm.cgi?act=rss-feed-edit";
            string param = String.Format("sid={0}", SID);
            param += String.Format("&id={0}", data.ID);
            // Null Name or Url become empty values, so an edit with missing fields still sends
            // both parameters.
            param += String.Format("&title={0}", Uri.EscapeDataString(data.Name ?? String.Empty));
            param += String.Format("&url={0}", Uri.EscapeDataString(data.Url ?? String.Empty));
            param += String.Format("&update_interval={0}", data.UpdateInterval);
            BaseCGI.CGIResult result = this.Send_Request(WebSite, act, param);

            long errcode = 0;
            if (result.ErrorCode != BaseCGI.CGIErrorCode.SUCCESS)
            {
                errcode = (long)result.ErrorCode;
            }

            return errcode;
        }

        /// <summary>
        /// Delete a certain rss subscription.
        /// </summary>
        /// <param name="feedID">Target feedID.</param>
        /// <returns></returns>
        public long RssFeedDelete(int feedID)
        {
            string act = "/apps/download-center/btdlm.cgi?act=rss-feed-delete";
            string param = String.Format("sid={0}", SID);
            // An int id formats as digits with an optional minus sign, so it needs no escaping.
            param += String.Format("&id={0}", feedID);
            BaseCGI.CGIResult result = this.Send_Request(WebSite, act, param);

            // This is the same success-to-zero mapping used by the add and edit methods.
            long errcode = 0;
            if (result.ErrorCode != BaseCGI.CGIErrorCode.SUCCESS)
            {
                errcode = (long)result.ErrorCode;
            }

            return errcode;
        }
    }
}
