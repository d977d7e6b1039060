using System;
using System.Collections.Generic;
using System.Linq;

namespace DownloadAssistant.Kernel
{
    public partial class CgiCtrl : BaseCGI.BaseCGI
    {
        /// <summary>
        /// Adds the torrent uploaded or linked earlier (data.TorrentPath) with the files whose
        /// FileWanted is set, into saveDir, at the top of the queue when addTop.
        /// </summary>
        public long AddTorrent(string saveDir, bool addTop, UpTorrentData data)
        {
            string act = PATH_DLC + "?act=torrent-add";
            string param = String.Format("sid={0}", SID);
            param += String.Format("&torrent={0}", Uri.EscapeDataString(data.TorrentPath ?? String.Empty));
            param += String.Format("&download_dir={0}", Uri.EscapeDataString(HomeDirText2Path(saveDir ?? String.Empty)));
            param += String.Format("&add_top={0}", addTop ? "true" : "false");
            param += String.Format("&files={0}", WantedFileIds(data.Content));

            BaseCGI.CGIResult result = Send_Request(WebSite, act, param);
            return (long)result.ErrorCode;
        }

        /// <summary>
        /// Sends the task's wanted files.
        /// </summary>
        public long TorrentSet(TorrenInfo info)
        {
            string act = PATH_DLC + "?act=torrent-set";
            string param = String.Format("sid={0}", SID);
            param += String.Format("&id={0}", info.ID);
            param += String.Format("&files={0}", WantedFileIds(info.TorrentContent));

            BaseCGI.CGIResult result = Send_Request(WebSite, act, param);
            return (long)result.ErrorCode;
        }

        /// <summary>
        /// Comma list of the FileId of each wanted file.
        /// </summary>
        private static string WantedFileIds(List<TorrentContent> content)
        {
            return String.Join(",", content.Where(x => x.FileWanted).Select(x => x.FileId));
        }
    }
}
