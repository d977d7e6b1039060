/*
 * Exposes one torrent search result to bindings. Each property reads and writes the wrapped
 * TorrentSearchResult and raises its own change notification. SizeValue and AgeText are derived
 * from the model when read: the size string goes through CgiCtrl.CalculateSize, and the age
 * becomes its largest whole unit. CmdOpen passes the link to the shell only when it parses as an
 * absolute http, https or magnet URI. UpdateResult swaps in a new model, and TorrentSearchDataVM
 * calls it when a result with the same Link comes back.
 */
using ASTUIExtendAPI.MVVM;
using DownloadAssistant.Kernel;
using System;
using Utility;

namespace DownloadAssistant.ViewModel
{
    public class TorrentSearchResultVM : ViewModelBase
    {
        public const string CmdKey_Open = "CmdKey_Open";
        private TorrentSearchResult _result;

        public TorrentSearchResultVM(TorrentSearchResult result)
        {
            _result = result;
        }

        #region 属性
        public string Name
        {
            get { return _result.Title; }
            set
            {
                _result.Title = value;
                OnPropertyChanged("Name");
            }
        }
        public string Category
        {
            get { return _result.Category; }
            set
            {
                _result.Category = value;
                OnPropertyChanged("Category");
            }
        }
        public string Date
        {
            get { return _result.Date; }
            set
            {
                _result.Date = value;
                OnPropertyChanged("Date");
            }
        }
        public string Hash
        {
            get { return _result.Hash; }
            set
            {
                _result.Hash = value;
                OnPropertyChanged("Hash");
            }
        }
        public string Link
        {
            get { return _result.Link; }
            set
            {
                _result.Link = value;
                OnPropertyChanged("Link");
            }
        }
        public int Peers
        {
            get { return _result.Peers; }
            set
            {
                _result.Peers = value;
                OnPropertyChanged("Peers");
            }
        }
        public int Seed
        {
            get { return _result.Seeds; }
            set
            {
                _result.Seeds = value;
                // The property is named Seed but maps to the model's Seeds, and the notification
                // uses the property name.
                OnPropertyChanged("Seed");
            }
        }
        public string Site
        {
            get { return _result.Site; }
            set
            {
                _result.Site = value;
                OnPropertyChanged("Site");
            }
        }
        public string Size
        {
            get { return _result.Size; }
            set
            {
                _result.Size = value;
                OnPropertyChanged("Size");
                // SizeValue is derived from Size, so its binding is refreshed as well.
                OnPropertyChanged("SizeValue");
            }
        }
        public double SizeValue
        {
            get
            {
                // The value is recomputed on every read rather than cached.
                return CgiCtrl.CalculateSize(_result.Size);
            }
        }
        public int Age
        {
            get { return _result.Age; }
            set
            {
                _result.Age = value;
                OnPropertyChanged("Age");
            }
        }
        public string AgeText
        {
            get
            {
                // Age is taken as a count of seconds.
                var ts = new TimeSpan(0, 0, _result.Age);
                // The units are tried from largest to smallest, with a year as 365 days, a month
                // as 30 and a week as 7. Example: 3,000,000 s is 34 days, which gives 34/365 = 0
                // and 34/30 = 1, so the text is "1" plus the month string. 5,000 s is 0 days and 1
                // hour, so the text is "1" plus the hour string.
                if (ts.Days/365 > 0)
                {
                    return string.Format("{0} {1}", ts.Days/365,LanguageControl.Get_String("str_year"));
                }
                else if (ts.Days/30 > 0)
                {
                    return string.Format("{0} {1}", ts.Days/30,LanguageControl.Get_String("str_month"));
                }
                else if (ts.Days/7 > 0)
                {
                    return string.Format("{0} {1}", ts.Days/7,LanguageControl.Get_String("str_week"));
                }
                else if (ts.Days>0)
                {
                    return string.Format("{0} {1}", ts.Days,LanguageControl.Get_String("str_day"));
                }
                else if (ts.Hours>0)
                {
                    return string.Format("{0} {1}", ts.Hours,LanguageControl.Get_String("str_hour"));
                }
                else if (ts.Minutes > 0)
                {
                    return string.Format("{0} {1}", ts.Minutes, LanguageControl.Get_String("str_min"));
                }
                else
                {
                    // Ages under one minute, including zero or negative values, give an empty
                    // string.
                    return "";
                }
            }
        }
        public string TorrentPath
        {
            get { return _result.TorrentPath; }
            set
            {
                _result.TorrentPath = value;
                OnPropertyChanged("TorrentPath");
            }
        }
        public override string ToString()
        {
            return Name;
        }

        #endregion

        #region 命令
        private CommandBase _cmdOpen;

        public CommandBase CmdOpen
        {
            get
            {
                // The command is created on first use. A link that fails TryGetLinkUri is ignored
                // without any message.
                return _cmdOpen ?? (_cmdOpen = new CommandBase((param) =>
                {
                    Uri uri;
                    if (TryGetLinkUri(Link, out uri))
                    {
                        // With UseShellExecute set, the system's registered handler for the URI
                        // scheme opens it. AbsoluteUri is the parsed, normalized form of the link.
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
                    }
                }));
            }
        }

        private static bool TryGetLinkUri(string link, out Uri uri)
        {
            uri = null;
            if (string.IsNullOrWhiteSpace(link) || !Uri.TryCreate(link.Trim(), UriKind.Absolute, out uri))
            {
                return false;
            }
            return uri.Scheme == Uri.UriSchemeHttp
                || uri.Scheme == Uri.UriSchemeHttps
                || string.Equals(uri.Scheme, "magnet", StringComparison.OrdinalIgnoreCase);
        }
        #endregion
        public void UpdateResult(TorrentSearchResult result)
        {
            _result = result;
            // The empty property name refreshes every binding, including the derived SizeValue and
            // AgeText.
            OnPropertyChanged("");
        }
    }
}
