/*
 * Wraps one RSS item record for binding, writing property changes through to the held RSSItem and
 * raising notifications. Changes to Size and Age also notify the derived SizeValue and AgeText.
 * AgeText turns an age in seconds into a count of one localized unit. Download goes to
 * CommandAction with this wrapper, while Open launches the item's web link directly. UpdateItem
 * swaps the record when a feed refresh supplies a newer one.
 */
using ASTUIExtendAPI.MVVM;
using DownloadAssistant.Kernel;
using Utility;
using System;

namespace DownloadAssistant.ViewModel
{
    public class RSSItemVM : ViewModelBase
    {
        public const string CmdKey_Download = "CmdKey_Download";
        public const string CmdKey_Open = "CmdKey_Open";

        private RSSItem _item;

        public RSSItemVM(RSSItem item)
        {
            _item = item;
        }

        public int ID
        {
            get { return _item.ID; }
            set
            {
                _item.ID = value;
                OnPropertyChanged("ID");
            }
        }

        public int FeedId
        {
            get { return _item.FeedId; }
            set
            {
                _item.FeedId = value;
                OnPropertyChanged("FeedId");
            }
        }

        public string Title
        {
            get { return _item.Title; }
            set
            {
                _item.Title = value;
                OnPropertyChanged("Title");
            }
        }

        public string Link
        {
            get { return _item.Link; }
            set
            {
                _item.Link = value;
                OnPropertyChanged("Link");
            }
        }

        public string Url
        {
            get { return _item.Url; }
            set
            {
                _item.Url = value;
                OnPropertyChanged("Url");
            }
        }

        public string Size
        {
            get { return _item.Size; }
            set
            {
                _item.Size = value;
                OnPropertyChanged("Size");
                // SizeValue is computed from Size, so bindings to it need their own notice.
                OnPropertyChanged("SizeValue");
            }
        }

        public double SizeValue
        {
            get
            {
                return CgiCtrl.CalculateSize(_item.Size);
            }
        }

        public int Age
        {
            get { return _item.Age; }
            set
            {
                _item.Age = value;
                OnPropertyChanged("Age");
                OnPropertyChanged("AgeText");
            }
        }

        public string AgeText
        {
            get
            {
                // Age is read as seconds, because the three-int TimeSpan constructor takes hours,
                // minutes and seconds.
                TimeSpan time = new TimeSpan(0, 0, _item.Age);
                // Units are tried from largest to smallest using whole days, with 365-day years,
                // 30-day months and 7-day weeks. For example, an Age of 2,000,000 is 23 days,
                // which gives 0 years, 0 months and then 3 weeks.
                if(time.Days/365 > 0)
                {
                    return string.Format("{0} {1}", time.Days / 365, LanguageControl.Get_String("str_year"));
                }
                else if(time.Days/30 > 0)
                {
                    return string.Format("{0} {1}", time.Days / 30, LanguageControl.Get_String("str_month"));
                }
                else if(time.Days/7 > 0)
                {
                    return string.Format("{0} {1}", time.Days / 7, LanguageControl.Get_String("str_week"));
                }
                else if(time.Days > 0)
                {
                    return string.Format("{0} {1}", time.Days, LanguageControl.Get_String("str_day"));
                }
                else if(time.Hours > 0)
                {
                    return string.Format("{0} {1}", time.Hours, LanguageControl.Get_String("str_hour"));
                }
                else if(time.Minutes > 0)
                {
                    return string.Format("{0} {1}", time.Minutes, LanguageControl.Get_String("str_min"));
                }
                // Reached when Age is under one whole minute, including zero or negative values,
                // so the shortest text shown is one minute.
                return string.Format("1 {0}", LanguageControl.Get_String("str_min"));
            }
        }

        public Func<string, RSSItemVM, bool> CommandAction { get; set; }
        private CommandBase _cmdDownload;
        public CommandBase CmdDownload
        {
            get
            {
                // Built once on first access; the key tells the shared handler which command
                // fired.
                return _cmdDownload ?? (_cmdDownload = new CommandBase((param) =>
                    {
                        _Command_Execute(CmdKey_Download);
                    }, null));
            }
        }
        private CommandBase _cmdOpen;
        public CommandBase CmdOpen
        {
            get
            {
                return _cmdOpen ?? (_cmdOpen = new CommandBase((param) =>
                    {
                        Uri linkUri;
                        // Only absolute http or https links are opened; anything else, including a
                        // null or relative Link, is ignored without any feedback.
                        if (Uri.TryCreate(Link, UriKind.Absolute, out linkUri)
                            && (linkUri.Scheme == Uri.UriSchemeHttp || linkUri.Scheme == Uri.UriSchemeHttps))
                        {
                            // UseShellExecute lets the system's default handler open the URL
                            // instead of treating it as a program path.
                            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(linkUri.AbsoluteUri) { UseShellExecute = true });
                        }
                    }, null));
            }
        }

        private void _Command_Execute(string cmdKey)
        {
            // With no handler attached, Download does nothing.
            if(CommandAction != null)
            {
                CommandAction.Invoke(cmdKey, this);
            }
        }

        public void UpdateItem(RSSItem item)
        {
            // Replaces the record reference, so later setter calls write to the new object.
            _item = item;
            OnPropertyChanged("");
        }
    }
}
