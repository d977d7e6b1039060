/*
 * Edits the server's RSS filters. A list view shows the filters, and combo boxes for feed, TV
 * quality and time period plus a folder picker write into the selected RSSFilterDataVM. Initial
 * binds everything to an RSSFilterListVM, takes the CgiCtrl from its RequestCGI delegate, and runs
 * again on refresh. Create, remove and refresh go to the server at once. Field edits stay in the
 * view models until OK sends every filter back through RSSFilterEdit behind a wait dialog.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ASTUIWidget.Dialogs;
using ASTUIExtendAPI.Controls;
using ASTUIExtendAPI.MVVM.ViewModels;
using DownloadAssistant.Kernel;
using DownloadAssistant.ViewModel;

namespace DownloadAssistant.UI.Dialog
{
    /// <summary>
    /// Interaction logic for Dlg_Rss_Filter.xaml
    /// </summary>
    public partial class Dlg_Rss_Filter : BaseDialog
    {
        private RSSFilterListVM _list;
        private CgiCtrl _cgi;
        /// <summary>
        /// Maps each TV quality name to itself, so the keys and values that CB_Quality sees are the
        /// same strings.
        /// </summary>
        private Dictionary<string, object> _tvQualityList = new Dictionary<string, object>();
        /// <summary>
        /// Option objects for CB_TimePeriod; a filter's period is matched against them by Value.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<TimePeriodOption> _timePeriodList = new System.Collections.ObjectModel.ObservableCollection<TimePeriodOption>();

        public Dlg_Rss_Filter(RSSFilterListVM list)
        {
            InitializeComponent();
            ViewModelButtons.Set_Button_Title(ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.OK, "str_ok");
            ViewModelButtons.Set_Button_Title(ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.Cancel, "str_cancel");
            Initial(list);
        }

        #region Override Function
        public override bool On_Button_OK_Click()
        {
            var tokenSource = new CancellationTokenSource();
            var token = tokenSource.Token;
            var waitDlg = new Dlg_Wait_NAS_Response();
            
            // Edits are sent one filter at a time off the UI thread, so the wait dialog can be
            // shown while they run.
            Task.Factory.StartNew(delegate
            {
                foreach (var item in _list.FilterCollection)
                {
                    _cgi.RSSFilterEdit(item.GetData());
                }
            },
            token).ContinueWith(delegate(Task x)
            {
                Application.Current.Dispatcher.Invoke(delegate
                {
                    if (waitDlg.IsVisible)
                    {
                        waitDlg.Close();
                    }
                });
            });

            waitDlg.Owner = Application.Current.MainWindow;
            var result = waitDlg.ShowDialog();

            // A true result from the wait dialog cancels the token. OK then proceeds to the base
            // handler in every case.
            if (result == true)
            {
                tokenSource.Cancel();
            }

            return base.On_Button_OK_Click();
        }
        #endregion

        #region event Handler
        private void On_CreateButton_Click(object sender, RoutedEventArgs e)
        {
            var createDlg = new Dlg_Rss_Filter_Create();

            createDlg.Owner = this;
            ButtonResult result = createDlg.ShowBaseDialog();
            if (result == ButtonResult.OK)
            {
                // A new filter gets only the entered name and the default directory. After adding
                // it, the full list is fetched again and passed to UpdateList so the view follows
                // the server.
                var data = new RSSFilterData();
                data.Name = createDlg.ResultName;
                data.Dir = _cgi.GetDefaultDir();
                _cgi.RSSFilterAdd(data);
                var dlmList = new List<RSSFilterData>();
                _cgi.RSSFilterList(ref dlmList);
                _list.UpdateList(dlmList);
            }
        }

        private void On_RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            if (LV_RssFilter.SelectedItem != null)
            {
                var vmItem = LV_RssFilter.SelectedItem as RSSFilterDataVM;
                string txt = string.Format(Utility.LanguageControl.Get_String("str_remove_rss"), vmItem.Name);
                var ret = MessageDialog.Show(GetWindow(this), txt, null);

                if (ret == MessageDialogResult.Yes)
                {
                    // Deletes on the server by ID before dropping the item from the local
                    // collection.
                    _cgi.RSSFilterDelete(vmItem.ID);
                    _list.FilterCollection.Remove(vmItem);
                }
            }
        }

        private void On_RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            var newDlmList = new List<RSSFilterData>();
            // A zero return is treated as success; otherwise the current list stays. The rebuilt
            // view model reuses the old RequestCGI delegate and copies the feeds, since the
            // fetched data only holds filters.
            if ( _cgi.RSSFilterList(ref newDlmList) == 0)
            {
                var vMList = new RSSFilterListVM(newDlmList);
                vMList.RequestCGI += _list.RequestCGI;
                foreach (var feed in _list.FeedCollection)
                {
                    vMList.FeedCollection.Add(feed);
                }
                Initial(vMList);
            }
        }
        #endregion

        #region CB_xxxx_DisplayMemberPath_Changed method's overwrite

        private void On_CB_Feeds_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LV_RssFilter.SelectedItem != null)
            {
                if (CB_Feeds.SelectedItem != null)
                {
                    var vmItem = LV_RssFilter.SelectedItem as RSSFilterDataVM;
                    var feed = CB_Feeds.SelectedItem as RSSFeedDataVM;
                    // Writes the chosen feed's ID into the selected filter. A null feed selection,
                    // as set when no feed matches, leaves FeedID untouched.
                    vmItem.FeedID = feed.ID;
                }
            }
        }
        private void On_CB_Quality_SelectedItemChanged(object sender, EventArgs e)
        {
            if (LV_RssFilter.SelectedItem != null)
            {
                var vmItem = LV_RssFilter.SelectedItem as RSSFilterDataVM;
                // Both lists are rebuilt from scratch: enabled holds the selected names, disabled
                // holds every other known name. Example: with names A, B and C, and A and C
                // selected, enabled becomes A, C and disabled becomes B.
                vmItem.DisEnableTVQuality.Clear();
                vmItem.EnableTVQuality.Clear();

                foreach (var item in ((Dictionary<string, object>)CB_Quality.SelectedItems).Values)
                {
                    vmItem.EnableTVQuality.Add((String)item);
                }

                foreach (var key in _tvQualityList.Values)
                {
                    if (vmItem.EnableTVQuality.IndexOf((String)key) == -1)
                    {
                        vmItem.DisEnableTVQuality.Add((String)key);
                    }
                }
            }
        }
        private void On_RssFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Copies the newly selected filter's feed, quality and period into the combo boxes so
            // they show that filter.
            if (LV_RssFilter.SelectedItem != null)
            {
                var vmItem = LV_RssFilter.SelectedItem as RSSFilterDataVM;

                bool chk = false;
                foreach (var item in _list.FeedCollection)
                {
                    if (vmItem.FeedID == item.ID)
                    {
                        CB_Feeds.SelectedItem = item;
                        chk = true;
                        break;
                    }
                }
                // If no feed has the filter's FeedID, the feed box is cleared rather than left on
                // the previous filter's feed.
                if (!chk)
                {
                    CB_Feeds.SelectedItem = null;
                }

                {
                    // Rebuilds the quality selection from the filter's enabled names, keeping only
                    // names known to _tvQualityList.
                    var newSelList = new Dictionary<string, Object>();
                    foreach (var key in _tvQualityList)
                    {
                        if (vmItem.EnableTVQuality.IndexOf(key.Value as string) > -1)
                        {
                            newSelList.Add(key.Key, key.Value);
                        }
                    }
                    CB_Quality.SelectedItems = newSelList;
                }
                // If no option matches the filter's period value, the time period box keeps its
                // previous selection.
                foreach (var item in _timePeriodList)
                {
                    if (item.Value == vmItem.TimePeriod.Value)
                    {
                        CB_TimePeriod.SelectedItem = item;
                        break;
                    }
                }
            }
        }

        private void On_CB_TimePeriod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LV_RssFilter.SelectedItem != null)
            {
                var vmItem = LV_RssFilter.SelectedItem as RSSFilterDataVM;
                vmItem.TimePeriod = CB_TimePeriod.SelectedItem as TimePeriodOption;
            }
        }

        private void On_BrowserButton_Click(object sender, RoutedEventArgs e)
        {
            if (LV_RssFilter.SelectedItem != null)
            {
                var vmItem = LV_RssFilter.SelectedItem as RSSFilterDataVM;
                var folderDlg = new Dlg_Select_Folder(_cgi);
                folderDlg.Owner = this;
                ButtonResult result = folderDlg.ShowBaseDialog();

                if (result == ButtonResult.OK)
                {
                    vmItem.Dir = folderDlg.ResultSelFolder;
                }
            }
        }
        #endregion



        #region Private Function

        private void Initial(RSSFilterListVM list)
        {
            _list = list;
            // The CgiCtrl comes from invoking the list's RequestCGI delegate, so the list must
            // have one attached before the dialog is built.
            _cgi = list.RequestCGI.Invoke();
            this.Layout_Root.DataContext = _list;
            CB_Feeds.ItemsSource = _list.FeedCollection;

            // Clearing first lets Initial run again on refresh; otherwise Dictionary.Add would
            // throw on the repeated quality names.
            _tvQualityList.Clear();
            _timePeriodList.Clear();

            //Create Quality-Filter option list
            foreach (var item in TVQuality.NameList)
            {
                _tvQualityList.Add(item, item);
            }
            CB_Quality.ItemsSource = _tvQualityList;
            //Create TimePeriod option list
            foreach (var item in TimeLimitOptions.TimeList)
            {
                _timePeriodList.Add(new TimePeriodOption(item));
            }
            CB_TimePeriod.ItemsSource = _timePeriodList;

            // Starts on the first filter so the editors have a selection to work on.
            LV_RssFilter.SelectedIndex = 0;
        }

        #endregion
    }
}
