/*
 * Sends torrent control commands to the download-center CGI on the current site, with the session
 * ID in each POST body. Each method builds its own request and returns the error code of the
 * result as a 64-bit number.
 */
using System;
using System.Windows;

using Utility;
using BaseCGI;

namespace DownloadAssistant.Kernel
{
    public partial class CgiCtrl : BaseCGI.BaseCGI
    {
        /// <summary>
        /// Removal puts both the id and the mode into the POST body next to the session ID, and
        /// writes the mode as its decimal text.
        /// </summary>
        public Int64 TorrentRemove(string torrentID, int mode)
        {
            String target_file = "/apps/download-center/btdlm.cgi?act=torrent-remove";
            String cpostString = "sid=" + this.SID;
            cpostString += "&id=" + torrentID;
            cpostString += "&mode=" + mode;

            BaseCGI.CGIResult tmpResult = this.Send_Request(this.WebSite, target_file, cpostString, null);

            return (long)tmpResult.ErrorCode;
        }

        public Int64 StartTorrent(string torrentID)
        {
            String target_file = "/apps/download-center/btdlm.cgi?act=torrent-start";
            String cpostString = "sid=" + this.SID;
            // Here the id goes into the URL query string rather than the body, so the body carries
            // only the session ID.
            target_file += "&id=" + torrentID;

            BaseCGI.CGIResult tmpResult = this.Send_Request(this.WebSite, target_file, cpostString, null);

            return (long)tmpResult.ErrorCode;
        }

        public Int64 StopTorrent(string torrentID)
        {
            String target_file = "/apps/download-center/btdlm.cgi?act=torrent-stop";
            String cpostString = "sid=" + this.SID;
            target_file += "&id=" + torrentID;

            BaseCGI.CGIResult tmpResult = this.Send_Request(this.WebSite, target_file, cpostString, null);

            return (long)tmpResult.ErrorCode;
        }

        public Int64 QueueMove(string torrentID, string direction)
        {
            string target_file = "/apps/download-center/btdlm.cgi?act=torrent-queue";
            String cpostString = "sid=" + this.SID;
            // The id and the direction are both added to the query string as given, with no check
            // here.
            target_file += "&id=" + torrentID + "&direction=" + direction;

            BaseCGI.CGIResult tmpResult = this.Send_Request(this.WebSite, target_file, cpostString, null);

            return (long)tmpResult.ErrorCode;
        }
    }
}
