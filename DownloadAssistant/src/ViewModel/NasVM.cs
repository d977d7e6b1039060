/*
 * Keeps one storage box's connection settings and download lists in step with its server. Login
 * runs its checks as a chain of background tasks and then starts a one-shot timer, and each
 * refresh pass re-arms that timer at its end. Most actions follow one pattern: stop the timer, run
 * the server call on a worker while a modal wait dialog blocks the calling thread, close the
 * dialog from a continuation through the dispatcher, then restart the timer. Cancelling a wait
 * dialog cancels its token, which skips continuations that have not begun but does not interrupt a
 * server call already running. Row commands from TorrentList and TRItems come back here through
 * handlers wired in InitailCGI, and box-level commands go out through CommandAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Timers;
using NasScanManager;
using ASTUIExtendAPI.MVVM;
using ASTUIExtendAPI.MVVM.ViewModels;

using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

using ASTUIWidget.Dialogs;
using DownloadAssistant.Kernel;
using DownloadAssistant.UI.Dialog;
using Timer = System.Timers.Timer;

namespace DownloadAssistant.ViewModel
{
    /// <summary>
    /// Each instance owns its own CgiCtrl, timer and lists, so several boxes can exist side by
    /// side, each with its own login state.
    /// </summary>
    public class NasVM : ViewModelBase
    {
        #region Constants        
        /// <summary>
        /// Passed to CommandAction, where the owner decides what each key means for this box.
        /// </summary>
        public const string CmdKey_Remove_Nas = "CmdKey_Remove_Nas";
        public const string CmdKey_Connect_Nas = "CmdKey_Connect_Nas";
        public const string CmdKey_Close_Reconnect_Dialog = "CmdKey_Close_Reconnect_Dialog";

        #endregion

        #region private member
        /// <summary>
        /// Used only as the source of the first name, address and model; later edits go to the
        /// separate fields, not back into it.
        /// </summary>
        private NasInfo _nasInfo;
        private string _serverName;
        private string _address;
        private string _model;
        private string _userName;
        /// <summary>
        /// Sent to CgiCtrl.Login through the Password property exactly as it is held here.
        /// </summary>
        private string _password;
        private string _cloudID;
        /// <summary>
        /// Starts at 8000 in both constructors; it is used only through Site.
        /// </summary>
        private int _port;
        /// <summary>
        /// 0 makes Site use http; any other value makes it use https.
        /// </summary>
        private int _protocol;
        /// <summary>
        /// Set to false by On_Timer_Get_List whenever TorrentList.UpdateList reports a change;
        /// IsAllCompleted treats false as unread.
        /// </summary>
        private bool _isRead;  

        /// <summary>
        /// Server app version reported during Login; it stays null until then, and IsObsolete
        /// treats null as not obsolete.
        /// </summary>
        private string _curDCVersion = null;
        private bool _isFirstLogin;

        /// <summary>
        /// Made in InitailCGI; its login session is used from worker tasks, the timer thread and
        /// the UI thread alike.
        /// </summary>
        private CgiCtrl _cgi;

        /// <summary>
        /// Built or replaced only after a successful Login; AutoReset is off, so each connected
        /// refresh pass restarts it at its end.
        /// </summary>
        private Timer _timerGetList;
        /// <summary>
        /// Login, Logout and On_Timer_Get_List write this field directly when the change notice of
        /// IsConnected should not fire yet.
        /// </summary>
        private bool _isConnected;
        private bool _isAdmin;
        /// <summary>
        /// True while On_Timer_Get_List runs; Logout and the tracker actions wait on it so they do
        /// not start in the middle of a refresh.
        /// </summary>
        private bool _isUpdatingList;

        private TRItemVM _trSelectedItem;

        private CommandBase _cmdRemoveNas;
        private CommandBase _cmdConnectNas;
        private CommandBase _cmdCloseReconnectDialog;

        #endregion
        #region publicmenber
        /// <summary>
        /// Lowest server app version accepted by default; Login replaces it with the registry value
        /// whenever that value is not null.
        /// </summary>
        public string Minimum_Version = "1.0.3.r917";
        public NasVM(NasInfo info)
        {
            _nasInfo = info;
            _serverName = _nasInfo.ServerName;
            _address = _nasInfo.Address;
            _model = _nasInfo.Model;
            _port = 8000;//default
            InitailCGI();
        }
        /// <summary>
        /// Leaves name, address and model null, so the caller must fill them through the properties
        /// before Login uses Site.
        /// </summary>
        public NasVM()
        {
            _port = 8000;//default
            InitailCGI();
        }
        #endregion

        #region properties
        public string ServerName
        {
            get { return _serverName; }
            set { _serverName = value; OnPropertyChanged("ServerName"); }
        }
        public string Address
        {
            get { return _address; }
            set { _address = value; OnPropertyChanged("Address"); }
        }
        public string Model
        {
            get { return _model; }
            set { _model = value; OnPropertyChanged("Model"); }
        }
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; OnPropertyChanged("UserName"); }
        }
        public string Password
        {
            get { return _password; }
            set { _password = value; OnPropertyChanged("Password"); }
        }
        public string CloudID
        { 
            get { return _cloudID; }
            set { _cloudID = value; OnPropertyChanged("CloudID"); }
        }
        public int Port
        {
            get { return _port; }
            set { _port = value; OnPropertyChanged("Port"); }
        }
        public int Protocol
        {
            get { return _protocol; }
            set { _protocol = value; OnPropertyChanged("Protocol"); }
        }
        public string Site
        {
            get {
                string str = "";
                if (_protocol == 0)
                {
                    str = "http://" + Address + ":" + Port.ToString();
                }
                else
                {
                    str = "https://" + Address + ":" + Port.ToString();
                }
                return str;
            }
        }
        /// <summary>
        /// Milliseconds between refreshes; InitailCGI sets 3000, and only Login reads it when
        /// building the timer, so a new value applies from the next login.
        /// </summary>
        public int UpdateListInterval { get; set; }

        public TorrentListVM TorrentList { get; set; }
        /// <summary>
        /// Selecting an RSS feed or a search entry loads its contents at once, which opens a modal
        /// wait dialog from inside this setter; other item types and null only raise the notice.
        /// </summary>
        public TRItemVM TRSelectedItem
        {
            get { return _trSelectedItem; }
            set 
            { 
                _trSelectedItem = value;
                OnPropertyChanged("TRSelectedItem");
                if (_trSelectedItem != null && _trSelectedItem.ItemType == TRItemType.RSS)
                    GetRssItemList();
                else if (_trSelectedItem != null && _trSelectedItem.ItemType == TRItemType.SEARCH)
                    GetSearchResultList();
            }
        }
        /// <summary>
        /// Holds the RSS feeds and torrent searches; On_Timer_Get_List refreshes both on every
        /// connected pass.
        /// </summary>
        public TRItemCollection TRItems { get; set; }

        public bool IsConnected
        {
            get { return _isConnected; }
            set { _isConnected = value; OnPropertyChanged("IsConnected"); }
        }

        public bool IsAdmin
        {
            get { return _isAdmin; }
            private set { _isAdmin = value; OnPropertyChanged("IsAdmin"); }
        }

        /// <summary>
        /// Also raises IsAllCompleted and HasError, since the view reads both whenever the read
        /// state changes.
        /// </summary>
        public bool IsRead
        {
            get { return _isRead; }
            set 
            { 
                _isRead = value;
                OnPropertyChanged("IsRead");
                OnPropertyChanged("IsAllCompleted");
                OnPropertyChanged("HasError");
            }
        }

        /// <summary>
        /// True only when the list has been read, is not empty, and no task is Downloading, Queued
        /// or Waiting. A task whose Status is any other text, including "Error", counts as done, so
        /// one finished task and one errored task with IsRead true gives true.
        /// </summary>
        public bool IsAllCompleted
        {
            get {
                if (IsRead) return false; //no Unread

                if (TorrentList.TorrentInfoCollection.Count == 0) return false; //no task
                foreach (TorrenInfoVM item in TorrentList.TorrentInfoCollection)
                {
                    if (item.Status == "Downloading" || item.Status == "Queued" || item.Status == "Waiting")
                        return false; //it isn't all completed
                }
                return true;
            }
        }
        /// <summary>
        /// True as soon as any task's Status is exactly "Error"; an empty list gives false.
        /// </summary>
        public bool HasError
        {
            get {
                foreach (TorrenInfoVM item in TorrentList.TorrentInfoCollection)
                {
                    if (item.Status == "Error") return true;
                }
                return false;
            }   
        }

        /// <summary>
        /// Uses the same part-by-part numeric comparison as Login, so "1.0.10.r1" is newer than
        /// "1.0.3.r917". Unknown (null) versions are never obsolete.
        /// </summary>
        public bool IsObsolete
        {
            get 
            {
                if (CurDCVersion == null) return false;
                return ToVersion(CurDCVersion) < ToVersion(Minimum_Version);
            }
        }

        public bool IsFirstLogin
        {
            get { return _isFirstLogin; }
            set { _isFirstLogin = value; OnPropertyChanged("IsFirstLogin"); }
        }

        /// <summary>
        /// Also raises IsObsolete and ObsoleteTip, since both are computed from this value.
        /// </summary>
        public string CurDCVersion
        {
            get { return _curDCVersion; }
            set { 
                _curDCVersion = value; 
                OnPropertyChanged("CurDCVersion");
                OnPropertyChanged("IsObsolete");
                OnPropertyChanged("ObsoleteTip");
            }
        }

        /// <summary>
        /// Fills a localized template with four values in order: a fixed app name, the current
        /// version, the minimum version and this program's title.
        /// </summary>
        public string ObsoleteTip
        {
            get 
            {
                string str = string.Format(Utility.LanguageControl.Get_String("str_version_obsolete"), "Download Center", CurDCVersion, Minimum_Version, Utility.LanguageControl.Get_String("afx_str_app_title"));
                return str; 
            }
        }

        /// <summary>
        /// Used wherever the object is shown as text; it gives null until a name is known.
        /// </summary>
        public override string ToString()
        {
            return ServerName;
        }
        #endregion

        #region CommandKeys & Executors
        /// <summary>
        /// Set by the owner; it receives one of the CmdKey constants and this instance, and its
        /// bool result is not read here.
        /// </summary>
        public Func<string, NasVM, bool> CommandAction { get; set; }

        /// <summary>
        /// Made on first read and cached, so bindings get the same command object every time; the
        /// command parameter is ignored.
        /// </summary>
        public CommandBase CmdRemoveNas
        {
            get
            {
                if (_cmdRemoveNas == null)
                {
                    _cmdRemoveNas = new CommandBase((param) =>
                    {
                        _Command_Execute(CmdKey_Remove_Nas);
                    });
                }

                return _cmdRemoveNas;
            }
        }

        /// <summary>
        /// Cached like CmdRemoveNas; it only forwards the connect key to the owner.
        /// </summary>
        public CommandBase CmdConnectNas
        {
            get
            {
                if (_cmdConnectNas == null)
                {
                    _cmdConnectNas = new CommandBase((param) =>
                    {
                        _Command_Execute(CmdKey_Connect_Nas);
                    });
                }

                return _cmdConnectNas;
            }
        }

        /// <summary>
        /// Cached like the other commands; the owner decides how the reconnect dialog is closed.
        /// </summary>
        public CommandBase CmdCloseReconnectDialog
        {
            get
            {
                if (_cmdCloseReconnectDialog == null)
                {
                    _cmdCloseReconnectDialog = new CommandBase((param) =>
                    {
                        _Command_Execute(CmdKey_Close_Reconnect_Dialog);
                    });
                }

                return _cmdCloseReconnectDialog;
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Runs three chained background steps: authenticate, check that the server app exists and
        /// is new enough, and check that the user may use it and has a default folder. Each step
        /// returns false to skip the rest, and each failure shows its own message on the UI thread.
        /// When all pass, the list is fetched once and a fresh refresh timer starts. With
        /// bShowWaitDlg false, this returns at once while the chain runs on.
        /// </summary>
        public void Login(bool bShowWaitDlg = true, bool bIsOnWizard = false)
        {
            // Cancelled only when the wait dialog returns true; the token then keeps any
            // continuation that has not begun from starting.
            CancellationTokenSource cts = new CancellationTokenSource();
            CancellationToken token = cts.Token;
            // Made on the calling thread; the continuations reach it only through the dispatcher.
            Dlg_Wait_NAS_Response waitDlg = new UI.Dialog.Dlg_Wait_NAS_Response();
            
            Task<bool> loginTask = Task.Factory.StartNew(
                () =>
                {
                    _cgi.Login(Site, UserName, Password);

                    // _cgi.IsLogin decides success, and the server name and admin flag are read
                    // from _cgi only after it is true.
                    if (!_cgi.IsLogin)
                    {
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            MessageDialog.Show(Application.Current.MainWindow, MessageDialogButton.OK,
                                        Utility.LanguageControl.Get_String("str_error_loginfail"), null);
                        }));
                        return false;
                    }

                    // These property sets raise their change notices from the worker thread.
                    ServerName = _cgi.ServerName;
                    IsAdmin = _cgi.IsAdmin;
                    _cgi.UserName = UserName;
                    return true;
                }, token).ContinueWith<bool>(                
                    x =>
                    {
                        // A false from the step before is passed straight on, so only the first
                        // failure shows a message.
                        if (!x.Result) return false;
                        bool bIsExist = false;
                        string curDCVersion = "";


                        // Both values start as false and "" and are filled by ref.
                        _cgi.AskAppDCExist(ref bIsExist, ref curDCVersion);
                        if (!bIsExist)
                        {
                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                MessageDialog.Show(Application.Current.MainWindow, MessageDialogButton.OK,
                                            Utility.LanguageControl.Get_String("str_error_app_notexist"), null);
                            }));
                            return false;
                        }
                        CurDCVersion = curDCVersion;

                        // A null from the registry keeps the current minimum.
                        string needVersion = RegOpration.RegMethod.Get_Minimun_Version();
                        Minimum_Version = needVersion == null ? Minimum_Version : needVersion;

                        // Compared part by part as numbers, so "1.0.10.r1" is newer than
                        // "1.0.3.r917".
                        if (ToVersion(CurDCVersion) < ToVersion(Minimum_Version))
                        {
                            // Only the setup wizard shows the obsolete message here. Elsewhere the
                            // step fails with no message, though IsObsolete can already report it
                            // because CurDCVersion was set above.
                            if (bIsOnWizard)
                            {
                                Application.Current.Dispatcher.Invoke((Action)(() =>
                                {
                                    MessageDialog.Show(Application.Current.MainWindow, MessageDialogButton.OK,
                                                ObsoleteTip, null);
                                }));
                            }
                            return false;
                        }
                        return true;
                    }, token).ContinueWith<bool>(
                    x =>
                    {
                        if (!x.Result) return false;
                        bool bIsAccessGranted = false;

                        // Filled by ref; it starts false, so the login stops unless the call sets
                        // it to true.
                        _cgi.CheckAppAccessible(ref bIsAccessGranted);
                        if (!bIsAccessGranted)
                        {
                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                MessageDialog.Show(Application.Current.MainWindow, MessageDialogButton.OK,
                                            Utility.LanguageControl.Get_String("str_error_user_notaccess"), null);
                            }));
                            return false;
                        }

                        ButtonResult dlgRet = ButtonResult.OK;
                        string defDir = "";
                        // The default folder is read on the UI thread because an empty answer
                        // opens Dlg_User_Initial there. Cancelling that dialog ends the login, and
                        // any other result goes on.
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            defDir = _cgi.GetDefaultDir();
                            if (defDir == null || defDir == "")
                            {
                                UI.Dialog.Dlg_User_Initial dlgInitialUser = new UI.Dialog.Dlg_User_Initial(_cgi);
                                dlgInitialUser.Owner = Application.Current.MainWindow;
                                dlgRet = dlgInitialUser.ShowBaseDialog();
                            }
                        }));
                        if (dlgRet == ButtonResult.Cancel) return false;

                        // The field is set before the first refresh so On_Timer_Get_List sees the
                        // box as connected. The property is set afterwards to raise the change
                        // notice; a refresh that lost the connection has already cleared it.
                        _isConnected = true;
                        On_Timer_Get_List(null, null);
                        IsConnected = _isConnected;
                        // Returns whatever the first refresh left, so a box that dropped during
                        // that refresh fails the login and gets no timer.
                        return _isConnected;
                    }, token);

            // Closes the wait dialog whatever the chain returned, and builds the timer only on
            // success.
            loginTask.ContinueWith(
                x =>
                {
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        if (waitDlg.IsVisible)
                        {
                            waitDlg.Close();
                        }
                    }));

                    if (loginTask.Result)
                    {
                        #region Update List Timer
                        // An earlier timer is disposed and replaced, so a repeated login does not
                        // leave the old timer firing the handler.
                        if (_timerGetList == null)
                        {
                            _timerGetList = new Timer();
                        }
                        else
                        {
                            _timerGetList.Dispose();
                            _timerGetList = new Timer();
                        }

                        _timerGetList.Interval = UpdateListInterval;
                        _timerGetList.Elapsed += new ElapsedEventHandler(On_Timer_Get_List);
                        // AutoReset off means only On_Timer_Get_List re-arms the timer, and it
                        // does so only after a connected pass, so ticks from the timer alone never
                        // overlap.
                        _timerGetList.AutoReset = false;
                        _timerGetList.Start();
                        #endregion
                    }


                }, token);

            // ShowDialog blocks until a continuation closes the dialog or the user cancels it;
            // only a true result counts as a cancel and fires the token.
            if (bShowWaitDlg)
            {
                waitDlg.Owner = Application.Current.MainWindow;
                if (waitDlg.ShowDialog() == true)
                {
                    cts.Cancel();
                }
            }
        }

        /// <summary>
        /// Stops the timer, waits until no refresh is running, then marks the box disconnected
        /// without a change notice and ends the server session. Errors from stopping the timer,
        /// such as when no login ever built one, are ignored.
        /// </summary>
        public void Logout()
        {
            try { _timerGetList.Stop(); }
            catch (Exception exc) { }

            // Waits with no time limit until _isUpdatingList clears.
            SpinWait.SpinUntil(() => { return (!_isUpdatingList); });

            // The field is set rather than the property, so no IsConnected notice fires, and a
            // tick already queued sees false and fetches nothing.
            _isConnected = false;
            _cgi.Logout();
        }

        /// <summary>
        /// Asks for links, then routes them by type. One torrent goes through AddTorrent with the
        /// chosen folder and dialog flag, several go through the multi-upload wizard, and none does
        /// nothing. All URLs go to AddURL together, and other link types are ignored.
        /// </summary>
        public void AddDownloadTask()
        {
            LinkTypeDataVM linkDataVM = new LinkTypeDataVM();
            linkDataVM.DefaultDir = _cgi.GetDefaultDir();
            
            // The dialog gets a ref to the same object and fills its LinkType, Paths and options;
            // they are read only after OK.
            ButtonResult dlgRet = new UI.Dialog.Dlg_Link_Ask(ref linkDataVM)
            {
                OnBrowseFolderExecute = GetCgiCtrl,
                Owner = Application.Current.MainWindow
            }.ShowBaseDialog();

            if (dlgRet != ButtonResult.OK) return;
            switch(linkDataVM.LinkType)
            {
                case (int)LinkDataType.TORRENT:
                    if (linkDataVM.Paths.Count == 1)
                        AddTorrent(linkDataVM.Paths.ElementAt(0), linkDataVM.DefaultDir, linkDataVM.ShowDialog);
                    else if(linkDataVM.Paths.Count == 0)
                        return;
                    else
                        AddTorrents(linkDataVM.Paths);
                    break;
                case (int)LinkDataType.URL:
                    AddURL(linkDataVM.Paths, linkDataVM.DefaultDir,
                        linkDataVM.AuthEnable, linkDataVM.UserName, linkDataVM.Password,
                        linkDataVM.AutoTorrentEnable, linkDataVM.ShowDialog);
                    break;
            }
        }
        /// <summary>
        /// Adds one torrent from a local file or from a link. Both branches fill upTorrentData,
        /// which then goes to the content dialog unless showContentDlg is false. A nonzero return
        /// from either server call shows the same error and stops.
        /// </summary>
        public void AddTorrent(string path, string defDir = null, bool showContentDlg = true)
        {
            UpTorrentData upTorrentData = new UpTorrentData();
            // A second character of ':' marks a local path such as C:\a.torrent, which is
            // uploaded; anything else, such as an http link, is handed to the server to fetch.
            // Strings shorter than two characters give '\0' and take the link branch.
            if (path.ElementAtOrDefault(1) == ':') //is file path
            {
                if (_cgi.UploadTorrent(path, ref upTorrentData) != 0)
                {
                    MessageDialog.Show(Application.Current.MainWindow, MessageDialogButton.OK,
                        Utility.LanguageControl.Get_String("str_error_unable_add_torrent_url"), null);
                    return;
                }
            }
            else
            {
                if (_cgi.AddTorrentUrl(path, ref upTorrentData) != 0)
                {
                    MessageDialog.Show(Application.Current.MainWindow, MessageDialogButton.OK,
                        Utility.LanguageControl.Get_String("str_error_unable_add_torrent_url"), null);
                    return;
                }
            }

            // The admin flag from login goes to the content view model along with the torrent's
            // data.
            UpTorrentDataVM upTorrentDataVM = new UpTorrentDataVM(upTorrentData, IsAdmin);

            // A null folder falls back to the server's default folder; any other value, even "",
            // is used as given.
            if (defDir == null)
                upTorrentDataVM.DefaultDir = _cgi.GetDefaultDir();
            else
                upTorrentDataVM.DefaultDir = defDir;

            if (showContentDlg)
            {
                ButtonResult dlgRet = new UI.Dialog.Dlg_Task_Content_Ask(ref upTorrentDataVM)
                {
                    OnBrowseFolderExecute = GetCgiCtrl,
                    Owner = Application.Current.MainWindow
                }.ShowBaseDialog();

                // A cancel in the content dialog sends nothing further to the server.
                if (dlgRet == ButtonResult.OK)
                    _cgi.AddTorrent(upTorrentDataVM.DefaultDir, upTorrentDataVM.IsAddTop, upTorrentData);
            }
            else
            {
                _cgi.AddTorrent(upTorrentDataVM.DefaultDir, upTorrentDataVM.IsAddTop, upTorrentData);
            }
        }
        /// <summary>
        /// The wizard leaves its results in Application.Current.Properties under "MultiUpResult".
        /// Each entry then gets its own content dialog, and only entries confirmed with OK are
        /// added.
        /// </summary>
        public void AddTorrents(List<string> paths)
        {
            UI.Dialog.Wizard.Page_MultiUpload_Ask multiUploadPage = new UI.Dialog.Wizard.Page_MultiUpload_Ask(paths, _cgi);
            ASTUIWidget.Wizards.WizardResult dlgRet = ASTUIWidget.Wizards.Wizard.Show(Application.Current.MainWindow, multiUploadPage, true);

            if (dlgRet == ASTUIWidget.Wizards.WizardResult.Finished)
            {
                // Read only after the wizard finishes; the as cast gives null when the key holds
                // no list of this type.
                List<UpTorrentDataVM> upTorrentDataVMs = Application.Current.Properties["MultiUpResult"] as List<UpTorrentDataVM>;
                for(int i=0;i<upTorrentDataVMs.Count;i++)
                {
                    UpTorrentDataVM upTorrentDataVM = upTorrentDataVMs.ElementAt(i);
                    ButtonResult contentRet = new UI.Dialog.Dlg_Task_Content_Ask(ref upTorrentDataVM)
                    {
                        OnBrowseFolderExecute = GetCgiCtrl,
                        Owner = Application.Current.MainWindow
                    }.ShowBaseDialog();
                    if (contentRet == ButtonResult.OK)
                        _cgi.AddTorrent(upTorrentDataVM.DefaultDir, upTorrentDataVM.IsAddTop, upTorrentDataVM.GetData());
                }
            }
        }
        
        /// <summary>
        /// Only BT tasks can be edited, and the timer is paused for the length of the dialog. The
        /// full info is fetched, shown as content, and on OK its file list is rebuilt from the
        /// dialog and sent back with TorrentSet.
        /// </summary>
        public void EditTorrent(TorrenInfoVM vm)
        {
            if (vm.Type != "BT") return;

            _timerGetList.Stop();

            TorrenInfo info = vm.GetInfo();
            _cgi.GetTorrentInfo(vm.ID, ref info);

            UpTorrentData upTorrentData = new UpTorrentData();
            upTorrentData.Content = info.TorrentContent;
            upTorrentData.Name = info.Name;
            upTorrentData.Size = info.Size;
            UpTorrentDataVM upTorrentDataVM = new UpTorrentDataVM(upTorrentData, IsAdmin);
            upTorrentDataVM.DefaultDir = _cgi.GetDefaultDir();
            // Marks the data as an existing task rather than a new upload.
            upTorrentDataVM.IsNewData = false;

            ButtonResult dlgRet = new UI.Dialog.Dlg_Task_Content_Ask(ref upTorrentDataVM)
            {
                OnBrowseFolderExecute = GetCgiCtrl,
                Owner = Application.Current.MainWindow
            }.ShowBaseDialog();

            if (dlgRet == ButtonResult.OK)
            {
                // Cleared and refilled in the dialog's order, so the info sent carries exactly the
                // rows the dialog ended with.
                info.TorrentContent.Clear();

                foreach ( TorrentContentVM item in upTorrentDataVM.ContentList)
                {
                    info.TorrentContent.Add(item.GetContent());
                }

                _cgi.TorrentSet(info);
            }

            _timerGetList.Start();
        }
        /// <summary>
        /// Joins the URLs into one parameter, dropping carriage returns but keeping line feeds; for
        /// example ["a\r\n", "b"] becomes "a\nb". With bShowDialog, the server returns any torrents
        /// it found, and each is offered in a content dialog; otherwise the call runs and one
        /// refresh follows. The timer is stopped for the whole method.
        /// </summary>
        public void AddURL(List<string> urlPath, string defaultDir, bool bAuth, string account, string password, bool autoTorrent, bool bShowDialog)
        {
            CancellationTokenSource cts = new CancellationTokenSource();
            CancellationToken token = cts.Token;
            Dlg_Wait_NAS_Response waitDlg = new UI.Dialog.Dlg_Wait_NAS_Response();

            _timerGetList.Stop();
            if (bShowDialog)
            {
                string cgiPathParam = "";
                foreach (string urlP in urlPath)
                {
                    cgiPathParam += urlP.Replace("\r", "");
                }
                List<UpTorrentData> data = new List<UpTorrentData>();
                // data is captured and filled by ref inside the task; it is read below only when
                // the task has completed.
                Task downloadAddTask = Task.Factory.StartNew(() => _cgi.DownloadAdd(cgiPathParam, defaultDir,
                    bAuth, account, password, autoTorrent, bShowDialog, ref data), token);
                downloadAddTask.ContinueWith(
                    x =>
                    {
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            if (waitDlg.IsVisible)
                            {
                                waitDlg.Close();
                            }
                        }));
                    });

                // Blocks until the continuation closes the dialog or the user cancels it.
                waitDlg.Owner = Application.Current.MainWindow;
                if (waitDlg.ShowDialog() == true)
                {
                    cts.Cancel();
                }

                // Read after the wait, so every offered torrent starts with the server's default
                // folder rather than defaultDir.
                string defDir = _cgi.GetDefaultDir();
                // After a cancel the background call may still be filling data, so no torrent is
                // asked about then.
                foreach (UpTorrentData tdata in downloadAddTask.IsCompleted ? data : new List<UpTorrentData>())
                {
                    UpTorrentDataVM upTorrentDataVM = new UpTorrentDataVM(tdata, IsAdmin);
                    upTorrentDataVM.DefaultDir = defDir;

                    ButtonResult dlgRet = new UI.Dialog.Dlg_Task_Content_Ask(ref upTorrentDataVM)
                    {
                        OnBrowseFolderExecute = GetCgiCtrl,
                        Owner = Application.Current.MainWindow
                    }.ShowBaseDialog();

                    if (dlgRet == ButtonResult.OK)
                        _cgi.AddTorrent(upTorrentDataVM.DefaultDir, upTorrentDataVM.IsAddTop, tdata);
                }
            }
            else
            {
                // Here data stays inside the task; only the refresh in the next continuation shows
                // the new downloads.
                Task downloadAddTask = Task.Factory.StartNew(() =>
                {
                    string cgiPathParam = "";
                    foreach (string urlP in urlPath)
                    {
                        cgiPathParam += urlP.Replace("\r", "");
                    }
                    List<UpTorrentData> data = new List<UpTorrentData>();
                    _cgi.DownloadAdd(cgiPathParam, defaultDir, bAuth, account, password, autoTorrent, bShowDialog, ref data);
                }, token);
                // The refresh is skipped if the wait was cancelled before it began, but the
                // dialog-closing step has no token and always runs.
                downloadAddTask.ContinueWith((x) => { On_Timer_Get_List(null, null); }, token).ContinueWith(
                    x =>
                    {
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            if (waitDlg.IsVisible)
                            {
                                waitDlg.Close();
                            }
                        }));
                    });

                waitDlg.Owner = Application.Current.MainWindow;
                if (waitDlg.ShowDialog() == true)
                {
                    cts.Cancel();
                }
            }

            // Restarted as soon as the wait dialog closes, even if background work is still
            // running.
            _timerGetList.Start(); 
        }

        /// <summary>
        /// Loads the items of the selected RSS feed on a worker and updates that feed's view model
        /// on the UI thread. The selection is read inside the task, and a selection that is not a
        /// feed does nothing. A nonzero result leaves the items as they were.
        /// </summary>
        public void GetRssItemList()
        {
            CancellationTokenSource cts = new CancellationTokenSource();
            CancellationToken token = cts.Token;

            Dlg_Wait_NAS_Response waitDlg = new UI.Dialog.Dlg_Wait_NAS_Response();
            Task rssItemListTask = Task.Factory.StartNew(
                () =>
                {
                    RSSFeedDataVM sel = _trSelectedItem as RSSFeedDataVM;
                    if (sel == null) return;
                    RSSFeedData data = new RSSFeedData();
                    data.ID = sel.ID;
                    if (_cgi.RSSItemList(ref data) == 0)
                    {
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            sel.UpdateItemList(data);
                        }));
                    }
                }, token).ContinueWith(
                    x =>
                    {
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            if (waitDlg.IsVisible)
                            {
                                waitDlg.Close();
                            }
                        }));
                    });

            waitDlg.Owner = Application.Current.MainWindow;
            if (waitDlg.ShowDialog() == true)
            {
                cts.Cancel();
            }
        }

        /// <summary>
        /// Adds a feed, then looks for it up to three times, one second apart, among the feeds the
        /// refresh pass puts in TRItems. It selects the first with the same name whose IsUpdate is
        /// false, and the TRSelectedItem setter then loads that feed's items.
        /// </summary>
        public void AddRssFeed()
        {
            Dlg_Rss_Add dlg = new Dlg_Rss_Add();
            dlg.Owner = Application.Current.MainWindow;
            ButtonResult dlgRet = dlg.ShowBaseDialog();

            if (dlgRet != ButtonResult.OK) return;

            CancellationTokenSource cts = new CancellationTokenSource();
            CancellationToken token = cts.Token;
            Dlg_Wait_NAS_Response waitDlg = new UI.Dialog.Dlg_Wait_NAS_Response();
            Task rssFeedAddTask = Task.Factory.StartNew(() =>
                {
                    if(_cgi.RssFeedAdd(dlg.Result.Name, dlg.Result.Url, dlg.Result.Interval) != 0)
                    {
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                MessageDialog.Show(Application.Current.MainWindow, MessageDialogButton.OK,
                                            Utility.LanguageControl.Get_String("str_error_unable_add_rss_feed"), null);
                            }));
                        return false;
                    }
                    return true;
                }, token).ContinueWith(
                    (x) =>
                    {
                        // A failed add closes the dialog at once, with no search for the new feed.
                        if(!x.Result)
                        {
                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                if (waitDlg.IsVisible)
                                {
                                    waitDlg.Close();
                                }
                            }));
                            return;
                        }

                        // Up to three tries, each after a one-second wait; a feed that appears by
                        // the second pass is selected then and the loop stops.
                        for(int count=0;count<3;count++)
                        {
                            // The condition is never true, so this just waits out the 1000 ms
                            // timeout.
                            SpinWait.SpinUntil(()=>{ return(false); }, 1000);
                            foreach(TRItemVM item in TRItems.GetRssData())
                            {
                                RSSFeedDataVM vm = item as RSSFeedDataVM;
                                // Matched by name, skipping entries whose IsUpdate is true.
                                if(vm.Name == dlg.Result.Name && vm.IsUpdate == false)
                                {
                                    // Invoke returns only after the setter, and the item load it
                                    // starts, has run on the UI thread, so the check below sees
                                    // the new selection.
                                    Application.Current.Dispatcher.Invoke(() => 
                                        { TRSelectedItem = item; } );
                                    break;
                                }
                            }
                            // Ends the tries once the selection carries the new feed's name.
                            if (TRSelectedItem != null && TRSelectedItem.Name == dlg.Result.Name)
                                break;
                        }
                       
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            if (waitDlg.IsVisible)
                            {
                                waitDlg.Close();
                            }
                        }));
                    });

            waitDlg.Owner = Application.Current.MainWindow;
            if (waitDlg.ShowDialog() == true)
            {
                cts.Cancel();
            }
        }

        /// <summary>
        /// Fetches the filter list first and gives up with no message on a nonzero result. The
        /// dialog gets the current feeds and reaches the server through GetCgiCtrl.
        /// </summary>
        public void OpenRssManager()
        {
            List<RSSFilterData> lsRSSFilter = new List<RSSFilterData>();
            if (_cgi.RSSFilterList(ref lsRSSFilter) != 0 ) return;

            RSSFilterListVM vm = new RSSFilterListVM(lsRSSFilter);
            vm.RequestCGI += new RSSFilterListVM.DelegateRequestCGIMethod(GetCgiCtrl);
            
            foreach(RSSFeedDataVM item in TRItems.GetRssData())
                vm.FeedCollection.Add(item);

            Dlg_Rss_Filter dlg = new Dlg_Rss_Filter(vm);
            dlg.Owner = Application.Current.MainWindow;
            dlg.ShowBaseDialog();
        }

        /// <summary>
        /// For the selected search, fetches results with its category, order and sort, then its
        /// category list. Each part updates the view only when its call returns 0, so one can
        /// succeed without the other.
        /// </summary>
        public void GetSearchResultList()
        {
            CancellationTokenSource cts = new CancellationTokenSource();
            CancellationToken token = cts.Token;

            Dlg_Wait_NAS_Response waitDlg = new UI.Dialog.Dlg_Wait_NAS_Response();
            Task searchResultTask = Task.Factory.StartNew(
                () =>
                {
                    TorrentSearchDataVM sel = _trSelectedItem as TorrentSearchDataVM;
                    if (sel == null) return;

                    List<TorrentSearchResult> searchResult = new List<TorrentSearchResult>();
                    // The second argument is always empty here; the search is found by its name.
                    if (_cgi.GetSearchTorrentResponse(sel.Name, "", sel.CurSelCategory, sel.OrderBy, sel.SortBy, ref searchResult) == 0)
                    {
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            sel.UpdateResultList(searchResult);
                        }));
                    }

                    List<string> categoryList = new List<string>();
                    if (_cgi.GetSearchTorrentCategory(sel.Name, ref categoryList) == 0)
                    {
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            sel.UpdateCategoryList(categoryList);
                        }));
                    }
                    
                }, token).ContinueWith(
                    x =>
                    {
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            if (waitDlg.IsVisible)
                            {
                                waitDlg.Close();
                            }
                        }));
                    });

            waitDlg.Owner = Application.Current.MainWindow;
            if (waitDlg.ShowDialog() == true)
            {
                cts.Cancel();
            }
        }

        /// <summary>
        /// Sends the search, then polls the result index once a second until this search ID is
        /// marked finished, and selects it. The poll ends when the server reports the search
        /// finished or the user cancels the wait dialog.
        /// </summary>
        public void AddTorrentSearch(string keyword)
        {
            _timerGetList.Stop();

            TorrentSearchData searchData = new TorrentSearchData();
            CancellationTokenSource cts = new CancellationTokenSource();
            CancellationToken token = cts.Token;

            Dlg_Wait_NAS_Response waitDlg = new UI.Dialog.Dlg_Wait_NAS_Response();

            Task.Factory.StartNew(
                () =>
                {
                    // Fills searchData by ref with the new SearchID that the polling below matches
                    // on.
                    _cgi.GetSearchTorrentResquest(keyword, ref searchData);
                }, token).ContinueWith(
                    x =>
                    {
                        List<TorrentSearchData> lsData = new List<TorrentSearchData>();
                        TorrentSearchData data = null;
                        // Polls until the entry is found and Finished, or until the token is
                        // cancelled. WaitOne(1000) returns true on cancel and false after a
                        // second, so a search that is done on the third poll ends after about two
                        // seconds of waiting.
                        do
                        {
                            _cgi.GetSearchTorrentResponseIndex(ref lsData);
                            data = lsData.Where(d=>d.SearchID == searchData.SearchID).FirstOrDefault();
                        } while ((data == null || !(data.Finished)) && !token.WaitHandle.WaitOne(1000));
                        
                        // Runs also when the loop ended by cancel, so the index from the last poll
                        // still replaces the search list.
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            TRItems.UpdateSearchList(lsData);
                        }));
                    }, token).ContinueWith(
                    x =>
                    {
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            // This step has no token, so it runs even after a cancel, and it
                            // selects null when the search is not in the list.
                            TRSelectedItem = TRItems.Where(vm => vm.ID == searchData.SearchID).FirstOrDefault();
                        }));
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            if (waitDlg.IsVisible)
                            {
                                waitDlg.Close();
                            }
                        }));
                    });

            waitDlg.Owner = Application.Current.MainWindow;
            if (waitDlg.ShowDialog() == true)
            {
                cts.Cancel();
            }

            // Restarted as soon as the wait dialog closes, while the steps above may still be
            // running.
            _timerGetList.Start(); 
        }

        /// <summary>
        /// The preferences dialog gets this instance's client and works with the server through it.
        /// </summary>
        public void OpenPreferences()
        {
            UI.Dialog.Dlg_Preferences dlg = new UI.Dialog.Dlg_Preferences(_cgi);
            dlg.Owner = Application.Current.MainWindow;
            dlg.ShowBaseDialog();
        }

        /// <summary>
        /// Removes one tracker from a task and reports a nonzero result. It then waits until no
        /// refresh is running and refreshes once, so the tracker list shows the change while the
        /// wait dialog is up.
        /// </summary>
        public void TrackerRemove(string torrentID, string trackerID)
        {
            CancellationTokenSource cts = new CancellationTokenSource();
            CancellationToken token = cts.Token;

            _timerGetList.Stop();
            Dlg_Wait_NAS_Response waitDlg = new UI.Dialog.Dlg_Wait_NAS_Response();
            Task tracerRemoveTask = Task.Factory.StartNew(
                    () =>
                    {
                        if (_cgi.TrackerRemove(torrentID, trackerID) != 0)
                        {
                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                MessageDialog.Show(Application.Current.MainWindow, MessageDialogButton.OK,
                                    Utility.LanguageControl.Get_String("str_cannot_remove_tracker"), null);
                            }));
                        }
                    }, token).ContinueWith(
                    x =>
                    {
                        // Waits with no time limit until no other refresh is running, then starts
                        // its own.
                        SpinWait.SpinUntil(() => { return (!_isUpdatingList); });
                        On_Timer_Get_List(null, null);
                    }, token).ContinueWith(
                    x =>
                    {
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            if (waitDlg.IsVisible)
                            {
                                waitDlg.Close();
                            }
                        }));
                    });

            waitDlg.Owner = Application.Current.MainWindow;
            if (waitDlg.ShowDialog() == true)
            {
                cts.Cancel();
            }

            _timerGetList.Start();
        }

        /// <summary>
        /// Asks for the tracker first, and nothing is sent on cancel. The task ID and dlg.Result go
        /// to the server as they are, and then a refresh follows, as in TrackerRemove.
        /// </summary>
        public void TrackerAdd(TorrenInfoVM TorrentInfo)
        {
            Dlg_Tracker_Add dlg = new Dlg_Tracker_Add();
            dlg.Owner = Application.Current.MainWindow;
            ButtonResult dlgRet = dlg.ShowBaseDialog();

            if (dlgRet != ButtonResult.OK) return;
            
            CancellationTokenSource cts = new CancellationTokenSource();
            CancellationToken token = cts.Token;

            _timerGetList.Stop();
            Dlg_Wait_NAS_Response waitDlg = new UI.Dialog.Dlg_Wait_NAS_Response();
            Task tracerAddTask = Task.Factory.StartNew(
                    () =>
                    {
                        long errorCode = _cgi.TrackerAdd(TorrentInfo.ID.ToString(), dlg.Result);
                        if (errorCode != 0)
                        {
                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                MessageDialog.Show(Application.Current.MainWindow, MessageDialogButton.OK,
                                    Utility.LanguageControl.Get_String("str_cannot_add_tracker"), null);
                            }));
                        }
                    }, token).ContinueWith(
                    x =>
                    {
                        SpinWait.SpinUntil(() => { return (!_isUpdatingList); });
                        On_Timer_Get_List(null, null);
                    }, token).ContinueWith(
                    x =>
                    {
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            if (waitDlg.IsVisible)
                            {
                                waitDlg.Close();
                            }
                        }));
                    });

            waitDlg.Owner = Application.Current.MainWindow;
            if (waitDlg.ShowDialog() == true)
            {
                cts.Cancel();
            }

            _timerGetList.Start();

        }
        #endregion

        #region private methods
        /// <summary>
        /// Does nothing when no owner has set CommandAction.
        /// </summary>
        private void _Command_Execute(string cmdKey)
        {
            if (CommandAction != null)
                CommandAction(cmdKey, this);
        }

        /// <summary>
        /// Drops the letters, such as the "r" of "1.0.3.r917", so the parts compare as numbers; a
        /// text that is still no version gives 0.0.
        /// </summary>
        private static Version ToVersion(string text)
        {
            Version version;
            return Version.TryParse(Regex.Replace(text ?? "", "[^0-9.]", ""), out version) ? version : new Version();
        }

        /// <summary>
        /// Shared by both constructors: it makes the client and the two child lists, wires their
        /// commands to the handlers below, and sets the 3000 ms interval. No server call happens
        /// here; the box stays unconnected until Login.
        /// </summary>
        private void InitailCGI()
        {
            _cgi = new CgiCtrl();
            TorrentList = new TorrentListVM();
            TRItems = new TRItemCollection();

            TorrentList.OnTorrentCommandExecute += new TorrentListVM.DelegateTorrentCommandMethod(On_Torrent_Command_Execute);
            TorrentList.OnTrackerCommandExecute += new Func<string, TorrenInfoVM, TrackerDataVM, bool>(On_Tracker_Command_Execute);
            TRItems.OnRssItemCommandExecute += new TRItemCollection.DelegateRssItemCommandMethod(On_RssItem_Command_Execute);
            TRItems.OnRssFeedCommandExecute += new TRItemCollection.DelegateRssFeedCommandMethod(On_RssFeedCommand_Execute);
            TRItems.OnSearchDataCommandExecute += new TRItemCollection.DelegateSearchDataCommandMethod(On_SearchDataCommand_Excute);

            UpdateListInterval = 3000;        
        }

        /// <summary>
        /// One refresh pass, run by the timer and also called directly after actions. It fetches
        /// the task list, the selected BT task's details, the RSS feeds and the search index, and
        /// pushes each into the view models on the UI thread. A failure on the first two shows the
        /// connection error and ends the pass; failures on feeds or searches are skipped.
        /// </summary>
        private void On_Timer_Get_List(object sender, ElapsedEventArgs e)
        {
            using Mutex Updating_List = new Mutex(false, "UpdateList");
            // The mutex is named, so passes from every instance in this process, and from any
            // process using the same name, run one at a time.
            Updating_List.WaitOne();
            _isUpdatingList = true;
            // When not connected nothing is fetched and the timer is not restarted, which ends the
            // timer cycle.
            if (IsConnected)
            {
                try
                {
                    // Reuses the list's current data so GetTorrentList fills it by ref; a new one
                    // is made only when there is none yet.
                    TorrentListData torrentListData = (TorrentList.GetData() == null) ?
                        new TorrentListData() : TorrentList.GetData();

                    // Sorted by queue position, ascending; the first argument is empty.
                    if (_cgi.GetTorrentList(ref torrentListData, "", "position", "asc") == 0)
                    {
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            // Any change marks the list unread, and the completion and error flags
                            // are raised again on every successful fetch.
                            bool bIsUpdated = TorrentList.UpdateList(torrentListData);
                            if (bIsUpdated)
                            {
                                IsRead = false;
                            }

                            OnPropertyChanged("IsAllCompleted");
                            OnPropertyChanged("HasError");
                        }));
                    }
                    else
                    {
                        // Clears IsConnected and stops the timer; the flag and mutex are released
                        // here because this path returns early.
                        ShowCannotConnectMessage();
                        
                        _isUpdatingList = false;
                        Updating_List.ReleaseMutex();
                        return;
                    }
                }
                catch(Exception exc)
                { }
                try
                {
                    // Only the single current selection is refreshed, and only for BT tasks; other
                    // types get no detail call here.
                    TorrenInfoVM curSel = TorrentList.CurSelTorrentInfo;
                    if (curSel != null && curSel.Type == "BT")
                    {
                        TorrenInfo torrentInfo = curSel.GetInfo();
                        
                        if (_cgi.GetTorrentInfo(torrentInfo.ID, ref torrentInfo) == 0)
                        {                            
                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                curSel.UpdateInfo(torrentInfo);
                            }));
                        }
                        else
                        {
                            ShowCannotConnectMessage();
                            _isUpdatingList = false;
                            Updating_List.ReleaseMutex();
                            return;
                        }
                    }
                }
                catch(Exception exc)
                { }

                List<RSSFeedData> rssFeeds = new List<RSSFeedData>();
                List<TorrentSearchData> searchDatas = new List<TorrentSearchData>();
                try
                {
                    if (_cgi.GetRssFeedsList(ref rssFeeds, "", "") == 0)
                    {
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            TRItems.UpdateRssFeeds(rssFeeds);
                        }));
                    }
                }
                catch (Exception exc)
                { }

                try
                {
                    if(_cgi.GetSearchTorrentResponseIndex(ref searchDatas) == 0)
                    {
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            TRItems.UpdateSearchList(searchDatas);
                        }));
                    }
                }
                catch(Exception exc)
                { }
                
                // Null before Login has built the timer, such as during the first pass that Login
                // itself runs.
                if (_timerGetList != null)
                {
                    _timerGetList.Start();
                }

            }
            _isUpdatingList = false;
            Updating_List.ReleaseMutex();
        }

        /// <summary>
        /// Handles row commands from TorrentList. Start and stop act on every selected row, split
        /// into BT IDs and other download IDs. Move and remove also use the selection, while edit,
        /// add tracker and original-file download act on the row the command came from.
        /// </summary>
        private void On_Torrent_Command_Execute(TorrenInfoVM TorrentInfo, string CmdKey)
        {
            switch (CmdKey)
            {
                case TorrenInfoVM.CmdKey_Torrent_Remove:
                    RemoveTorrent(TorrentInfo);
                    break;
                case TorrenInfoVM.CmdKey_Torrent_Start:
                    // Runs off the UI thread with no refresh afterwards, so the new state shows at
                    // the next timer tick.
                    Task.Factory.StartNew(() =>
                    {
                        _cgi.StartTorrent(GetCurSelTorrentIDs());
                        _cgi.DownloadStart(GetCurSelDownloadIDs());
                    });
                    break;
                case TorrenInfoVM.CmdKey_Torrent_Stop:
                    Task.Factory.StartNew(() =>
                    {
                        _cgi.StopTorrent(GetCurSelTorrentIDs());
                        _cgi.DownloadStop(GetCurSelDownloadIDs());
                    });
                    break;
                case TorrenInfoVM.CmdKey_Torrent_MoveUp:
                    MoveTorrentPosition(TorrentInfo, "up");
                    break;
                case TorrenInfoVM.CmdKey_Torrent_MoveDown:
                    MoveTorrentPosition(TorrentInfo, "down");
                    break;
                case TorrenInfoVM.CmdKey_Torrent_Edit:
                    EditTorrent(TorrentInfo);
                    break;
                case TorrenInfoVM.CmdKey_Torrent_Original_File_Download:
                    // The row menu acts on the row clicked, whose TorrentFile is filled only by a
                    // refresh while it was selected, so the task's info is fetched first.
                    TorrenInfo info = TorrentInfo.GetInfo();
                    _cgi.GetTorrentInfo(TorrentInfo.ID, ref info);
                    _cgi.DownloadTorrentOriginalFile(info);
                    break;
                case TorrenInfoVM.CmdKey_Torrent_Add_Tracker:
                    TrackerAdd(TorrentInfo);
                    break;
            }
        }

        /// <summary>
        /// The item's URL goes through AddTorrent with the server's default folder and the content
        /// dialog.
        /// </summary>
        private void On_RssItem_Command_Execute(string cmdKey, RSSItemVM vm)
        {
            switch(cmdKey)
            {
                case RSSItemVM.CmdKey_Download:
                    AddTorrent(vm.Url);
                    break;
            }
        }

        /// <summary>
        /// Remove asks first and deletes by ID. Edit opens the add dialog filled with the feed's
        /// values and, on OK, writes the new values into both the view model and the request before
        /// sending.
        /// </summary>
        private void On_RssFeedCommand_Execute(string cmdKey, RSSFeedDataVM vm)
        {
            switch (cmdKey)
            {
                case RSSFeedDataVM.Cmd_Key_Remove:
                {
                    string str = string.Format(Utility.LanguageControl.Get_String("str_remove_rss"), vm.Name);
                    MessageDialogResult dlgRet = MessageDialog.Show(Application.Current.MainWindow, str, null);
                    if (dlgRet != MessageDialogResult.Yes) break;
                    _cgi.RssFeedDelete(vm.ID);
                    
                    break;
                }
                case RSSFeedDataVM.Cmd_Key_Edit:
                {
                    Dlg_Rss_Add dlg = new Dlg_Rss_Add(new Dlg_Rss_Add_Data()
                    {
                        Name = vm.Name,
                        Url = vm.Url,
                        Interval = vm.UpdateInterval
                    });
                    dlg.Owner = Application.Current.MainWindow;
                    ButtonResult dlgRet = dlg.ShowBaseDialog();

                    if (dlgRet != ButtonResult.OK) break;

                    RSSFeedData data = new RSSFeedData();
                    data.ID = vm.ID;
                    // Chained assignment: the view model shows the new values at once, whatever
                    // the server then answers.
                    data.Name = vm.Name = dlg.Result.Name;
                    data.Url = vm.Url = dlg.Result.Url;
                    data.UpdateInterval = vm.UpdateInterval = dlg.Result.Interval;
                    _cgi.RssFeedEdit(data);

                    break;
                }
            }

        }

        /// <summary>
        /// Uses the RSS removal prompt text and deletes the search by name, not by ID.
        /// </summary>
        private void On_SearchDataCommand_Excute(string cmdKey, TorrentSearchDataVM vm)
        {
            switch (cmdKey)
            {
                case TorrentSearchDataVM.CmdKey_Remove:
                    string str = string.Format(Utility.LanguageControl.Get_String("str_remove_rss"), vm.Name);
                    MessageDialogResult dlgRet = MessageDialog.Show(Application.Current.MainWindow, str, null);
                    if (dlgRet != MessageDialogResult.Yes) break;
                    _cgi.TorrentSearchDelete(vm.Name);
                    break;
            }
        }

        /// <summary>
        /// Returns true for every key, handled or not.
        /// </summary>
        private bool On_Tracker_Command_Execute(string cmdKey, TorrenInfoVM torrentInfo, TrackerDataVM vm)
        {
            switch (cmdKey)
            {
                case TrackerDataVM.CmdKey_Remove:
                    TrackerRemove(torrentInfo.ID.ToString(), vm.TrackerID.ToString());
                    break;
            }

            return true;
        }

        /// <summary>
        /// Moves every selected BT task one step in the queue, "up" or "down". The timer is stopped
        /// on the worker, and one refresh runs before it starts again.
        /// </summary>
        private void MoveTorrentPosition(TorrenInfoVM TorrentInfo, string direction)
        {
            Task.Factory.StartNew(() =>
            {
                _timerGetList.Stop();
                _cgi.QueueMove(GetCurSelTorrentIDs(), direction);
            }).ContinueWith((x) =>
            {
                On_Timer_Get_List(null, null);
                _timerGetList.Start();
            });
        }

        /// <summary>
        /// removeMode is whatever the dialog returns, and it goes unchanged to both the BT and the
        /// plain download removal. Nothing is removed on cancel.
        /// </summary>
        private void RemoveTorrent(TorrenInfoVM TorrentInfo)
        {
            int removeMode = 0;
            Dlg_Remove_Task dlg = new Dlg_Remove_Task();
            dlg.Owner = Application.Current.MainWindow;
            ButtonResult dlgRet = dlg.ShowBaseDialog();

            if (dlgRet != ButtonResult.OK) return;

            removeMode = dlg.RemoveMode;

            Task.Factory.StartNew(() =>
                {
                    _timerGetList.Stop();
                    _cgi.TorrentRemove(GetCurSelTorrentIDs(), removeMode);
                    _cgi.DownloadRemove(GetCurSelDownloadIDs(), removeMode);
                }).ContinueWith((x) =>
                {
                    On_Timer_Get_List(null, null);
                    _timerGetList.Start();
                });
        }

        /// <summary>
        /// Joins the IDs of selected BT rows, each followed by a comma, so IDs 4 and 9 give "4,9,",
        /// and no BT rows give "".
        /// </summary>
        private string GetCurSelTorrentIDs()
        {
            string ids = "";

            foreach (TorrenInfoVM item in TorrentList.CurSelTorrentInfoList)
            {
                if (item.Type == "BT")
                    ids += item.ID + ",";
            }

            return ids;
        }

        /// <summary>
        /// The same join for every selected row that is not BT, so one HTTP row with ID 7 gives
        /// "7,".
        /// </summary>
        private string GetCurSelDownloadIDs()
        {
            string ids = "";
            foreach (TorrenInfoVM item in TorrentList.CurSelTorrentInfoList)
            {
                if (item.Type != "BT")
                    ids += item.ID + ",";
            }

            return ids;
        }

        /// <summary>
        /// Passed as a callback so dialogs and child view models can reach this instance's
        /// logged-in client.
        /// </summary>
        private CgiCtrl GetCgiCtrl()
        {
            return _cgi;
        }

        /// <summary>
        /// Clears IsConnected and stops the timer before the message is shown, so no tick fires
        /// while the dialog waits; Login has to run again to resume refreshing.
        /// </summary>
        private void ShowCannotConnectMessage()
        {
            IsConnected = false;
            if (_timerGetList != null) _timerGetList.Stop();

            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                MessageDialog.Show(Application.Current.MainWindow, MessageDialogButton.OK,
                            Utility.LanguageControl.Get_String("str_error_cantconnt"), null);
            }));
        }
        #endregion

    }
}
