using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using BaseCGI;

namespace DownloadAssistant.Kernel
{
    public partial class CgiCtrl : BaseCGI.BaseCGI
    {
        public long GetSearchSiteList(ref List<SearchSiteData> sites)
        {
           
            const string strCGIPath = @"/apps/download-center/btsearch.cgi?act=torrent-search-site-list";
            string strCmd = string.Format("sid={0}", SID);
#if DbgTag
            CMN.LogDebug("GetSearchSiteList  WebSite:" + WebSite + " CGIPath:" + strCGIPath);
#endif
            var result = Send_Request(WebSite, strCGIPath, strCmd, null);

            if (result.ErrorCode == CGIErrorCode.SUCCESS)
            {

                dynamic items = result.JsonData["items"];
                for (int i = 0; i < items.Count; ++i)
                {
                    var searchSiteData = new SearchSiteData();

                    searchSiteData.Enable = Convert.ToBoolean(items[i]["enable"]);
                    searchSiteData.NewEnableState = searchSiteData.Enable;
                    searchSiteData.Name = Convert.ToString(items[i]["name"]);
                    searchSiteData.Url = Convert.ToString(items[i]["url"]);
                    searchSiteData.Version = Convert.ToString(items[i]["version"]);
                    searchSiteData.Account_Support = Convert.ToBoolean(items[i]["account_support"]);
                    searchSiteData.Custom = Convert.ToBoolean(items[i]["custom"]);

                    sites.Add(searchSiteData);
                }
            }

            return (long) result.ErrorCode;
        }
    }
}
