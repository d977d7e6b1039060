/*
 * Presents one torrent search to bindings by wrapping a TorrentSearchData. It keeps an
 * ObservableCollection of result view models in step with each new result list, matching rows by
 * Link. The category list always starts with a localized "all categories" entry, and choosing that
 * entry clears the current selection to null. The remove command does no work of its own; it hands
 * its key and this instance to the CommandAction delegate the view assigns. UpdateData swaps the
 * model and refreshes every property binding, but the results and categories change only through
 * their own update methods.
 */
using ASTUIExtendAPI.MVVM;
using DownloadAssistant.Kernel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Utility;

namespace DownloadAssistant.ViewModel
{
    public class TorrentSearchDataVM : TRItemVM
    {
        /// <summary>
        /// This key is passed to CommandAction when CmdRemove runs.
        /// </summary>
        public const string CmdKey_Remove = "cmdKey_Remove";

        private TorrentSearchData _data;
        private string _curSelCategory;

        public TorrentSearchDataVM(TorrentSearchData data)
        {
            _data = data;
            Category = new ObservableCollection<string>(data.Category);
            // Index 0 must hold the "all categories" entry, because CurSelCategory compares
            // against Category.ElementAt(0).
            Category.Insert(0, LanguageControl.Get_String("str_all_categories"));
            SearchResult = new ObservableCollection<TorrentSearchResultVM>();
            // SearchResult is empty at this point, so every result is inserted as a new row.
            UpdateResultList(data.SearchResult);
        }

        #region 属性
        public override int ID
        {
            get { return _data.SearchID; }
            set
            {
                _data.SearchID = value;
                OnPropertyChanged("ID");
            }
        }
        public override string Name
        {
            get { return _data.QuryName; }
            set
            {
                OnPropertyChanged("Name");
            }
        }
        public bool Finished
        {
            get { return _data.Finished; }
            set
            {
                _data.Finished = value;
                OnPropertyChanged("Finished");
            }
        }
        public string SortBy
        {
            get { return this._data.SortBy; }
            set
            {
                this._data.SortBy = value;
                this.OnPropertyChanged("SortBy");
            }
        }
        public string OrderBy
        {
            get { return this._data.OrderBy; }
            set
            {
                this._data.OrderBy = value;
                this.OnPropertyChanged("OrderBy");
            }
        }
        public ObservableCollection<TorrentSearchResultVM> SearchResult { get; set; }
        public ObservableCollection<string> Category { get; set; }
        public string CurSelCategory
        {
            get { return _curSelCategory; }
            set
            {
                // Choosing the first entry stores null, so the localized "all" text is never kept
                // as a category. For example, selecting it makes the getter return null, while
                // selecting "Movies" returns "Movies".
                if (value == Category.ElementAt(0))
                {
                    _curSelCategory = null;
                }
                else
                {
                    _curSelCategory = value;
                }
                this.OnPropertyChanged("CurSelCategory");
            }
        }
        public override int Count
        {
            // Count reads and writes the model's Total.
            get { return _data.Total; }
            set
            {
                _data.Total = value;
                OnPropertyChanged("Count");
            }
        }
        public override TRItemType ItemType
        {
            get { return TRItemType.SEARCH; }
        }
        public override int Type
        {
            get { return (int)TRItemType.SEARCH; }
        }
        public override string ToString()
        {
            return Name;
        }

        #endregion
        /// <summary>
        /// 执行某些需要视图层代码处理的命令，通过实例化时传入的委托，执行相应的方法
        /// </summary>
        public Func<string, TorrentSearchDataVM, bool> CommandAction { get; set; }

        #region 命令
        private CommandBase _cmdRemove;

        public CommandBase CmdRemove
        {
            get
            {
                // The command is created on first read and reused after that.
                return _cmdRemove ?? (_cmdRemove = new CommandBase(param =>
                {
                    this._Command_Execute(TorrentSearchDataVM.CmdKey_Remove);
                }));
            }
        }

        private void _Command_Execute(string cmdKey)
        {
            // When no delegate has been assigned, the command does nothing.
            if (this.CommandAction != null)
            {
                this.CommandAction(cmdKey, this);
            }
        }


        #endregion
        public void UpdateData(TorrentSearchData data)
        {
            _data = data;
            // An empty property name tells bindings that every property changed. SearchResult and
            // Category are left as they are.
            OnPropertyChanged("");
        }

        public void UpdateResultList(List<TorrentSearchResult> result)
        {
            // After step i, row i shows result[i]. A matched row is moved into place and updated;
            // otherwise a new row is inserted. Example: rows [A,B,C] and new results [B,A]. At
            // i=0, B is found at index 1 and moved, giving [B,A,C]. At i=1, A is already in place.
            // The trim loop then removes C.
            for (int i = 0; i < result.Count; i++)
            {
                // Matching uses the first row at i or later with the same Link, so when two results
                // share a Link the second one gets its own row and the placed one stays.
                var oldResult =
                    SearchResult.Skip(i).FirstOrDefault(x => x.Link == result[i].Link);
                if (oldResult != null)
                {
                    // IndexOf gives the absolute position, which is i or later because the search
                    // skipped the first i rows.
                    var index = SearchResult.IndexOf(oldResult);
                    if (index != i)
                    {
                        SearchResult.Move(index, i);
                    }
                    oldResult.UpdateResult(result[i]);
                }
                else
                {
                    var newResult = new TorrentSearchResultVM(result.ElementAt(i));
                    SearchResult.Insert(i, newResult);
                }
            }

            // Anything past result.Count is a row left over from the old list, and these rows are
            // removed one at a time at that index.
            while (result.Count < SearchResult.Count)
            {
                SearchResult.RemoveAt(result.Count);
            }
        }

        public void UpdateCategoryList(List<string> categoryList)
        {
            // The "all" entry is inserted again after Clear to keep the index-0 rule.
            // _curSelCategory is not reset here.
            Category.Clear();
            Category.Insert(0, LanguageControl.Get_String("str_all_categories"));
            foreach (var c in categoryList)
            {
                Category.Add(c);
            }
        }

        public TorrentSearchData GetData()
        {
            // This returns the wrapped model object itself, which is replaced whenever UpdateData
            // runs.
            return _data;
        }
    }
}
