/*
 * Wraps one torrent record for data binding. Each property reads and writes straight through to
 * the wrapped record and raises change notifications. Rate, ETA, size and percent strings are also
 * exposed as numbers, parsed on every read. The content and tracker child lists are kept in step
 * with the record by matching items by index and reusing existing child view models. Commands pass
 * a fixed key string plus this instance to the owner's CommandAction. Tracker removal requests
 * from child view models go out through CommandAction_Tracker.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ASTUIExtendAPI.MVVM;
using System.Collections.ObjectModel;

namespace DownloadAssistant.ViewModel
{
	/// <summary>
	/// torrent info
	/// </summary>
	public class TorrenInfoVM : ViewModelBase
	{
		#region torrent info data value

		/// <summary>
		/// The only backing store for the data properties. UpdateInfo swaps it for a new record, so
		/// setters always write into whichever record is current, and GetInfo hands out that same
		/// object.
		/// </summary>
		DownloadAssistant.Kernel.TorrenInfo _info;
		/// <summary>
		/// Kept outside the record, so the selection flag survives UpdateInfo replacing _info.
		/// </summary>
		bool _IsSelected;
		public ObservableCollection<TorrentContentVM> ContentList { get; set; }

		public string Download_Dir
		{
			get { return _info.Download_Dir; }
			set
			{
				_info.Download_Dir = value;
				OnPropertyChanged("Download_Dir");
			}
		}

		public string File_Folder
		{
			get { return _info.File_Folder; }
			set
			{
				_info.File_Folder = value;
				OnPropertyChanged("File_Folder");
			}
		}

		public string Download_Rate
		{
			get { return _info.Download_Rate; }
			set
			{
				_info.Download_Rate = value;
				OnPropertyChanged("Download_Rate");
				// DownloadRateValue is derived from the same string and has no setter, so its
				// change must be raised here.
				OnPropertyChanged("DownloadRateValue");
			}
		}

		public double DownloadRateValue
		{
			get
			{				
				// Parsing is left to CgiCtrl.CalculateRate and is recomputed on every read rather
				// than cached.
				return Kernel.CgiCtrl.CalculateRate(_info.Download_Rate);
			}
		}

		public string Upload_Rate
		{
			get { return _info.Upload_Rate; }
			set
			{
				_info.Upload_Rate = value;
				OnPropertyChanged("Upload_Rate");
				OnPropertyChanged("UploadRateValue");
			}
		}

		public double UploadRateValue
		{
			get
			{
				return Kernel.CgiCtrl.CalculateRate(_info.Upload_Rate);
			}
		}

		public string ETA
		{
			get { return _info.ETA; }
			set
			{
				_info.ETA = value;
				OnPropertyChanged("ETA");
				OnPropertyChanged("ETAValue");
			}
		}

		public double ETAValue
		{
			get
			{
				return Kernel.CgiCtrl.CalculateETA(_info.ETA);
			}
		}

		public string Name
		{
			get
			{
				return _info.Name;
			}
			set
			{
				_info.Name = value;
				OnPropertyChanged("Name");
			}
		}

		public int ID
		{
			get
			{
				return _info.ID;
			}
			set
			{
				_info.ID = value;
				OnPropertyChanged("ID");
			}
		}

		public string Owner
		{
			get { return _info.Owner; }
			set
			{
				_info.Owner = value;
				OnPropertyChanged("Owner");
			}
		}

		public string Percent
		{
			get { return _info.Percent; }
			set
			{
				_info.Percent = value;
				OnPropertyChanged("Percent");
				OnPropertyChanged("PercentValue");
			}
		}

		public double PercentValue
		{
			get
			{
				// Removes every "%" and then parses, so "42.5%" gives 42.5. TryParse leaves dValue
				// at 0 when the text is not a number, so such input reads as 0.
				string strValue = _info.Percent.Replace("%","");
				double dValue = 0;
				double.TryParse(strValue, out dValue);
				return dValue;
			}
		}

		public int Position
		{
			get
			{
				return _info.Position;
			}
			set
			{
				_info.Position = value;
				OnPropertyChanged("Position");
			}
		}

		public double Share_Ratio
		{
			get
			{
				return _info.Share_Ratio;
			}
			set
			{
				_info.Share_Ratio = value;
				OnPropertyChanged("Share_Ratio");
			}
		}

		public string Size
		{
			get
			{
				return _info.Size;
			}
			set
			{
				_info.Size = value;
				OnPropertyChanged("Size");
				OnPropertyChanged("SizeValue");
			}
		}

		public double SizeValue
		{
			get
			{
				return Kernel.CgiCtrl.CalculateSize(_info.Size);
			}			
		}

		public string Status
		{
			get { return _info.Status; }
			set
			{
				_info.Status = value;
				OnPropertyChanged("Status");
				// ErrorCode's getter depends on Status, so a status change must also refresh
				// ErrorCode.
				OnPropertyChanged("ErrorCode");
			}
		}

		public int ErrorCode
		{
			get
			{
				// The stored code is reported only while Status is exactly "Error"
				// (case-sensitive). For example, Status "Stopped" with a stored code of 5 reads 0.
				// The setter still stores the value whatever the status is.
				if (_info.Status != "Error")
				{
					return 0;
				}
				else
				{
					return _info.ErrorCode;
				}
			}
			set
			{
				_info.ErrorCode = value;
				OnPropertyChanged("ErrorCode");
			}
		}

		public string Type
		{
			get { return _info.Type; }
			set
			{
				_info.Type = value;
				OnPropertyChanged("Type");
			}
		}

		public string StrID
		{
			get
			{
				return _info.StrID;
			}
			set
			{
				_info.StrID = value;
				OnPropertyChanged("StrID");
			}
		}

		public string CreateDate
		{
			get
			{
				return _info.CreateDate;
			}
			set
			{
				_info.CreateDate = value;
				OnPropertyChanged("CreateDate");
			}
		}

		public string TimeElapsed
		{
			get
			{
				return _info.TimeElapsed;
			}
			set
			{
				_info.TimeElapsed = value;
				OnPropertyChanged("TimeElapsed");
			}
		}

		public string RemainingTime
		{
			get
			{
				return _info.RemainingTime;
			}
			set
			{
				_info.RemainingTime = value;
				OnPropertyChanged("RemainingTime");
			}
		}

		public string Downloaded
		{
			get { return _info.Downloaded; }
			set
			{
				_info.Downloaded = value;
				OnPropertyChanged("Downloaded");
			}
		}

		public string Uploaded
		{
			get { return _info.Uploaded; }
			set
			{
				_info.Uploaded = value;
				OnPropertyChanged("Uploaded");
			}
		}

		public int Seeds
		{
			get { return _info.Seeds; }
			set
			{
				_info.Seeds = value;
				OnPropertyChanged("Seeds");
			}
		}

		public int Peers
		{
			get { return _info.Peers; }
			set
			{
				_info.Peers = value;
				OnPropertyChanged("Peers");
			}
		}

		public string DownloadSpeed
		{
			get { return _info.DownloadSpeed; }
			set
			{
				_info.DownloadSpeed = value;
				OnPropertyChanged("DownloadSpeed");				
			}
		}

		public string UploadedSpeed
		{
			get { return _info.UploadedSpeed; }
			set
			{
				_info.UploadedSpeed = value;
				OnPropertyChanged("UploadedSpeed");				
			}
		}

		public bool IsSelected
		{
			get
			{
				return _IsSelected;
			}
			set
			{
				// There is no equality check, so every assignment raises a notification, even when
				// the value is unchanged.
				_IsSelected = value;
				OnPropertyChanged("IsSelected");
			}
		}

		#endregion // torrent info data value


		public long CompleteTimeValue
		{
			get
			{
				return _info.Complete_Time;
			}
			set
			{
				_info.Complete_Time = value;
				OnPropertyChanged("CompleteTimeValue");
				OnPropertyChanged("CompleteTimeString");
			}
		}

		public string CompleteTimeString
		{
			get
			{
				// A Complete_Time of 0 means no completion time, and it is shown as an empty
				// string.
				if (_info.Complete_Time == 0)
				{
					return "";
				}
                // The local zone's whole offset on the completion date is applied, minutes and
                // daylight saving included.
                // Complete_Time counts seconds from 1970-01-01 UTC; for example 86400 with an
                // offset of +9 hours gives 1970-01-02 09:00:00.
                var completeTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(_info.Complete_Time).ToLocalTime();                
				// Formatted with the current culture's default date and time pattern.
				return completeTime.ToString();
			}
		}

		public int QueuePositionActiveValue
		{
			get
			{
				return _info.QueuePosition_Active;
			}
			set
			{
				_info.QueuePosition_Active = value;
				OnPropertyChanged("QueuePositionActiveValue");
				OnPropertyChanged("QueuePosition");
			}
		}

		public string QueuePosition
		{
			get
			{
				// -1 marks an inactive queue position and is shown as empty; any other value is
				// shown as its decimal text.
				if (_info.QueuePosition_Active == -1)
				{
					return "";
				}
				return _info.QueuePosition_Active.ToString();
			}
		}

		public string TorrentPath
		{
			get
			{
				// Null is turned into "" only on read; the setter stores null as given.
				if( _info.Torrent_Path == null )
				{
					return "";
				}
				return _info.Torrent_Path;
			}
			set
			{
				_info.Torrent_Path = value;
				OnPropertyChanged("TorrentPath");
			}
		}

		public string TorrentFile
		{
			get
			{
				if (_info.TorrentFile == null)
				{
					return "";
				}
				return _info.TorrentFile;
			}
			set
			{
				_info.TorrentFile = value;
				OnPropertyChanged("TorrentFile");
			}
		}

		public ObservableCollection<TrackerDataVM> TrackerList { get; set; }

		/// <summary>
		/// Assigned by the owning list. While it is null, the torrent commands do nothing.
		/// </summary>
		public Func<string, TorrenInfoVM, bool> CommandAction { get; set; }
		public Func<string, TorrenInfoVM, TrackerDataVM, bool> CommandAction_Tracker { get; set; }

		#region Torrent Command
		/// <summary>
		/// Each key's value equals its own name. The key is the only thing that tells the
		/// CommandAction handler which command fired.
		/// </summary>
		public const string CmdKey_Torrent_Remove = "CmdKey_Torrent_Remove";
		public const string CmdKey_Torrent_Start = "CmdKey_Torrent_Start";
		public const string CmdKey_Torrent_Stop = "CmdKey_Torrent_Stop";
		public const string CmdKey_Torrent_MoveUp = "CmdKey_Torrent_MoveUp";
		public const string CmdKey_Torrent_MoveDown = "CmdKey_Torrent_MoveDown";
		public const string CmdKey_Torrent_Edit = "CmdKey_Torrent_Edit";
		public const string CmdKey_Torrent_Original_File_Download = "CmdKey_Torrent_Original_File_Download";
		public const string CmdKey_Torrent_Add_Tracker = "CmdKey_Torrent_Add_Tracker";

		private ASTUIExtendAPI.MVVM.CommandBase _cmdTorrentRemove;
		public ASTUIExtendAPI.MVVM.CommandBase CmdTorrentRemove
		{
			get
			{
				// Built on the first read and reused afterwards. The command parameter is ignored;
				// only the fixed key is sent.
				return _cmdTorrentRemove ?? (_cmdTorrentRemove = new ASTUIExtendAPI.MVVM.CommandBase
					(param =>
					{
						_Command_Execute(CmdKey_Torrent_Remove);
					}
					));
			}
		}

		private ASTUIExtendAPI.MVVM.CommandBase _cmdTorrentStart;
		public ASTUIExtendAPI.MVVM.CommandBase CmdTorrentStart
		{
			get
			{
				return _cmdTorrentStart ?? (_cmdTorrentStart = new ASTUIExtendAPI.MVVM.CommandBase
					(param =>
					{
						_Command_Execute(CmdKey_Torrent_Start);
					}
					));
			}
		}

		private ASTUIExtendAPI.MVVM.CommandBase _cmdTorrentStop;
		public ASTUIExtendAPI.MVVM.CommandBase CmdTorrentStop
		{
			get
			{
				return _cmdTorrentStop ?? (_cmdTorrentStop = new ASTUIExtendAPI.MVVM.CommandBase
					(param =>
					{
						_Command_Execute(CmdKey_Torrent_Stop);
					}
					));
			}
		}

		private ASTUIExtendAPI.MVVM.CommandBase _cmdTorrentMoveUp;
		public ASTUIExtendAPI.MVVM.CommandBase CmdTorrentMoveUp
		{
			get
			{
				return _cmdTorrentMoveUp ?? (_cmdTorrentMoveUp = new ASTUIExtendAPI.MVVM.CommandBase
					(param =>
					{
						_Command_Execute(CmdKey_Torrent_MoveUp);
					}
					));
			}
		}

		private ASTUIExtendAPI.MVVM.CommandBase _cmdTorrentMoveDown;
		public ASTUIExtendAPI.MVVM.CommandBase CmdTorrentMoveDown
		{
			get
			{
				return _cmdTorrentMoveDown ?? (_cmdTorrentMoveDown = new ASTUIExtendAPI.MVVM.CommandBase
					(param =>
					{
						_Command_Execute(CmdKey_Torrent_MoveDown);
					}
					));
			}
		}

		private ASTUIExtendAPI.MVVM.CommandBase _cmdTorrentEdit;
		public ASTUIExtendAPI.MVVM.CommandBase CmdTorrentEdit
		{
			get
			{
				return _cmdTorrentEdit ?? (_cmdTorrentEdit = new ASTUIExtendAPI.MVVM.CommandBase
					(param =>
					{
						_Command_Execute(CmdKey_Torrent_Edit);
					}
					));
			}
		}

		private ASTUIExtendAPI.MVVM.CommandBase _cmdTorrentOriginalFileDownload;
		public ASTUIExtendAPI.MVVM.CommandBase CmdTorrentOriginalFileDownload
		{
			get
			{
				return _cmdTorrentOriginalFileDownload ?? (_cmdTorrentOriginalFileDownload = new ASTUIExtendAPI.MVVM.CommandBase
					( x => _Command_Execute(CmdKey_Torrent_Original_File_Download)
					));
			}
		}

		private ASTUIExtendAPI.MVVM.CommandBase _cmdTorrentAddTracker;
		public ASTUIExtendAPI.MVVM.CommandBase CmdTorrentAddTracker
		{
			get
			{
				return _cmdTorrentAddTracker ?? (_cmdTorrentAddTracker = new ASTUIExtendAPI.MVVM.CommandBase
					(x => _Command_Execute(CmdKey_Torrent_Add_Tracker)
					));
			}
		}
		#endregion // Torrent Command

		#region Torrent Constructor
		/// <summary>
		/// The collections must exist before the Update calls, because those calls read and modify
		/// them. info.TorrentContent and info.TrackerList must be non-null, since their Count is
		/// read.
		/// </summary>
		public TorrenInfoVM(DownloadAssistant.Kernel.TorrenInfo info)
		{
			_info = info;
			ContentList = new ObservableCollection<TorrentContentVM>();
			TrackerList = new ObservableCollection<TrackerDataVM>();
			UpdateContentList(info.TorrentContent);
			UpdateTrackerList(info.TrackerList);
		}
		#endregion

		#region Torrent Command Excute
		/// <summary>
		/// Sends the key and this instance to the owner. The delegate's bool result is discarded.
		/// </summary>
		private void _Command_Execute(string cmdKey)
		{
			if (CommandAction != null)
			{
				CommandAction(cmdKey, this);
			}
		}

		/// <summary>
		/// Only "CmdKey_Remove" is passed upward, with this torrent added as context; other keys
		/// are dropped. It returns true to the child in every case.
		/// </summary>
		private bool On_Tracker_CommandExecute(string cmdKey, TrackerDataVM vm)
		{
			switch(cmdKey)
			{
				case "CmdKey_Remove":
					if (CommandAction_Tracker != null)
					{
						CommandAction_Tracker(cmdKey, this, vm);
					}
					break;
			}
			return true;
		}
		#endregion // Torrent Command Excute

		/// <summary>
		/// Reconciles by position: surplus items are trimmed from the tail, items at shared indices
		/// are updated in place, and missing ones are appended. For example, 5 existing and 3
		/// incoming removes indices 3 and 4 and updates 0–2. With 2 existing and 4 incoming, it
		/// updates 0–1 and adds 2–3.
		/// </summary>
		public void UpdateContentList(List<DownloadAssistant.Kernel.TorrentContent> lsContent)
		{
			if (lsContent.Count == 0)
			{
				// Empties the collection in one call. The loop below would otherwise remove the
				// items one at a time.
				ContentList.Clear();
			}
			while (lsContent.Count < ContentList.Count)
			{
				// Always removes the first surplus index, lsContent.Count, until the two counts
				// match.
				ContentList.RemoveAt(lsContent.Count);
			}
			for (int i = 0; i < lsContent.Count; i++)
			{				
				// After trimming, any index past the end gives null, which marks that position as
				// new.
				TorrentContentVM vm = ContentList.ElementAtOrDefault(i);
				if (vm != null)
				{
					vm.UpdateContent(lsContent.ElementAt(i));
				}
				else
				{
					TorrentContentVM nVM = new TorrentContentVM(lsContent.ElementAt(i));
					ContentList.Add(nVM);
				}
			}
		}

		public void UpdateTrackerList(List<DownloadAssistant.Kernel.TrackerData> lsTracker)
		{
			if (lsTracker.Count == 0)
			{
				TrackerList.Clear();
			}
			while (lsTracker.Count < TrackerList.Count)
			{
				TrackerList.RemoveAt(lsTracker.Count);
			}
			for (int i = 0; i < lsTracker.Count; i++)
			{
				TrackerDataVM vm = TrackerList.ElementAtOrDefault(i);
				if (vm != null)
				{
					vm.UpdateData(lsTracker.ElementAt(i));
				}
				else
				{
					TrackerDataVM nVM = new TrackerDataVM(lsTracker.ElementAt(i));
					// Subscribed only when the child is created; reused children keep their
					// existing subscription, so each child forwards through this method once.
					nVM.CommandAction += On_Tracker_CommandExecute;
					TrackerList.Add(nVM);
				}
			}
		}

		public void UpdateInfo(DownloadAssistant.Kernel.TorrenInfo info)
		{			
			// The child lists are refreshed before the record is swapped. The empty property name
			// then signals that all properties changed, because the new record changes their
			// values without passing through the setters.
			UpdateContentList(info.TorrentContent);
			UpdateTrackerList(info.TrackerList);
			_info = info;			
			OnPropertyChanged("");			
		}

		/// <summary>
		/// Returns the live record, not a copy. Changes made through it raise no notifications.
		/// </summary>
		public DownloadAssistant.Kernel.TorrenInfo GetInfo()
		{			
			return _info;
		}

		public override string ToString()
		{
			return Name;
		}

		#region Debug Function
		/// <summary>
		/// Prints the record's content names, for comparison with Debug_PrintContentCollection,
		/// which prints the bound view-model names.
		/// </summary>
		public void Debug_PrintContentList()
		{
			foreach (var elm in _info.TorrentContent)
			{
				Debug.Write(elm.Name + "\n");
			}
		}

		public void Debug_PrintContentCollection()
		{
			foreach (var elm in ContentList)
			{
				Debug.Write(elm.Name + "\n");
			}
		}
		#endregion
	}
}
