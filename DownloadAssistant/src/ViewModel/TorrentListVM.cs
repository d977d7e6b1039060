/*
 * Holds a list-level snapshot (status counts, total speeds, sort and filter settings, torrent
 * records) for binding. It exposes status buckets whose counts follow the snapshot, and a torrent
 * collection filtered by the selected bucket. UpdateList swaps in a new snapshot, pushes the
 * counts to the buckets, and rebuilds the filtered collection in place. Matching torrents are
 * moved instead of recreated, so their state and selection survive. Commands raised by torrent
 * view models are relayed upward through OnTorrentCommandExecute and OnTrackerCommandExecute.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ASTUIExtendAPI.MVVM;
using System.Collections.ObjectModel;

namespace DownloadAssistant.ViewModel
{
	public class TorrentListVM : ViewModelBase
	{
		#region constructor
		public TorrentListVM(DownloadAssistant.Kernel.TorrentListData data )
		{
			_data = data;
			// The filter starts at ALL. This object is separate from the ALL entry in
			// StatusCollection.
			_curSelStatus = new TorrentStatusVM(TorrentStatusVM.Status.ALL, 0);
			TorrentInfoCollection = new ObservableCollection<TorrenInfoVM>();
			StatusCollection = new ObservableCollection<TorrentStatusVM>();
			// Adds one bucket per enum value below LastStatus, so a bucket's index equals its enum
			// value. The count setters below depend on that.
			for (int i = 0; i < (int)TorrentStatusVM.Status.LastStatus; i++)
			{
				StatusCollection.Add(new TorrentStatusVM(i));
			}
			// _data already points to data here, so the comparison in UpdateList finds no
			// difference; the call is made to fill the counts and the collection.
			UpdateList(data);
		}

		/// <summary>
		/// Uses an empty snapshot and does not call UpdateList, so TorrentInfoCollection starts
		/// empty.
		/// </summary>
		public TorrentListVM()
		{
			_data = new DownloadAssistant.Kernel.TorrentListData();
			_curSelStatus = new TorrentStatusVM(TorrentStatusVM.Status.ALL, 0);
			TorrentInfoCollection = new ObservableCollection<TorrenInfoVM>();
			StatusCollection = new ObservableCollection<TorrentStatusVM>();
			for (int i = 0; i < (int)TorrentStatusVM.Status.LastStatus; i++)
			{
				StatusCollection.Add(new TorrentStatusVM(i));
			}
		}
		#endregion

		#region Torrent Common Param
		DownloadAssistant.Kernel.TorrentListData _data;
		public int Active
		{
			get
			{
				return _data.Active;
			}
			set
			{
				_data.Active = value;
				StatusCollection.ElementAt((int)TorrentStatusVM.Status.Active).Count = value;
				// Inactive is derived as All minus Active. For example, All 10 and Active 3 gives
				// 7. UpdateList replaces _data before calling this setter, so All here is already
				// the new total.
				StatusCollection.ElementAt((int)TorrentStatusVM.Status.Inactive).Count = _data.All - _data.Active;
				OnPropertyChanged("Active");
			}
		}

		public int All
		{
			get
			{
				return _data.All;
			}
			set
			{
				_data.All = value;
				StatusCollection.ElementAt((int)TorrentStatusVM.Status.ALL).Count = value;
				OnPropertyChanged("All");
			}
		}

		public int Completed
		{
			get
			{
				return _data.Completed;
			}
			set
			{
				_data.Completed = value;
				StatusCollection.ElementAt((int)TorrentStatusVM.Status.Complete).Count = value;
				OnPropertyChanged("Completed");
			}
		}

		public int Downloading
		{
			get
			{
				return _data.Downloading;
			}
			set
			{
				_data.Downloading = value;
				StatusCollection.ElementAt((int)TorrentStatusVM.Status.Download).Count = value;
				OnPropertyChanged("Downloading");
			}
		}

		public string TotalSpeed
		{
			get
			{
				// Localized format string; {0} receives the download total and {1} the upload
				// total.
				string str = Utility.LanguageControl.Get_String("str_dtop_txt_dlul");
				return String.Format(str, TotalDownloadSpeed, TotalUploadSpeed);
			}
		}

		public string TotalDownloadSpeed
		{
			get
			{
				if (_data != null)
				{
					return _data.TotalDownloadSpeed;
				}
				else
				{
					return "--";
				}
			}
			set
			{
				_data.TotalDownloadSpeed = value;
				OnPropertyChanged("TotalDownloadSpeed");
			}
		}

		public string TotalUploadSpeed
		{
			get
			{
				if (_data != null)
				{
					return _data.TotalUploadSpeed;
				}
				else
				{
					return "--";
				}
			}
			set
			{
				_data.TotalUploadSpeed = value;
				OnPropertyChanged("TotalUploadSpeed");
			}
		}

		public string Sortby
		{
			get { return _data.Sortby; }
			set
			{
				_data.Sortby = value;
				OnPropertyChanged("Sortby");
			}
		}

		public string Orderby
		{
			get { return _data.Orderby;}
			set
			{
				_data.Orderby = value;
				OnPropertyChanged("Orderby");
			}
		}

		public string Filter
		{
			get { return _data.Filter; }
			set
			{
				_data.Filter = value;
				OnPropertyChanged("Filter");
			}
		}

		public delegate void DelegateTorrentCommandMethod(TorrenInfoVM TorrentInfo, string CmdKey);
		/// <summary>
		/// Called without a null check when a torrent command is relayed, so it must be assigned
		/// before any torrent command runs.
		/// </summary>
		public DelegateTorrentCommandMethod OnTorrentCommandExecute;

		public Func<string, TorrenInfoVM, TrackerDataVM, bool> OnTrackerCommandExecute;
		#endregion Common Param

		TorrentStatusVM _curSelStatus;
		public TorrentStatusVM CurSelStatus
		{
			get
			{
				return _curSelStatus;
			}
			set
			{
				_curSelStatus = value;
				OnPropertyChanged("CurSelStatus");
				// Changing the filter rebuilds the visible collection right away.
				TorrentInfoUpdate();
			}
		}

		TorrenInfoVM _curSelTorrentInfo;
		public TorrenInfoVM CurSelTorrentInfo
		{
			get
			{
				return _curSelTorrentInfo;
			}
			set
			{
				_curSelTorrentInfo = value;
				OnPropertyChanged("CurSelTorrentInfo");

			}
		}

		System.Collections.IList _curSelTorrentInfoList;
		/// <summary>
		/// TorrentInfoUpdate enumerates and clears this list whenever it reorders items, so it must
		/// be set to a list before any reorder happens.
		/// </summary>
		public System.Collections.IList CurSelTorrentInfoList
		{
			get
			{
				return _curSelTorrentInfoList;
			}
			set
			{
				_curSelTorrentInfoList = value;
				OnPropertyChanged("CurSelTorrentInfoList");
			}
		}

		public ObservableCollection<TorrenInfoVM> TorrentInfoCollection { get; set; }
		public ObservableCollection<TorrentStatusVM> StatusCollection { get; set; }

		#region function
		/// <summary>
		/// 값을 갱신합니다.
		/// </summary>
		/// <param name="data">torrent list data</param>
		/// <returns>status count 변경 여부</returns>
		public bool UpdateList( DownloadAssistant.Kernel.TorrentListData data )
		{
			// Compares the four counts before _data is replaced. The caller learns whether any
			// bucket count changed.
			bool bStatusUpdate = false;
			if (_data.Active != data.Active
				|| _data.All != data.All
				|| _data.Completed != data.Completed
				|| _data.Downloading != data.Downloading )					
			{
				bStatusUpdate = true;
			}

			// Must be assigned before the setters below run, because the Active setter reads
			// _data.All.
			_data = data;

			Active = data.Active;
			All = data.All;
			Completed = data.Completed;
			Downloading = data.Downloading;
			TorrentInfoUpdate();
			OnPropertyChanged("");
			return bStatusUpdate;
		}

		public DownloadAssistant.Kernel.TorrentListData GetData()
		{
			// Callers get a copy, so changing it does not touch the bound snapshot.
			return _data.Copy();
		}

		private void TorrentInfoUpdate()
		{							
			if (_data == null || _curSelStatus == null)
			{
				return;
			}
			List<DownloadAssistant.Kernel.TorrenInfo> curInfoList = new List<DownloadAssistant.Kernel.TorrenInfo>();
			// Buckets match exact status strings. For example, "Queued" falls under both Download
			// and Inactive, while "Error" appears only under Inactive. An unmatched StatusType
			// leaves the list empty, so the trim loop at the end empties the collection.
			switch (CurSelStatus.StatusType)
			{
				case (int)TorrentStatusVM.Status.ALL:
					curInfoList.AddRange(_data.TorrentFiles);					
					break;
				case (int)TorrentStatusVM.Status.Download:
					curInfoList.AddRange(_data.TorrentFiles.FindAll(x=>x.Status == "Downloading" || x.Status == "Queued"));					
					break;
				case (int)TorrentStatusVM.Status.Complete:
					curInfoList.AddRange(_data.TorrentFiles.FindAll(x=>x.Status == "Finished" || x.Status == "Seeding"));					
					break;
				case (int)TorrentStatusVM.Status.Active:
					curInfoList.AddRange(_data.TorrentFiles.FindAll(x=>x.Status == "Downloading" || x.Status == "Seeding"));
					break;
				case (int)TorrentStatusVM.Status.Inactive:
					curInfoList.AddRange(_data.TorrentFiles.FindAll(x=>x.Status != "Downloading" && x.Status != "Seeding") );
					break;
			}

			for (int i = 0; i < curInfoList.Count; i++)
			{
				// Torrents are matched by the ID and Type pair, so two records with the same ID
				// but different Types get separate view models.
				var VM = TorrentInfoCollection.FirstOrDefault
					( x => x.ID == curInfoList[i].ID 
						&& x.Type == curInfoList[i].Type
					);
				if (VM != null)
				{										
					// A match at another index is moved to i. For example, [A,B,C] updated to
					// [C,A] moves C from 2 to 0, giving [C,A,B]. A is then already at 1, and B is
					// trimmed afterwards.
					int index = TorrentInfoCollection.IndexOf(VM);
					// Moving an item in a bound list can drop the selection, so the single and
					// multiple selections are saved, cleared, and restored after the move.
					if (index != i)
					{
						var selInfo = CurSelTorrentInfo;
						List<TorrenInfoVM> selInfoList = new List<TorrenInfoVM>();
						foreach (var selElm in CurSelTorrentInfoList)
						{
							selInfoList.Add(selElm as TorrenInfoVM);
						}

						// clear selected item
						CurSelTorrentInfo = null;
						CurSelTorrentInfoList.Clear();

						// change order
						TorrentInfoCollection.Move(index, i);

						// select item
						CurSelTorrentInfo = selInfo;
						foreach (var selInfoElm in selInfoList)
						{
							// Selection is restored through each view model's IsSelected flag
							// rather than by refilling CurSelTorrentInfoList.
							selInfoElm.IsSelected = true;
						}
						VM.UpdateInfo(curInfoList[i]);
					}
					else
					{
						VM.UpdateInfo(curInfoList[i]);
					}
				}
				else
				{					
					// New view models are inserted at i, so the collection order follows the
					// filtered record order.
					TorrenInfoVM newVM = new TorrenInfoVM(curInfoList.ElementAt(i));
					newVM.CommandAction = On_TorrentInfo_Command_Execute;
					newVM.CommandAction_Tracker = On_Tracker_Command_Execute;
					TorrentInfoCollection.Insert(i, newVM);
				}
			}
			// Drops everything past the filtered count. CommandAction is cleared so the removed
			// view model no longer relays torrent commands to this list.
			while (curInfoList.Count < TorrentInfoCollection.Count)
			{
				var VM = TorrentInfoCollection.ElementAt( curInfoList.Count );
				VM.CommandAction = null;
				TorrentInfoCollection.RemoveAt(curInfoList.Count);
			}
		}
		#endregion

		#region Event Handler
		private bool On_TorrentInfo_Command_Execute(string cmdKey, TorrenInfoVM vm )
		{			
			OnTorrentCommandExecute(vm, cmdKey );
			return true;
		}

		private bool On_Tracker_Command_Execute(string cmdKey, TorrenInfoVM torrentInfo, TrackerDataVM vm )
		{
			// Returns false when no handler is assigned, and otherwise the handler's result.
			if( OnTrackerCommandExecute != null)
			{
				return OnTrackerCommandExecute(cmdKey, torrentInfo, vm);
			}
			return false;
		}
		#endregion // Event Handler

		#region debug function
		/// <summary>
		/// Content file path output
		/// </summary>
		public void Debug_PrintTorrentInfoList()
		{
			foreach (var info in _data.TorrentFiles)
			{
				foreach( var content in info.TorrentContent )
				{
					Debug.Write(content.Name + "\n");
				}
			}
		}
		public void Debug_PrintTorrentInfoCollection()
		{
			foreach (var info in TorrentInfoCollection)
			{
				foreach (var content in info.ContentList)
				{
					Debug.Write(content.Name + "\n");
				}
			}
		}
		#endregion // debug function
	}
}
