/*
 * Wraps one tracker record for binding, with property setters writing to the held TrackerData and
 * raising notifications. The next-update time is also exposed as formatted local text. UpdateData
 * swaps the whole record, so GetData afterwards returns the new instance. The Remove command hands
 * its key and this wrapper to CommandAction.
 */
using DownloadAssistant.Kernel;
using ASTUIExtendAPI.MVVM;
using System;

namespace DownloadAssistant.ViewModel
{
    public class TrackerDataVM : ViewModelBase
    {
        public const string CmdKey_Remove = "CmdKey_Remove";

        private TrackerData _data;
        public TrackerDataVM(TrackerData data)
        {
            _data = data;
        }

        public int TrackerID
        {
            get { return _data.TrackerID; }
            set
            {
                _data.TrackerID = value;
                OnPropertyChanged("TrackerID");
            }
        }
        public string TrackerName
        {
            get { return _data.TrackerName; }
            set
            {
                _data.TrackerName = value;
                OnPropertyChanged("TrackerName");
            }
        }
        public string TrackerStatus
        {
            get { return _data.TrackerStatus; }
            set
            {
                _data.TrackerStatus = value;
                OnPropertyChanged("TrackerStatus");
            }
        }
        public long TrackerNextUpdate
        {
            get { return _data.TrackerNextUpdate; }
            set
            {
                _data.TrackerNextUpdate = value;
                OnPropertyChanged("TrackerNextUpdate");
                // NextUpdateString is derived from this value, so its bindings are told to refresh
                // too.
                OnPropertyChanged("NextUpdateString");
            }
        }
        public string NextUpdateString
        {
            get
            {
                // Zero stands for no scheduled update and shows as blank text.
                if(_data.TrackerNextUpdate == 0)
                {
                    return "";
                }
                // Reads the value as seconds since 1970-01-01, shifted by the UTC offset in effect
                // now rather than at the target time. For example, 86400 with a +2 hour offset
                // gives 1970-01-02 02:00:00, formatted by the current culture.
                TimeSpan utcOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
                DateTime dtStart = new DateTime(1970, 1, 1, 0, 0, 0).Add(utcOffset).AddSeconds(_data.TrackerNextUpdate);
                return dtStart.ToString();
            }
        }
        public int Seeds
        {
            get { return _data.Seeds; }
            set
            {
                _data.Seeds = value;
                OnPropertyChanged("Seeds");
            }
        }
        public int Peers
        {
            get { return _data.Peers; }
            set
            {
                _data.Peers = value;
                OnPropertyChanged("Peers");
            }
        }

        public TrackerData GetData()
        {
            return _data;
        }

        public void UpdateData(TrackerData data)
        {
            // After the swap, the setters write to the new record and the old one is no longer
            // updated.
            _data = data;
            OnPropertyChanged("");
        }

        public override string ToString()
        {
            return TrackerName;
        }


        public Func<string, TrackerDataVM, bool> CommandAction { get; set; }
        private CommandBase _cmdRemove;
        public CommandBase CmdRemove
        {
            get
            {
                // Built once on first access and reused for every binding.
                return _cmdRemove ?? (_cmdRemove = new CommandBase((x) =>
                    {
                        _Command_Execute(CmdKey_Remove);
                    }, null));
            }
        }
        private void _Command_Execute(string cmdKey)
        {
            // With no handler attached, Remove does nothing.
            if(CommandAction != null)
            {
                CommandAction(cmdKey, this);
            }
        }
    }
}
