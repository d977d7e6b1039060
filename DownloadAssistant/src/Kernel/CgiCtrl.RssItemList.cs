/*
 * Fetches the items of one RSS feed from the download-center CGI and, on success, replaces that
 * feed's item list with them, returning the CGI error code either way.
 */
using System;
using System.Windows;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Windows.Forms;
using BaseCGI;
using System.Runtime;

namespace DownloadAssistant.Kernel
{
    public partial class CgiCtrl : BaseCGI.BaseCGI
    {
        /// <summary>
        /// Results come back through data, so callers read ItemList afterwards; on any non-success
        /// code the existing list is left as it was.
        /// </summary>
        public long RSSItemList(ref RSSFeedData data)
        {
            string strPath = "/apps/download-center/btdlm.cgi?act=rss-item-list";
            // Session id and feed id are joined as form-style parameters, for example
            // sid=abc&feed_id=7.
            string strParam = string.Format("sid={0}", SID);
            strParam += string.Format("&feed_id={0}", data.ID);
            BaseCGI.CGIResult cgiResult = Send_Request(this.WebSite, strPath, strParam);
            if (CGIErrorCode.SUCCESS == cgiResult.ErrorCode)
            {
                // Clearing happens only after success, so a failed request never empties the list.
                data.ItemList.Clear();
                var itemList = cgiResult.JsonData["items"];
                for (int i = 0; i < itemList.Count; i++)
                {
                    RSSItem item = new RSSItem();
                    // Id, feed id and age go through Convert.ToInt32, while size is kept as text.
                    item.ID = Convert.ToInt32(itemList[i]["id"]);
                    item.FeedId = Convert.ToInt32(itemList[i]["feed_id"]);
                    item.Title = Convert.ToString(itemList[i]["title"]);
                    item.Link = Convert.ToString(itemList[i]["link"]);
                    item.Size = Convert.ToString(itemList[i]["size"]);
                    item.Age = Convert.ToInt32(itemList[i]["age"]);
                    item.Url = Convert.ToString(itemList[i]["url"]);
                    data.ItemList.Add(item);
                }
            }
            return (long)cgiResult.ErrorCode;
        }
    }
}
