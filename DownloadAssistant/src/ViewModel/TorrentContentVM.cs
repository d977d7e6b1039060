/*
 * Wraps one file entry of a torrent for binding, with each property writing through to the held
 * TorrentContent and raising its own notification. UpdateContent refreshes by copying a new
 * snapshot's values into that same held object rather than replacing it. As a result, GetContent
 * keeps returning the original instance, which now holds the latest values.
 */
using ASTUIExtendAPI.MVVM;
using DownloadAssistant.Kernel;

namespace DownloadAssistant.ViewModel
{
    public class TorrentContentVM : ViewModelBase
    {
        /// <summary>
        /// Set once in the constructor and never replaced; every update mutates this object.
        /// </summary>
        private TorrentContent _content;
        public TorrentContentVM(TorrentContent content)
        {
            _content = content;
        }

        public int FileID
        {
            get { return _content.FileId; }
            set
            {
                _content.FileId = value;
                OnPropertyChanged("FileID");
            }
        }
        public string Name
        {
            get { return _content.Name; }
            set
            {
                _content.Name = value;
                OnPropertyChanged("Name");
            }
        }
        public string FileSize
        {
            get { return _content.FileSize; }
            set
            {
                _content.FileSize = value;
                OnPropertyChanged("FileSize");
            }
        }
        public string FileDownloaded
        {
            get { return _content.FileDownloaded; }
            set
            {
                _content.FileDownloaded = value;
                OnPropertyChanged("FileDownloaded");
            }
        }
        public string FilePercent
        {
            get { return _content.FilePercent; }
            set
            {
                _content.FilePercent = value;
                OnPropertyChanged("FilePercent");
            }
        }
        public bool FileWanted
        {
            get { return _content.FileWanted; }
            set 
            { 
                _content.FileWanted = value;
                OnPropertyChanged("FileWanted");
            }
        }
        public long LongSize
        {
            get { return _content.LongSize; }
            set
            {
                _content.LongSize = value;
                OnPropertyChanged("LongSize");
            }
        }
        public double DownloadedSize
        {
            get { return _content.DownloadedSize; }
            set
            {
                _content.DownloadedSize = value;
                OnPropertyChanged("DownloadedSize");
            }
        }

        public void UpdateContent(TorrentContent content)
        {
            FileID = content.FileId;
            FileDownloaded = content.FileDownloaded;
            FilePercent = content.FilePercent;
            FileSize = content.FileSize;
            FileWanted = content.FileWanted;
            LongSize = content.LongSize;
            DownloadedSize = content.DownloadedSize;
            Name = content.Name;
        }

        public TorrentContent GetContent()
        {
            return _content;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
