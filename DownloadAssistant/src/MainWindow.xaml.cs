/*
 * Keeps a list of NAS devices, loaded through RegMethod when the window is built and shown in
 * CB_NasList, and sends each toolbar, menu and drag action to the device selected there. Once the
 * window has loaded, the first device logs in and a background task polls a shared buffer every
 * 100 ms for items opened from the file manager. Each item is handed on the UI thread to the
 * device stored as the double-click target. Devices report remove, connect and add requests back
 * through the two On_Command_Action overloads, and ChangeShowPanel switches the content area among
 * four panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using Microsoft.Win32;
using Utility;
using DownloadAssistant.RegOpration;
using ASTUIWidget.Dialogs;
using ASTUIWidget.Wizards;
using ASTUIExtendAPI.MVVM.ViewModels;
using ASTComAPI;

using DownloadAssistant.ViewModel;
using DownloadAssistant.UI.Dialog;
using DownloadAssistant.UI.Dialog.Wizard;

namespace DownloadAssistant
{
  /// <summary>
  /// MainWindow.xaml 的互動邏輯
  /// </summary>
  public partial class MainWindow : ASTUIExtendAPI.Controls.SystemMenuWindow
  {
    //存放 Nas 清單
    public NasCollection NasList = new NasCollection();

    //DoubleClick 監聽執行緒用
    private CancellationTokenSource _ctsDBClick;
    /// <summary>
    /// A copy of _ctsDBClick's token, read by the polling loop and passed to StartNew. Cancelling
    /// the source in On_Window_Closing ends that loop.
    /// </summary>
    private CancellationToken _cancelTokenDBClick;

    /// <summary>
    /// Passed to the settings dialog, and its current language name is sent to the updater as
    /// -lang.
    /// </summary>
    public LanguageControl LangCtrl;

    //顯示面板 TYPE
    public enum ShowPanelType
    {
      /// <summary>
      /// Each value names one button bar and panel pair that ChangeShowPanel shows while it hides
      /// the other three pairs.
      /// </summary>
      Torrent, Search, RssAll, RssFeed
    }

    public MainWindow()
    {
      // The grid's column headers look up the string table once, while InitializeComponent runs.
      LangCtrl = new LanguageControl(true, "Software\\DALTANIA\\Download Assistant");
      LangCtrl.LoadLanguage(LangCtrl.currentLanguage.name);
      InitializeComponent();

      // The entry assembly's name is also the -name argument that Launch_Live_Update builds.
      Title = Assembly.GetEntryAssembly().GetName().Name;

      _ctsDBClick = new CancellationTokenSource();
      _cancelTokenDBClick = _ctsDBClick.Token;

      // Bindings under Main_Layout resolve against the window itself, so they can reach public
      // members such as NasList.
      Main_Layout.DataContext = this;     

      SYSMENU_Liveupdate.StringTitle = LanguageControl.Get_String("str_sysmenu_update");
      SYSMENU_About.StringTitle = LanguageControl.Get_String("str_sysmenu_about");

      //初始化 NasList
      foreach (NasVM nas in RegMethod.LoadNasList())
      {
        // The overload is chosen by parameter type: device commands go to
        // On_Command_Action(string, NasVM).
        nas.CommandAction  = On_Command_Action;
        // The task list reads and clears the grid's selection when a refresh reorders its tasks.
        nas.TorrentList.CurSelTorrentInfoList = DG_Torrents.SelectedItems;
        NasList.Add(nas);
      }

      // Commands on the collection itself, such as adding a device, go to the NasCollection
      // overload.
      NasList.CommandAction = On_Command_Action;
      CB_NasList.ItemsSource = NasList;
      //設定 ComboBox 
      if (NasList.Count > 0)
      {
        // If the selection handler runs at this point, IsLoaded is still false, so it only resets
        // the status entry. The first login happens in On_Window_Loaded instead.
        CB_NasList.SelectedIndex = 0;
      }
    }

    /// <summary>
    /// 開啟長駐程式，等待 DoubleClick 資料
    /// </summary>
    private void On_Window_Loaded(object sender, RoutedEventArgs e)
    {
      // Moves the window down to the screen top if it opens with its top edge above it.
      if (Top < 0) Top = 0;

      // 嘗試登入第一個連線
      if (NasList.Count > 0)
      {
        // IsFirstLogin is true only around this one login call and is reset straight after, so
        // later logins of the same device run without it.
        NasList.ElementAt(0).IsFirstLogin = true;
        NasList.ElementAt(0).Login(true);
        NasList.ElementAt(0).IsFirstLogin = false;
      }

      //開啟開機啟動監聽
      Task.Factory.StartNew(() =>
      {
        // Runs on a pool thread until the window closes. Each pass checks the buffer once and then
        // waits about 100 ms.
        while (!_cancelTokenDBClick.IsCancellationRequested)
        {
          string shareBuffer = RegMethod.GetShareBuffer();

          // A null or empty buffer means nothing was handed over since the last pass.
          if ((shareBuffer != null) && (shareBuffer != "")) //有資料!
          {
            // The buffer is cleared before the item is handled, so the next pass cannot pick up
            // the same item again.
            RegMethod.ClearShareBuffer();

            // The device that receives items opened from the file manager is the one stored by
            // address. If no address is stored, or it matches no device in the list, the item is
            // reported as an error and dropped, since the buffer is already cleared.
            string ip = RegMethod.GetDBClick_NAS();
            // Invoke blocks this loop until the UI work is done, so items are handled one at a
            // time and in order.
            Dispatcher.Invoke(
              () =>
              {
                // Restores a minimized window and brings it to the front, so the user sees either
                // the added item or the error.
                WindowState = WindowState.Normal;
                Activate();

                NasVM nas = NasList.FirstOrDefault(x => x.Address == ip);
                if ((ip == null) || (ip == "") || (nas == null))
                {
                  MessageDialog.Show(GetWindow(this), MessageDialogButton.OK, LanguageControl.Get_String("str_error_double_click"));
                  return;
                }

                // A device that is not connected is logged in before the item is added to it.
                if (!nas.IsConnected)
                {
                  nas.Login(true);
                }
                // The buffer text is passed unchanged, through the same AddTorrent call used for
                // RSS item URLs and search result paths.
                nas.AddTorrent(shareBuffer, null, true);
              }
            );
          }

          // The condition is never true, so SpinUntil just waits out its 100 ms timeout as a
          // pause.
          SpinWait.SpinUntil(()=> {return false;}, 100);
        }
      }, _cancelTokenDBClick);

      // Passing false starts the updater without the -active flag. The About menu's update item
      // passes true.
      Launch_Live_Update(false);
    }

    #region 系統選單事件

    private void On_SysMenu_Update_Clicked(object sender, SystemMenuItemVM.ClickEventArgs e)
    {
      Launch_Live_Update(true);
    }
    private void On_SysMenu_About_Clicked(object sender, SystemMenuItemVM.ClickEventArgs e)
    {
      // Unlike the menu titles, the dialog title is read from the application resources, and the
      // icon path is relative.
      AboutDialog dlg = new AboutDialog((String)Application.Current.TryFindResource("str_sysmenu_about"), "..\\UI\\Icon\\icon_logo.png")
      {
        Owner = GetWindow(this)
      };
      dlg.ShowDialog();
    }

    private void On_Window_Closing(object sender, CancelEventArgs e)
    {
      // The loop sees the cancel at its next check. A pass that is already running finishes first.
      _ctsDBClick.Cancel();
    }
    #endregion

    #region 主按鈕 handler

    private void On_TorrentState_Clicked(object sender, MouseButtonEventArgs e)
    {
      //取消搜尋結果的起始值
      LS_TResult.SelectedIndex = -1;
      ChangeShowPanel(ShowPanelType.Torrent);
    }
    private void On_MainBtn_Torrent_Add_Click(object sender, RoutedEventArgs e)
    {
      NasVM nasConn = CB_NasList.SelectedItem as NasVM;
      if (nasConn == null) return;
      // Does nothing when no device is selected. The same guard starts most of the handlers below.
      nasConn.AddDownloadTask();
    }

    private void On_SearchAndRssItem_Clicked(object sender, MouseButtonEventArgs e)
    {
      //取消 Torrent 的起始值
      LS_TorState.SelectedIndex = -1;

      // The sender is the clicked ListBoxItem. RSS items open the feed panel, and items of any
      // other type open the search panel.
      ListBoxItem clickItem = sender as ListBoxItem;
      TRItemVM clickData = clickItem.Content as TRItemVM;

      if (clickData.ItemType == TRItemType.RSS)
      {
        ChangeShowPanel(ShowPanelType.RssFeed);
      }
      else
      {
        ChangeShowPanel(ShowPanelType.Search);
      }
    }

    /// <summary>
    /// 按下 BTN_RSSALL 按鈕開啟 Rss All 畫面
    /// </summary>
    private void On_BTN_RssAll_Click(object sender, RoutedEventArgs e)
    {
      ChangeShowPanel(ShowPanelType.RssAll);
    }
    private void On_BTN_RssAdd_Click(object sender, RoutedEventArgs e)
    {
      NasVM nas = CB_NasList.SelectedItem as NasVM;
      if (nas == null) return;

      // Switches to the feed panel before AddRssFeed, so the feed list is the one on screen.
      ChangeShowPanel(ShowPanelType.RssFeed);
      nas.AddRssFeed();
    }
    private void On_BTN_Rss_Refresh_Click(object sender, RoutedEventArgs e)
    {
      NasVM nas = CB_NasList.SelectedItem as NasVM;
      if (nas == null) return;
      nas.GetRssItemList();
    }
    private void On_BTN_RssFeed_Download_Click(object sender, RoutedEventArgs e)
    {
      NasVM nas = CB_NasList.SelectedItem as NasVM;
      if (nas == null) return;

      // Each selected feed item is added separately by its URL. With nothing selected, no call is
      // made.
      foreach (RSSItemVM item in DG_RssFeeds.SelectedItems)
      {
        nas.AddTorrent(item.Url, null, true);
      }
    }
    private void On_BTN_Rss_Manager_Click(object sender, RoutedEventArgs e)
    {
      NasVM nas = CB_NasList.SelectedItem as NasVM;
      if (nas == null) return;
      nas.OpenRssManager();
    }

    private void On_Btn_Search_Download_Click(object sender, RoutedEventArgs e)
    {
      NasVM nas = CB_NasList.SelectedItem as NasVM;
      if (nas == null) return;

      foreach(TorrentSearchResultVM item in DG_SearchResult.SelectedItems)
      {
        nas.AddTorrent(item.TorrentPath, null, true);
      }
    }
    /// <summary>
    /// Lists the selected search's categories under the button. Picking one reloads the results of
    /// that category; the first entry, "all categories", reloads them all.
    /// </summary>
    private void On_MainBtn_Search_Categories_Click(object sender, RoutedEventArgs e)
    {
      NasVM nas = CB_NasList.SelectedItem as NasVM;
      if (nas == null) return;
      TorrentSearchDataVM search = nas.TRSelectedItem as TorrentSearchDataVM;
      if (search == null) return;

      ContextMenu menu = new ContextMenu()
      {
        ItemsSource = search.Category,
        PlacementTarget = MainBtn_Search_Categories,
        Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
      };
      // One handler on the menu catches the Click events that bubble up from the generated items.
      // Header holds the category item, and if it is not a string, CurSelCategory becomes null.
      menu.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler((s, args) =>
      {
        search.CurSelCategory = (args.OriginalSource as MenuItem).Header as string;
        nas.GetSearchResultList();
      }));
      menu.IsOpen = true;
    }
    //搜尋結果: 右鍵選單 "下載" 按鈕  
    private void On_Menu_SearchResult_Download_Clicked(object sender, RoutedEventArgs e)
    {
      // Passing null is fine because the download handler uses neither argument.
      On_Btn_Search_Download_Click(null, null);
    }
    private void On_MainBtn_Prefer_Click(object sender, RoutedEventArgs e)
    {
      NasVM nas = CB_NasList.SelectedItem as NasVM;
      if (nas == null) return;
      nas.OpenPreferences();
    }
    private void On_Btn_Setting_Click(object sender, RoutedEventArgs e)
    {
      // Modal. On OK the language may have changed, so the two system menu titles are read again
      // from the string table.
      ButtonResult result = new Dlg_ADA_Setting(LangCtrl, NasList)
      {
        Owner = this,
      }.ShowBaseDialog();

      if (result == ButtonResult.OK)
      {
        SYSMENU_Liveupdate.StringTitle = LanguageControl.Get_String("str_sysmenu_update");
        SYSMENU_About.StringTitle = LanguageControl.Get_String("str_sysmenu_about");
      }
    }
    #endregion

    #region 上方功能列事件
    private void On_TXTBOX_SearchName_TextChanged(object sender, TextChangedEventArgs e)
    {
      // Shows only the tasks whose name holds the typed text, in any case. An empty text shows
      // every task.
      string name = TXTBOX_SearchName.Text;
      // Each keystroke replaces the filter with one that captures the current text. For example,
      // "ubu" keeps a task named "Ubuntu.iso".
      DG_Torrents.Items.Filter = (item) => ((item as TorrenInfoVM).Name.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0);
    }

    private void On_TXTBOX_SearchTorrent_KeyDown(object sender, KeyEventArgs e)
    {
      // Only Return starts a search. The search panel is shown even when no device is selected.
      if (e.Key == Key.Return)
      {
        ChangeShowPanel(ShowPanelType.Search);

        NasVM nas = CB_NasList.SelectedItem as NasVM;
        if (nas == null) return;
        nas.AddTorrentSearch(TXTBOX_SearchTorrent.Text);
      }
    }
    #endregion

    #region NasList 選單事件
    //當 Combobox 切換時發生事件
    private void On_NasList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // The status list of the device now shown starts on its first entry, All, one of the
      // entries LS_TorState lists.
      NasVM shownNas = CB_NasList.SelectedItem as NasVM;
      if (shownNas != null)
      {
        shownNas.TorrentList.CurSelStatus = shownNas.TorrentList.StatusCollection.ElementAt(0);
      }

      // Before the window has loaded, the handler stops after the status reset above.
      if (this.IsLoaded)
      {
        //找到舊的
        NasVM lastNas = null;
        if (e.RemovedItems.Count > 0)
        {
          // RemovedItems holds the device that was just deselected, if there was one.
          lastNas = e.RemovedItems[0] as NasVM;
        }

        //設定 IsRead flag (為了 Download & RSS 的判斷式)
        if (lastNas != null)
        {
          lastNas.IsRead = true;
        }

        //找到新的
        NasVM nowNas = CB_NasList.SelectedItem as NasVM;

        //檢查新的目前用戶是否未連線? -> 嘗試連線!
        if ((nowNas != null) && (!nowNas.IsConnected))
        {
          // A device switched to while not connected is logged in at once.
          nowNas.Login(true);
          nowNas.IsRead = true;
        }

      }
    } 
    #endregion

    #region Torrent、Tracker、Content 功能表
    /// <summary>
    /// The grid by itself cycles a column between Ascending and Descending. This handler steps in
    /// only when the clicked column is Descending, turning that click into "no sort". For example,
    /// Size descending becomes unsorted on the next click, and the click after that is left to the
    /// grid, which sorts ascending. Without Shift, only this column's sort descriptions are removed
    /// and other columns keep theirs. With Shift, all of them are cleared.
    /// </summary>
    private void DG_Torrents_Sorting(object sender, DataGridSortingEventArgs e)
    {
      var grid = (DataGrid)sender;

      var sortPropertyName = e.Column.SortMemberPath;
      if (!string.IsNullOrEmpty(sortPropertyName))
      {
        if (e.Column.SortDirection != null)
        {
          // Toggle clicked column's sorting method:
          // - Ascending => Descending
          // - Descending => No sort

          if (e.Column.SortDirection == ListSortDirection.Descending)
          {
            e.Column.SortDirection = null;
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift)
            {
              foreach (var sort in grid.Items.SortDescriptions.Where(sd => sd.PropertyName == sortPropertyName).ToList())
              {
                grid.Items.SortDescriptions.Remove(sort);
              }
            }
            else
            {
              grid.Items.SortDescriptions.Clear();
            }
            grid.Items.Refresh();
            // Marking the event handled stops the grid from applying its own toggle back to
            // Ascending.
            e.Handled = true;
          }
        }
      }
    }
    /// <summary>
    /// Drag & Drop
    /// </summary>
    private void DG_Torrents_Drop(object sender, DragEventArgs e)
    {
      string[] droppedFilePaths = null;

      if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
      {
        // Passing true lets the data be converted to the file-drop format when it is stored in
        // another form.
        droppedFilePaths = e.Data.GetData(DataFormats.FileDrop, true) as string[];
      }

      if ((droppedFilePaths == null) || (!droppedFilePaths.Any()))
      {
        return;
      }

      List<string> fileList = new List<string>();
      foreach (var path in droppedFilePaths)
      {
        // The extension is compared exactly, so a file ending in ".TORRENT" is skipped.
        if (Path.GetExtension(path) == ".torrent")
        {
          fileList.Add(path);
        }
      }

      NasVM nas = CB_NasList.SelectedItem as NasVM;
      if (nas == null) return;
      // Called even when no dropped file was a .torrent, in which case the list is empty.
      nas.AddTorrents(fileList);
    }

    private void On_DataGridColumnHeader_MenuItem_Click(object sender, RoutedEventArgs e)
    {
      MenuItem item = sender as MenuItem;
      DataGridColumn header = item.DataContext as DataGridColumn;

      // The header menu item's DataContext is its column. A checked item shows the column, and an
      // unchecked one hides it while keeping its space.
      if (item.IsChecked)
      {
        header.Visibility = Visibility.Visible;
      }
      else
      {
        header.Visibility = Visibility.Hidden;
      }
    }

    private void On_Main_DataGrid_Loaded(object sender, RoutedEventArgs e)
    {
      DataGrid dg = sender as DataGrid;

      if (dg == DG_Torrents)
      {
        foreach (DataGridColumn item in DG_Torrents.Columns)
        {
          // Columns are found by SortMemberPath. These start hidden, and the header menu can show
          // them again.
          if ((item.SortMemberPath == "Owner") || (item.SortMemberPath == "Type"))
          {
            item.Visibility = Visibility.Hidden;
          }
        }
      }
      else if (dg == DG_SearchResult)
      {
        foreach (DataGridColumn item in DG_SearchResult.Columns)
        {
          if ((item.SortMemberPath == "Link") || (item.SortMemberPath == "Hash") || (item.SortMemberPath == "TorrentPath"))
          {
            item.Visibility = Visibility.Hidden;
          }
        }
      }
    }

    /// <summary>
    /// DG_RssAll lists the RSS feeds of TRItems, which also holds the searches.
    /// </summary>
    private void On_RssFeeds_Filter(object sender, FilterEventArgs e)
    {
      e.Accepted = (e.Item is RSSFeedDataVM);
    }
    #endregion

    #region Tracker 功能表
    private void On_Tracker_TabItem_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // When the Tracker tab is hidden, the tab control moves to its first tab, so the hidden tab
      // is not left selected.
      if ((bool)e.NewValue == false)
      {
        TBC_TorrentInfo.SelectedIndex = 0;
      }
    }

    private void On_Tracker_Remove_Button_Click(object sender, RoutedEventArgs e)
    {
      // A single selected tracker is removed through its own command. Any other count sends one
      // call with the IDs joined by commas, for example IDs 3 and 7 give "3,7,", and with none
      // selected the string stays empty.
      if (DG_TrackersContent.SelectedItems.Count == 1)
      {
        TrackerDataVM tracker = DG_TrackersContent.SelectedItem as TrackerDataVM;
        // The selection is cleared before the removal is requested.
        DG_TrackersContent.SelectedItem = null;
        tracker.CmdRemove.Execute(null);
      }
      else
      {
        string trackerIDStr = "";
        foreach (TrackerDataVM tracker in DG_TrackersContent.SelectedItems)
        {
          trackerIDStr = trackerIDStr + tracker.TrackerID.ToString() + ",";
        }

        NasVM nas = CB_NasList.SelectedItem as NasVM;
        TorrenInfoVM torrent = DG_Torrents.SelectedItem as TorrenInfoVM;

        DG_TrackersContent.SelectedItem = null;
        nas.TrackerRemove(torrent.ID.ToString(), trackerIDStr);
      }
    }

    private void On_Tracker_Remove_MenuItem_Click(object sender, RoutedEventArgs e)
    {
      // Nulls are accepted because the remove handler reads only the grids and the selected
      // device.
      On_Tracker_Remove_Button_Click(null, null);
    }
    #endregion

    #region 自由命令事件
    /// <summary>
    /// 慣例：第二個參數儘可能用來辨識第一個參數要做首麼事
    /// </summary>
    /// <param name="cmdKey"></param>
    /// <param name="vm"></param>
    /// <returns></returns>
    private bool On_Command_Action(string cmdKey, NasVM vm)
    {
      // Asks the user first, naming the device. On Yes the device is removed and the list saved.
      // If it was the double-click target, the target moves to the first remaining device or is
      // set to empty.
      if (cmdKey == "CmdKey_Remove_Nas")
      {
        string strAsk = string.Format(LanguageControl.Get_String("str_delete_nas_ask"), vm.ServerName);
        MessageDialogResult result = MessageDialog.Show(GetWindow(this), strAsk);
        if (result == MessageDialogResult.Yes)
        {
          NasList.Remove(vm);
          RegMethod.SaveNasList(NasList);

          //重設 DoubleClick file 設定檔 (NAS 清單刪除了)
          if (RegMethod.GetDBClick_NAS() == vm.Address)
          {
            if (NasList.Count > 0)
            {
              RegMethod.SetDBClick_NAS(NasList.ElementAt(0).Address);
            }
            else
            {
              RegMethod.SetDBClick_NAS("");
            }
          }

          // Removing the shown device from the bound list can leave the combo box with no
          // selection, so the first remaining device is selected.
          if ((NasList.Count > 0) && (CB_NasList.SelectedItem == null))
          {
            CB_NasList.SelectedItem = NasList.ElementAt(0);
          }
          // The removed device logs out on a pool thread, so the UI does not wait for it.
          Task.Factory.StartNew(() =>
          {
            vm.Logout();
          });
        }
      }
      else if (cmdKey == "CmdKey_Connect_Nas")
      {
        // Only a device that is not connected is logged in and selected. A click on a connected
        // device changes nothing.
        if (!vm.IsConnected)
        {
          vm.Login(true);
          CB_NasList.SelectedItem = vm;
        }
      }
      else if (cmdKey == "CmdKey_Close_Reconnect_Dialog")
      {
        // Clearing the selection leaves no device shown in the combo box.
        CB_NasList.SelectedItem = null;
      }
      // Every key, known or not, returns true.
      return true;
    }

    private bool On_Command_Action(string cmdKey, NasCollection list)
    {
      if (cmdKey == "CmdKey_Add_Nas")
      {
        NasVM nas = new NasVM();
        // The page gets the device by ref, so it can replace the instance. The device is kept only
        // if the wizard finishes and the device ends up connected.
        WizardResult result = Wizard.Show(this, new Page_Nas_Ask(ref nas)); //設定 Nas 的 IP

        if ((result == WizardResult.Finished) && nas.IsConnected)
        {
          NasList.Add(nas);
          nas.CommandAction = On_Command_Action;
          // A new device is wired up the same way as the devices loaded in the constructor.
          nas.TorrentList.CurSelTorrentInfoList = DG_Torrents.SelectedItems;
          CB_NasList.SelectedItem = nas;
          RegMethod.SaveNasList(NasList);

          // Only the first device ever added becomes the double-click target on its own. Later
          // additions leave the stored target as it is.
          if (NasList.Count == 1)
          {
            RegMethod.SetDBClick_NAS(NasList.ElementAt(0).Address);
          }
        }
      }
      return true;
    }
    #endregion

    #region 其他自訂方法
    /// <summary>
    /// Every case shows exactly one button bar and one panel and sets the other three of each to
    /// Hidden, which keeps their layout space.
    /// </summary>
    private void ChangeShowPanel(ShowPanelType type)
    {

      switch (type)
      {
        case ShowPanelType.Torrent: //Torrent 頁面
          //按鈕面板
          MainBtnBar_TorrentOption.Visibility = Visibility.Visible;

          //資料顯示區
          MainPanel_Torrents.Visibility = Visibility.Visible;

          //下傳頁不顯示的部分
          MainBtnBar_SearchResultOption.Visibility = Visibility.Hidden;
          MainBtnBar_RssAllOption.Visibility = Visibility.Hidden;
          MainBtnBar_RssFeedsOption.Visibility = Visibility.Hidden;

          //資料顯示區
          MainPanel_Search.Visibility = Visibility.Hidden;
          MainPanel_RssAll.Visibility = Visibility.Hidden;
          MainPanel_RssFeed.Visibility = Visibility.Hidden;

          break;

        case ShowPanelType.Search: //搜尋結果
          MainBtnBar_TorrentOption.Visibility = Visibility.Hidden;
          MainBtnBar_SearchResultOption.Visibility = Visibility.Visible;

          MainPanel_Torrents.Visibility = Visibility.Hidden;
          MainPanel_Search.Visibility = Visibility.Visible;


          MainBtnBar_RssAllOption.Visibility = Visibility.Hidden;
          MainBtnBar_RssFeedsOption.Visibility = Visibility.Hidden;
          MainPanel_RssAll.Visibility = Visibility.Hidden;
          MainPanel_RssFeed.Visibility = Visibility.Hidden;
          break;

        case ShowPanelType.RssAll: //RssAll 頁面
          MainBtnBar_RssAllOption.Visibility = Visibility.Visible;

          MainPanel_RssAll.Visibility = Visibility.Visible;


          MainBtnBar_TorrentOption.Visibility = Visibility.Hidden;
          MainBtnBar_SearchResultOption.Visibility = Visibility.Hidden;
          MainBtnBar_RssFeedsOption.Visibility = Visibility.Hidden;

          MainPanel_Torrents.Visibility = Visibility.Hidden;
          MainPanel_Search.Visibility = Visibility.Hidden;
          MainPanel_RssFeed.Visibility = Visibility.Hidden;

          break;

        case ShowPanelType.RssFeed: //RssFeed
          MainBtnBar_RssFeedsOption.Visibility = Visibility.Visible;

          MainPanel_RssFeed.Visibility = Visibility.Visible;

          MainBtnBar_TorrentOption.Visibility = Visibility.Hidden;
          MainBtnBar_SearchResultOption.Visibility = Visibility.Hidden;
          MainBtnBar_RssAllOption.Visibility = Visibility.Hidden;

          MainPanel_Torrents.Visibility = Visibility.Hidden;
          MainPanel_Search.Visibility = Visibility.Hidden;
          MainPanel_RssAll.Visibility = Visibility.Hidden;
          break;


      }
    }

    /// <summary>
    /// Starts the updater with the program name, the stored version, the language and this window's
    /// class name as arguments. -active is added only when bActive is true. Any exception from
    /// starting the process, such as a missing executable, is caught and ignored.
    /// </summary>
    private void Launch_Live_Update(bool bActive)
    {
      string str_Name = "";
      string str_Ver = "";
      string str_Params = "";
      string str_ClassName = "";

      str_Name = Assembly.GetEntryAssembly().GetName().Name;
      str_Ver = RegMethod.Get_Current_Version();

      // Needs the window's handle, which exists by the time either caller runs: the Loaded handler
      // or the system menu.
      str_ClassName = CommFunction.Get_Window_ClassName(new System.Windows.Interop.WindowInteropHelper(this).Handle);
      if (bActive)
      {
        str_Params = String.Format("-name \"{0}\" -ver {1} -lang {2} -classname \"{3}\" -active", str_Name, str_Ver, LangCtrl.currentLanguage.name, str_ClassName);
      }
      else
      {
        str_Params = String.Format("-name \"{0}\" -ver {1} -lang {2} -classname \"{3}\" ", str_Name, str_Ver, LangCtrl.currentLanguage.name, str_ClassName);
      }

      try
      {
        System.Diagnostics.Process.Start("LiveUpdate.exe", str_Params);
      }
      catch { }
    }
    #endregion
  }
}
