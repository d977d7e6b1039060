/*
 * Turns display strings for size, rate and remaining time into numbers, and asks the device about
 * the download-center app. The three static parsers split on spaces (ETA first on commas), read
 * the leading number, and find the unit by case-insensitive match. Empty or unparseable input
 * gives 0. The two request methods post the inherited SID to WebSite through Send_Request. They
 * fill their ref arguments only on SUCCESS and return the error code as a long.
 */
using System;
using System.Linq;

using BaseCGI;

namespace DownloadAssistant.Kernel
{
    /// <summary>
    /// Contains all cgi based function.
    /// </summary>
    public partial class CgiCtrl : BaseCGI.BaseCGI
    {
        #region Constant string
        private const string PATH_PRIVILEGE = "/portal/apis/appCentral/privilege.cgi";
        private const string PATH_DLC = "/apps/download-center/btdlm.cgi";
        private const string PATH_DLC_BTS = "/apps/download-center/btsearch.cgi";
        private const string PATH_DLC_UP = "/apps/download-center/upload.cgi";
        private const string PATH_FE = "/portal/apis/fileExplorer/fileExplorer.cgi";
        private const string PATH_APPMMAN = "/portal/apis/appCentral/appman.cgi";
        #endregion
        public string UserName
        {
            get;
            set;
        }

        /// <summary>
        /// Calculate size from string to double.
        /// </summary>
        public static double CalculateSize(string size)
        {
            // Null or empty input yields 0 instead of throwing.
            if (size == "" || size == null)
                return 0;
            // A unit's position in this array is its power of 1024, so the order must stay
            // ascending from bytes.
            string[] sizeUnit = new string[]{ "bytes"
                                               , "KB"
                                               , "MB"
                                               , "GB"
                                               , "TB"
                                               , "PB"
                                               , "EB"
                                               , "ZB"
                                               , "YB"};
            // The number and unit are separated by one space. With no space, ElementAtOrDefault(1)
            // gives null, no unit matches, and the result is 0.
            string[] str = size.Split(' ');
            double value = 0;
            try
            {
                value = Convert.ToDouble(str.ElementAtOrDefault(0));
            }
            catch (Exception e)
            {
                return 0;
            }
            string unit = str.ElementAtOrDefault(1);

            // For "2 MB" the index is 2, so the result is 2 * 1024^2 = 2,097,152 bytes.
            int index = sizeUnit.ToList().FindIndex(x => String.Compare(x, unit, true) == 0);
            if (index == -1)
                return 0;

            return value * Math.Pow(1024, index);
        }

        /// <summary>
        /// Calculate Rate to double.
        /// </summary>
        public static double CalculateRate(string rate)
        {
            if (rate == "" || rate == null)
                return 0;
            double byte_per_sec = 0;
            // As with sizes, the position is the power of 1024, so only B/s, KB/s and MB/s are
            // understood. Any other unit returns 0.
            string[] rateUnit = new string[]{ "B/s"
                                               , "KB/s"
                                                , "MB/s"};
            string[] str = rate.Split(' ');
            double value = 0;
            try
            {
                value = Convert.ToDouble(str.ElementAtOrDefault(0));
            }
            catch (Exception e)
            {
                return 0;
            }
            string unit = str.ElementAtOrDefault(1);

            int index = rateUnit.ToList().FindIndex(x => String.Compare(x, unit, true) == 0);
            if (index == -1)
                return 0;

            // For "3 KB/s" the index is 1, giving 3 * 1024 = 3072 bytes per second.
            byte_per_sec = value * Math.Pow(1024, index);
            return byte_per_sec;
        }

        public static double CalculateETA(string ETA)
        {
            // "- -" is treated as no estimate and gives 0 seconds.
            if (ETA == "" || ETA == null || ETA == "- -")
                return 0;
            double seconds = 0;
            // Singular and plural forms sit at scattered positions, so the switch below groups
            // indexes by unit rather than using the position as a scale.
            string[] timeUnit = new string[]{ "seconds"
                                               , "minute"
                                                , "minutes"
                                                , "hours"
                                                , "day"
                                                , "second"
                                                , "hour"
                                                , "days"};
            // Each comma-separated part is one amount and unit. "1 hour, 30 minutes" gives 1 *
            // 3600 + 30 * 60 = 5400 seconds.
            string[] str = ETA.Split(',');
            double value = 0;
            for (int i = 0; i < str.Length; i++)
            {
                // Removing empty entries drops the leading space left after each comma.
                string[] time = str[i].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    value = Convert.ToDouble(time.ElementAtOrDefault(0));
                }
                catch (Exception e)
                {
                    // A non-numeric amount in any part discards the whole ETA, not just that part.
                    return 0;
                }
                int index = timeUnit.ToList().FindIndex(x => String.Compare(x, time[1], true) == 0);
                switch (index)
                {
                    case 4:
                    case 7:
                        seconds = seconds + value * 86400;
                        break;
                    case 3:
                    case 6:
                        seconds = seconds + value * 3600;
                        break;
                    case 2:
                        seconds = seconds + value * 60;
                        break;
                    case 1:
                        seconds = seconds + value * 60;
                        break;
                    case 0:
                    case 5:
                        seconds = seconds + value * 1;
                        break;
                    default:
                        // An unrecognised unit adds nothing, so the other parts still count.
                        seconds = seconds + value * 0;
                        break;
                }
            }

            return seconds;
        }

        /// <summary>
        /// exist and version keep the caller's values unless the request returns SUCCESS.
        /// </summary>
        public long AskAppDCExist(ref bool exist, ref string version)
        {
            string reqPath = PATH_APPMMAN 
                             + "?act=app-info-installed&pkg-name=download-center";
            string reqBody = String.Format("sid={0}", SID);

            CGIResult result = Send_Request(WebSite, reqPath, reqBody, null);
            if (result.ErrorCode == CGIErrorCode.SUCCESS)
            {
                // exist comes from the JSON "enabled" field, so it reports whether the installed
                // app is enabled.
                exist = Convert.ToBoolean(result.JsonData["enabled"]); 
                version = Convert.ToString(result.JsonData["version"]); 
            }                                                                      
            return (long)result.ErrorCode;
        }

        public long CheckAppAccessible(ref bool canAccess)
        {
            string reqPath = PATH_PRIVILEGE 
                             + "?act=chk-app-accessible&app=download-center";
            string reqBody = String.Format("sid={0}", SID);

            CGIResult result = Send_Request(WebSite, reqPath, reqBody, null);
            // canAccess is read from the response's "success" field and stays unchanged on any
            // error code.
            if (result.ErrorCode == CGIErrorCode.SUCCESS)
                canAccess = Convert.ToBoolean(result.JsonData["success"]); 
                                                                           
            return (long)result.ErrorCode;
        }
    }
}
