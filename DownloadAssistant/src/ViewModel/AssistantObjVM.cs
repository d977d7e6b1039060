/*
 * View models for the global scheduler settings and for a combined list of torrent searches and
 * RSS feeds. SchedulerDataVM wraps a SchedulerData and builds seven ScheduleArrayVM rows, one per
 * week day, each holding one ScheHourDataVM cell per hour value. Cell edits stay in the cells
 * until GetData copies them back into the wrapped data. TRItemCollection inserts search entries at
 * the front and RSS feeds after the last search entry, updates both against fresh data lists, and
 * passes item commands on to its own delegate fields. NasCollection exposes a lazily created add
 * command that reports through CommandAction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Utility;
using ASTUIExtendAPI.MVVM;
using DownloadAssistant.Kernel;

namespace DownloadAssistant.ViewModel
{
    /// <summary>
    /// 全局设置Scheduler数据
    /// </summary>
    public class SchedulerDataVM : ViewModelBase
    {
        private SchedulerData _data;
        /// <summary>
        /// Indexed by day number 0 to 6 with Sunday first, so the key index matches the loop
        /// counter in the constructor.
        /// </summary>
        private string[] _weekDayMultiLangKey = { "str_sun", "str_mon", "str_tue", "str_wed", "str_thu", "str_fri", "str_sat" };

        public SchedulerDataVM(SchedulerData data)
        {
            _data = data;

            ArrynSche = new ObservableCollection<ScheduleArrayVM>();
            // data.ArrynSche must hold at least seven arrays, or ElementAt throws
            // ArgumentOutOfRangeException.
            for(int nWeekDay = 0; nWeekDay < 7; ++nWeekDay)
            {
                int[] dayData = data.ArrynSche.ElementAt(nWeekDay);
                // The row copies each int into a new cell, so later cell edits do not reach
                // dayData until GetData runs.
                ScheduleArrayVM dayVM = new ScheduleArrayVM(LanguageControl.Get_String(_weekDayMultiLangKey[nWeekDay]), dayData);
                this.ArrynSche.Add(dayVM);
            }
        }

        #region Property
        /// <summary>
        /// This setter and the other setters below write straight into the wrapped data and raise
        /// change notification, so unlike the hour cells they need no GetData call.
        /// </summary>
        public Boolean EnableScheduler
        {
            get { return _data.EnableScheduler; }
            set
            {
                _data.EnableScheduler = value;
                base.OnPropertyChanged("EnableScheduler");
            }
        }

        public Boolean EnableMaxDownloadSpeed
        {
            get { return _data.EnableMaxDownloadSpeed; }
            set
            {
                _data.EnableMaxDownloadSpeed = value;
                base.OnPropertyChanged("EnableMaxDownloadSpeed");
            }
        }

        public Boolean EnableMaxUploadSpeed
        {
            get { return _data.EnableMaxUploadSpeed; }
            set
            {
                _data.EnableMaxUploadSpeed = value;
                base.OnPropertyChanged("EnableMaxUploadSpeed");
            }
        }

        public Int32 MaxDownloadSpeed
        {
            get { return _data.MaxDownloadSpeed; }
            set
            {
                _data.MaxDownloadSpeed = value;
                base.OnPropertyChanged("MaxDownloadSpeed");
            }
        }

        public Int32 MaxUploadSpeed
        {
            get { return _data.MaxUploadSpeed; }
            set
            {
                _data.MaxUploadSpeed = value;
                base.OnPropertyChanged("MaxUploadSpeed");
            }
        }

        public ObservableCollection<ScheduleArrayVM> ArrynSche { get; set; }
        #endregion

        #region Method
        /// <summary>
        /// Copies all 7×24 cell values back into the wrapped arrays. Each row needs at least 24
        /// cells, and each target array needs at least 24 slots. Returns the same wrapped instance,
        /// not a copy.
        /// </summary>
        public SchedulerData GetData()
        {
            for(int i = 0; i < 7; ++i)
            {
                for(int j = 0; j < 24; ++j)
                {
                    this._data.ArrynSche[i][j] = this.ArrynSche[i].HourData[j].Value;
                }
            }

            return _data;
        }
        #endregion
    }

    /// <summary>
    /// 全局设置Scheduler星期管理
    /// </summary>
    public class ScheduleArrayVM : ViewModelBase
    {
        private string _weekDay;

        public ScheduleArrayVM(string weekDay, Int32[] hourData)
        {
            _weekDay = weekDay;

            HourData = new ObservableCollection<ScheHourDataVM>();

            // One cell per element, so the row length equals the input array length.
            foreach (Int32 value in hourData)
            {
                HourData.Add(new ScheHourDataVM(value));
            }
        }

        #region Property

        public string WeekDay
        {
            get { return _weekDay; }
            set
            {
                _weekDay = value;
                base.OnPropertyChanged("WeekDay");
            }
        }

        //全局设置Scheduler小时管理
        public ObservableCollection<ScheHourDataVM> HourData { get; set; }

        #endregion

        #region Method
        /// <summary>
        /// Returns the localized day name, which controls that display items through ToString will
        /// show.
        /// </summary>
        public override string ToString()
        {
            return WeekDay;
        }
        #endregion
    }

    /// <summary>
    /// 全局设置Scheduler单元格
    /// </summary>
    public class ScheHourDataVM : ViewModelBase
    {
        private Int32 _value;

        public ScheHourDataVM(Int32 value)
        {
            _value = value;
        }

        #region Property
        public Int32 Value
        {
            get { return _value; }
            set
            {
                _value = value;
                base.OnPropertyChanged("Value");
            }
        }

        #endregion
    }


    /// <summary>
    /// 磁力 RSS 搜集任务类型
    /// </summary>
    public abstract class TRItemVM : ViewModelBase
    {
        private Int32 _count;

        #region property
        
        /// <summary>
        /// The update methods in TRItemCollection find items by matching both ID and ItemType, so a
        /// search and a feed may share an ID.
        /// </summary>
        public abstract Int32 ID {get; set;}

        public abstract String Name { get; set; }

        public virtual Int32 Count
        {
            get { return _count; }            
            set
            {
                _count = value;
                base.OnPropertyChanged("Count");
            }
        }

        public abstract TRItemType ItemType { get; }

        public abstract Int32 Type { get; }

        #endregion
    }

    /// <summary>
    /// RSS搜索列表
    /// </summary>
    public class TRItemCollection : ObservableCollection<TRItemVM>
    {
        #region Delegate
        public delegate void DelegateRssItemCommandMethod(String cmdKey, RSSItemVM vm);
        public delegate void DelegateRssFeedCommandMethod(String cmdKey, RSSFeedDataVM vm);
        public delegate void DelegateSearchDataCommandMethod(String cmdKey, TorrentSearchDataVM vm);

        #endregion

        #region DelegateMethod
        /// <summary>
        /// The private forwarders invoke these fields without a null check, so they must be
        /// assigned before any item command fires.
        /// </summary>
        public DelegateRssItemCommandMethod OnRssItemCommandExecute;
        public DelegateRssFeedCommandMethod OnRssFeedCommandExecute;
        public DelegateSearchDataCommandMethod OnSearchDataCommandExecute;
        #endregion

        /// <summary>
        /// A search item goes to index 0 whatever index is asked for, so Add puts a new search
        /// first. Every other item goes to the requested index.
        /// </summary>
        protected override void InsertItem(int index, TRItemVM item)
        {
            if (item.ItemType == TRItemType.SEARCH)
            {
                base.InsertItem(0, item);
            }
            else
            {
                base.InsertItem(index, item);
            }
        }

        #region Method
        /// <summary>
        /// The returned collection holds the same item instances but has none of the forwarding
        /// delegates set.
        /// </summary>
        public TRItemCollection GetRssData()
        {
            TRItemCollection _list = new TRItemCollection();
            foreach (TRItemVM _vm in this)
            {
                if (_vm.ItemType == TRItemType.RSS)
                {
                    _list.Add(_vm);
                }
            }

            return _list;
        }

        public TRItemCollection GetTorrentSearchData()
        {
            TRItemCollection _list = new TRItemCollection();
            foreach (TRItemVM _vm in this)
            {
                if (_vm.ItemType == TRItemType.SEARCH)
                {
                    _list.Add(_vm);
                }
            }

            return _list;
        }

        /// <summary>
        /// Feeds are placed in dataList order, starting right after the last search item. Example:
        /// with searches at 0 and 1, index is 2 and feed i goes to slot 2+i. With no search items,
        /// LastOrDefault gives null, IndexOf returns -1 and index becomes 0.
        /// </summary>
        public void UpdateRssFeeds(List<RSSFeedData> dataList)
        {
            TRItemVM _item = this.LastOrDefault((x) => x.ItemType == TRItemType.SEARCH);
            int index = this.IndexOf(_item) + 1;
            for (int i = 0; i < dataList.Count; ++i)
            {
                TRItemVM _vm = this.FirstOrDefault((x) => (x.ID == dataList[i].ID) && (x.ItemType == TRItemType.RSS));
                if (null != _vm)
                {
                    RSSFeedDataVM _feedVm = _vm as RSSFeedDataVM;
                    int curIndex = this.IndexOf(_vm);
                    // Moves an existing feed into its slot only when it sits elsewhere. Each slot
                    // before it has already been settled earlier in the loop.
                    if (curIndex != (i + index))
                    {
                        this.Move(curIndex, i + index);
                    }

                    _feedVm.UpdateData(dataList[i]);
                }
                else
                {
                    // New feeds are inserted at the slot of their position in dataList; the trim
                    // below drops the feeds that are gone.
                    RSSFeedDataVM _feedVm = new RSSFeedDataVM(dataList.ElementAt(i));
                    _feedVm.OnRssItemCommandExecute += On_RssItem_Command_Execute;
                    _feedVm.CommandAction += On_RssFeedCommandExecute;
                    this.Insert(i + index, _feedVm);
                }
            }

            // Slots index through index+dataList.Count-1 now hold the listed feeds, and anything
            // after them is dropped from the end. Example: index 2, two feeds and Count 6 leads to
            // two removals, leaving Count 4.
            while (dataList.Count < this.Count - index)
            {
                this.RemoveAt(this.Count - 1);
            }
        }

        /// <summary>
        /// 更新列表中搜索到的Torrent数据
        /// </summary>
        /// <param name="dataList"></param>
        public void UpdateSearchList(List<TorrentSearchData> dataList)
        {
            // Existing searches are updated in place. New ones go through Add, which the
            // InsertItem override turns into an insert at index 0.
            for (int i = 0; i < dataList.Count; ++i)
            {
                TRItemVM _item = this.FirstOrDefault((x) => (x.ID == dataList[i].SearchID) && (x.ItemType == TRItemType.SEARCH));
                if (null != _item)
                {
                    TorrentSearchDataVM _SearchData = _item as TorrentSearchDataVM;
                    _SearchData.UpdateData(dataList[i]);
                }
                else
                {
                    TorrentSearchDataVM _vm = new TorrentSearchDataVM(dataList.ElementAt(i));
                    _vm.CommandAction += On_SearchDataCommand_Execute;
                    this.Add(_vm);
                }
            }

            // Removes search entries whose ID is absent from dataList. The i-- keeps the loop from
            // skipping the item that shifts into the removed slot.
            for (int i = 0; i < this.Count; i++)
            {
                if (this.ElementAtOrDefault(i).ItemType == TRItemType.SEARCH)
                {
                    TorrentSearchData _item = dataList.Find(x => x.SearchID == this.ElementAtOrDefault(i).ID);
                    if (null == _item)
                    {
                        this.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        private void On_RssItem_Command_Execute(String cmdKey, RSSItemVM vm)
        {
            this.OnRssItemCommandExecute.Invoke(cmdKey, vm);
        }

        /// <summary>
        /// Forwards the call and always returns true to whoever raised CommandAction.
        /// </summary>
        private bool On_RssFeedCommandExecute(String cmdKey, RSSFeedDataVM vm)
        {
            this.OnRssFeedCommandExecute.Invoke(cmdKey, vm);
            return true;
        }

        private Boolean On_SearchDataCommand_Execute(String cmdKey, TorrentSearchDataVM vm)
        {
            this.OnSearchDataCommandExecute.Invoke(cmdKey, vm);
            return true;
        }

        #endregion

    }

    /// <summary>
    /// Nas 数据列表
    /// </summary>
    public class NasCollection : ObservableCollection<NasVM>
    {
        /// <summary>
        /// Key passed to CommandAction when the add command runs.
        /// </summary>
        public const String CmdKey_Add_Nas = "CmdKey_Add_Nas";

        private NasVM _selectedNas = null;

        #region Event
        public Func<String, NasCollection, bool> CommandAction { get; set; }
        #endregion

        #region Property

        private CommandBase _cmdAddNas = null;

        /// <summary>
        /// Created once on first read. The command parameter is ignored.
        /// </summary>
        public CommandBase CmdAddNas
        {
            get
            {
                if (null == this._cmdAddNas)
                {
                    this._cmdAddNas = new CommandBase((param) =>
                    {
                        this._Command_Execute(CmdKey_Add_Nas);
                    });
                }
                return this._cmdAddNas;
            }
        }

        #endregion

        #region Method
        /// <summary>
        /// Without a CommandAction handler, running the command does nothing.
        /// </summary>
        private void _Command_Execute(String cmdKey)
        {
            if (null != this.CommandAction)
            {
                this.CommandAction(cmdKey, this);
            }
        }
        #endregion
    }

    /// <summary>
    /// Kind of an entry of the search and RSS list.
    /// </summary>
    public enum TRItemType
    {
        /// <summary>
        /// Items of this kind are inserted at the front of TRItemCollection.
        /// </summary>
        SEARCH,
        RSS
    }
}
