/*
 * Wraps an RSS feed record for binding: each property reads from and writes to the held
 * RSSFeedData and raises a change notification. ItemList holds RSSItemVM wrappers that
 * UpdateItemList matches against a fresh feed snapshot, and it hooks each new item so the item's
 * commands reach OnRssItemCommandExecute. The Remove and Edit commands pass their key and this
 * wrapper to CommandAction. UpdateData replaces only the feed record, so a caller that also wants
 * the items refreshed calls UpdateItemList as well.
 */
using ASTUIExtendAPI.MVVM;
using DownloadAssistant.Kernel;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace DownloadAssistant.ViewModel
{
    public class RSSFeedDataVM : TRItemVM
    {
        /// <summary>
        /// Keys passed to CommandAction so that one handler can tell Remove from Edit.
        /// </summary>
        public const string Cmd_Key_Remove = "Cmd_Key_Remove";
        public const string Cmd_Key_Edit = "Cmd_Key_Edit";

        /// <summary>
        /// Setters change this object in place, so any other holder of the same instance sees the
        /// changes until UpdateData swaps it.
        /// </summary>
        private RSSFeedData _data;
        public RSSFeedDataVM(RSSFeedData data)
        {
            _data = data;
            // Starts empty and is filled only by UpdateItemList; the constructor does not read
            // data.ItemList.
            ItemList = new ObservableCollection<RSSItemVM>();
        }

        public override int ID
        {
            get { return _data.ID; }
            set
            {
                _data.ID = value;
                OnPropertyChanged("ID");
            }
        }

        public override string Name
        {
            get { return _data.Name; }
            set
            {
                _data.Name = value;
                OnPropertyChanged("Name");
            }
        }

        public string Url
        {
            get { return _data.Url; }
            set
            {
                _data.Url = value;
                OnPropertyChanged("Url");
            }
        }

        public string LastTime
        {
            get { return _data.LastTime; }
            set
            {
                _data.LastTime = value;
                OnPropertyChanged("LastTime");
            }
        }

        public bool IsUpdate
        {
            get { return _data.IsUpdate; }
            set
            {
                _data.IsUpdate = value;
                OnPropertyChanged("IsUpdate");
            }
        }

        public int UpdateInterval
        {
            get { return _data.UpdateInterval; }
            set
            {
                _data.UpdateInterval = value;
                OnPropertyChanged("UpdateInterval");
            }
        }

        public override TRItemType ItemType
        {
            get { return TRItemType.RSS; }
        }

        /// <summary>
        /// The same value as ItemType, exposed as an int.
        /// </summary>
        public override int Type
        {
            get { return (int)TRItemType.RSS; }
        }

        public ObservableCollection<RSSItemVM> ItemList { get; set; }

        public override string ToString()
        {
            return Name;
        }

        public void UpdateData(RSSFeedData data)
        {
            // Replaces the record reference without touching ItemList.
            _data = data;
            OnPropertyChanged("");
        }

        public void UpdateItemList(RSSFeedData data)
        {
            // Makes ItemList follow data.ItemList in order, matching by ID and keeping existing
            // wrappers. For example, [A,B,C] against [C,D] gives [C,A,B] after C moves to 0, then
            // [C,D,A,B] after D is inserted, then [C,D] after the trim.
            for (int i = 0; i < data.ItemList.Count; ++i)
            {
                RSSItemVM item = ItemList.FirstOrDefault((x) => x.ID == data.ItemList[i].ID);
                if (item != null)
                {
                    int index = ItemList.IndexOf(item);
                    if (index != i)
                    {
                        // Moving keeps the existing wrapper and its hooked command instead of
                        // recreating it.
                        ItemList.Move(index, i);
                    }
                    item.UpdateItem(data.ItemList[i]);
                }
                else
                {
                    RSSItemVM newItem = new RSSItemVM(data.ItemList.ElementAt(i));
                    // New items are inserted at i, so the stale entries left at i and beyond are
                    // pushed back toward the end.
                    ItemList.Insert(i, newItem);
                    // Wrappers that already exist kept the hook they got when created, so only new
                    // wrappers subscribe here.
                    newItem.CommandAction += On_RssItem_Command_Execute;
                }
            }

            // After the loop, positions 0 to n-1 mirror the snapshot, and anything past them has
            // no match in it.
            while(data.ItemList.Count < ItemList.Count)
            {
                // Unhooks the dropped wrapper so that its commands no longer reach this feed.
                ItemList.ElementAt(data.ItemList.Count).CommandAction = null;
                ItemList.RemoveAt(data.ItemList.Count);
            }
        }

        public delegate void DelegateOnRssItemCommandMethod(string cmdKey, RSSItemVM vm);
        public DelegateOnRssItemCommandMethod OnRssItemCommandExecute;
        /// <summary>
        /// Adapts item commands to the void delegate and always reports true.
        /// </summary>
        private bool On_RssItem_Command_Execute(string cmdKey, RSSItemVM vm)
        {
            OnRssItemCommandExecute(cmdKey, vm);
            return true;
        }

        public Func<string, RSSFeedDataVM, bool> CommandAction { get; set; }
        private CommandBase _cmdRemove;
        public CommandBase CmdRemove
        {
            get
            {
                // Created on first read and cached, so bindings always get the same instance.
                return _cmdRemove ?? (_cmdRemove = new CommandBase((param) =>
                    {
                        _Command_Execute(Cmd_Key_Remove);
                    }, null));
            }
        }
        private CommandBase _cmdEdit;
        public CommandBase CmdEdit
        {
            get
            {
                return _cmdEdit ?? (_cmdEdit = new CommandBase((param) =>
                    {
                        _Command_Execute(Cmd_Key_Edit);
                    }, null));
            }
        }
        private void _Command_Execute(string cmdKey)
        {
            if (CommandAction != null)
            {
                CommandAction.Invoke(cmdKey, this);
            }
        }
    }
}
