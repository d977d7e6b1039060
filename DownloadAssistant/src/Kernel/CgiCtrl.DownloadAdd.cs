/*
 * Submits a download task to the download-center CGI. When a selection dialog is requested, it
 * turns the returned torrent list into UpTorrentData entries in the caller's list. The request
 * body is built as one query string, which is reused for a resend without the dialog when a
 * torrent comes back with no file list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ASTComAPI;
using BaseCGI;
using Utility;

namespace DownloadAssistant.Kernel
{
	public partial class CgiCtrl : BaseCGI.BaseCGI
	{
		/// <summary>
		/// Returns the CGI error code as a long. datas is only appended to, never cleared, and only
		/// on success with bShowDialog true.
		/// </summary>
		public long DownloadAdd(string url, string saveDir, bool bAuth, string account, string password, bool autoTorrent, bool bShowDialog, ref List<UpTorrentData> datas)
		{
			string cgiName = "/apps/download-center/btdlm.cgi?act=download-add";
			string str = string.Format("sid={0}", SID);			
			// Escaping keeps any & or = inside the URL from splitting the request body into extra
			// fields.
			url = Uri.EscapeDataString(url);
			str += string.Format("&url={0}", url);
			str += string.Format("&save_to={0}", HomeDirText2Path(saveDir));

			str += string.Format("&auth_enabled={0}", bAuth.ToString().ToLower());
			str += string.Format("&auth_account={0}", Uri.EscapeDataString(account ?? String.Empty));
			str += string.Format("&auth_password={0}", Uri.EscapeDataString(password ?? String.Empty));
			str += string.Format("&auto_torrent_enabled={0}", autoTorrent.ToString().ToLower());
			// Unlike the other flags, this value is not lowercased, so it goes out as "True" or
			// "False". The Replace below depends on matching that exact text.
			str += string.Format("&show_dialog_enabled={0}", bShowDialog);
			CGIResult cgiResult = Send_Request(WebSite, cgiName, str);

			if (cgiResult.ErrorCode == CGIErrorCode.SUCCESS)
			{
				//--- 要跳出一个對話刊，让使用者选择下载内容
				if (bShowDialog)
				{
					var TorrentList = cgiResult.JsonData["torrent_list"];
					for (int i = 0; i < TorrentList.Count; i++)
					{
						UpTorrentData data = new UpTorrentData();
						data.Name = Convert.ToString(TorrentList[i]["name"]);
						data.Size = Convert.ToString(TorrentList[i]["total_size"]);
						data.TorrentPath = Convert.ToString(TorrentList[i]["torrent"]);

						data.Content.Clear();
						var FilesList = TorrentList[i]["files"];
						if (FilesList == null)
						{
							// Resends the same request with the dialog flag set to False and
							// returns that second code. Entries already added to datas for earlier
							// torrents stay there.
							str = str.Replace(string.Format("&show_dialog_enabled={0}", bShowDialog), string.Format("&show_dialog_enabled={0}", false.ToString()));
							cgiResult = Send_Request(WebSite, cgiName, str);
							return (long)cgiResult.ErrorCode;
						}

						int nIndex = 0;
						while (nIndex < FilesList.Count)
						{
							TorrentContent content = new TorrentContent();
							content.FileId = Convert.ToInt32(FilesList[nIndex]["file_id"]);
							content.Name = Convert.ToString(FilesList[nIndex]["file_name"]);
							content.LongSize = Convert.ToInt64(FilesList[nIndex]["file_isize"]);
							content.FileSize = Convert.ToString(FilesList[nIndex]["file_size"]);
							// Every file starts out marked as wanted.
							content.FileWanted = true;
							data.Content.Add(content);
							nIndex++;
						}

						datas.Add(data);
					}
				}
			}

			return (long)cgiResult.ErrorCode;
		}
	}
}
