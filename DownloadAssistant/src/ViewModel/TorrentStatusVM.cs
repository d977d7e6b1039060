/*
 * A bindable status bucket that holds a numeric status type and a torrent count, plus constants
 * for the status strings used by the views.
 */
using System;
using System.Windows;
using ASTUIExtendAPI.MVVM;

namespace DownloadAssistant.ViewModel
{
    public class TorrentStatusVM : ViewModelBase
    {
		#region Torrent Status
		public const String TORRENT_DOWNLOADING = "Downloading";
		public const String TORRENT_SEEDING = "Seeding";
		public const String TORRENT_PAUSE = "Stopped";
		public const String TORRENT_STOP = "Stop";
		public const String TORRENT_COMPELETED = "Finished";
		public const String TORRENT_ERROR = "Error";
		public const String TORRENT_WAITING = "Waiting";
		public const String TORRENT_QUEUE = "Queued";
		#endregion

		/// <summary>
		/// The values double as indices into StatusCollection. LastStatus is a bound used when
		/// counting buckets, not a bucket of its own.
		/// </summary>
		public enum Status { ALL = 0, Download = 1, Complete = 2, Active = 3, Inactive = 4,LastStatus = 5}

		private int _statusType;
		public int StatusType
		{
			get
			{
				return _statusType;
			}
			set
			{
				_statusType = value;
				OnPropertyChanged("StatusType");
			}
		}

		private int _count;
		public int Count
		{
			get
			{
				return _count;
			}
			set
			{
				_count = value;
				OnPropertyChanged("Count");
			}
		}
		

		public TorrentStatusVM(TorrentStatusVM.Status status, int count = 0)
		{
			_statusType = (int)status;
			_count = count;
		}

		/// <summary>
		/// Takes a raw number, as in TorrentListVM's construction loop, with no range check.
		/// </summary>
		public TorrentStatusVM(int statusNum, int count = 0)
		{
			_statusType = statusNum;
			_count = count;
		}		
    }
}
