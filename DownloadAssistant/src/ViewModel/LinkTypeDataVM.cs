/*
 * Holds the settings of a link dialog as bindable properties. Each setter stores the value and
 * raises PropertyChanged with the property's own name, so bound controls refresh on every
 * assignment, even when the value is unchanged.
 */
using System;
using System.Collections.Generic;
using ASTUIExtendAPI.MVVM;
using DownloadAssistant.Kernel;
using Utility;

namespace DownloadAssistant.ViewModel
{
    public class LinkTypeDataVM : ViewModelBase
	{
		//預設開啟模式
		private int _linkType;
		/// <summary>
		/// Any int is accepted; nothing checks that it matches a LinkDataType member.
		/// </summary>
		public int LinkType
		{
			get { return _linkType; }
			set
			{
				_linkType = value;
				OnPropertyChanged("LinkType");
			}
		}

        //自動下載Enable 
        private bool _autoTorrentEnable;
		public bool AutoTorrentEnable
		{
			get { return _autoTorrentEnable; }
			set
			{
				_autoTorrentEnable = value;
				OnPropertyChanged("AutoTorrentEnable");
			}
		}

        //是否要認證
        private bool _authEnable;
		public bool AuthEnable
		{
			get { return _authEnable; }
			set
			{
				_authEnable = value;
				OnPropertyChanged("AuthEnable");
			}
		}

        //是否要打開新增視窗
        private bool _bShowDialog;
        public bool ShowDialog
        {
            get { return _bShowDialog; }
            set
            {
                _bShowDialog = value;
                OnPropertyChanged("ShowDialog");
            }
        }

		//使用者名稱
		private String _username;
		public String UserName
		{
			get { return _username; }
			set
			{
				_username = value;
				OnPropertyChanged("UserName");
			}
		}
		//密碼
		private String _password;
		public String Password
		{
			get { return _password; }
			set
			{
				_password = value;
				OnPropertyChanged("Password");
			}
		}
        //下載的預設目錄
        private String _defaultDir;
        public String DefaultDir
        {
            get { return _defaultDir; }
            set
            {
                _defaultDir = value;
                OnPropertyChanged("DefaultDir");
            }
        }

        /// <summary>
        /// A plain auto-property, so replacing or editing the list raises no change notification to
        /// bindings.
        /// </summary>
        public List<string> Paths { get; set; }

		/// <summary>
		/// Starts with an empty path list, auto download off and the add dialog enabled; the other
		/// fields keep their default false or null values.
		/// </summary>
		public LinkTypeDataVM()
		{
            Paths = new List<string>();
            _autoTorrentEnable = false;
            _bShowDialog = true;
		}
    }

    /// <summary>
    /// Kind of the links given in the link dialog, stored in LinkTypeDataVM.LinkType.
    /// </summary>
    public enum LinkDataType
    {
        TORRENT,
        URL
    }
}
