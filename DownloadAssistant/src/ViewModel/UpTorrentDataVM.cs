/*
 * Presents one torrent being added to bindings by wrapping an UpTorrentData. Name, TorrentPath and
 * Size read and write the model, each with its own notification. The other flags, such as
 * add-to-top, default directory, new-data, check, upload-error and admin, live only in this view
 * model. ContentList holds a TorrentContentVM for each entry of a content list and is updated by
 * position. It is filled from the model's Content when the object is built.
 */
using ASTUIExtendAPI.MVVM;
using DownloadAssistant.Kernel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DownloadAssistant.ViewModel
{
    public class UpTorrentDataVM : ViewModelBase
    {
        private UpTorrentData _data;
        private bool _isAddTop;
        private string _defaultDir;
        private bool _isNewData;
        private bool _isAdmin;
        private bool _isCheck;
        private bool _bUpError;
        /// <summary>
        /// ContentList has to exist before UpdateContentList runs, which is why it is created in
        /// the constructor. IsNewData starts true.
        /// </summary>
        public UpTorrentDataVM(UpTorrentData data,bool isAdmin)
        {
            _data = data;
            _isNewData = true;
            _isAdmin = isAdmin;
            ContentList = new ObservableCollection<TorrentContentVM>();
            UpdateContentList(data.Content);
        }

        #region 属性
        public string Name
        {
            get { return _data.Name; }
            set
            {
                _data.Name = value;
                OnPropertyChanged("Name");
            }
        }
        public string TorrentPath
        {
            get { return _data.TorrentPath; }
            set
            {
                _data.TorrentPath = value;
                OnPropertyChanged("TorrentPath");
            }
        }
        public string Size
        {
            get { return _data.Size; }
            set
            {
                _data.Size = value;
                OnPropertyChanged("Size");
            }
        }
        public bool IsAddTop
        {
            get { return _isAddTop; }
            set
            {
                _isAddTop = value;
                OnPropertyChanged("IsAddTop");
            }
        }
        public string DefaultDir
        {
            get { return _defaultDir; }
            set
            {
                _defaultDir = value;
                OnPropertyChanged("DefaultDir");
            }
        }
        public bool IsNewData
        {
            get { return _isNewData; }
            set
            {
                _isNewData = value;
                OnPropertyChanged("IsNewData");
            }
        }
        public bool IsCheck
        {
            get { return _isCheck; }
            set
            {
                _isCheck = value;
                OnPropertyChanged("IsCheck");
            }
        }
        public bool UpError
        {
            get { return _bUpError; }
            set
            {
                _bUpError = value;
                OnPropertyChanged("UpError");
            }
        }
        public bool IsAdmin
        {
            get { return _isAdmin; }
            set
            {
                _isAdmin = value;
                OnPropertyChanged("IsAdmin");
            }
        }
        #endregion

        public ObservableCollection<TorrentContentVM> ContentList { get; set; }

        #region 方法

        /// <summary>
        /// Rows are matched by index, not by key. Extra rows are first cut from the end, then rows
        /// are updated in place and new rows appended. Example: 3 rows and a list of 5 updates rows
        /// 0 to 2 and adds 2 rows. 3 rows and a list of 1 removes index 1 twice and then updates
        /// row 0. A null list throws when Count is read, and _data itself is not replaced here.
        /// </summary>
        public void UpdateContentList(List<TorrentContent> lsContent)
        {
            if (lsContent.Count==0)
            {
                // An empty list clears every row; the trim loop below would reach the same result.
                ContentList.Clear();
            }
            while (lsContent.Count<ContentList.Count)
            {
                ContentList.RemoveAt(lsContent.Count);
            }
            for (int i = 0; i < lsContent.Count; i++)
            {
                // ElementAtOrDefault returns null past the end, which happens only for indices
                // beyond the old row count.
                var content = ContentList.ElementAtOrDefault(i);
                if (content != null)
                {
                    content.UpdateContent(lsContent.ElementAt(i));
                }
                else
                {
                    var newContent=new TorrentContentVM(lsContent.ElementAt(i));
                    ContentList.Add(newContent);
                }
            }
        }
        public UpTorrentData GetData()
        {
            // This returns the object passed to the constructor, since nothing in this class
            // replaces it.
            return _data;
        }
        #endregion
    }
}
