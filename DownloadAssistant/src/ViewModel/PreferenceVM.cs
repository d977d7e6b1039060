/*
 * View models for a preferences screen backed by a CgiCtrl link to the device. PreferenceVM wraps
 * one PreferenceData; its setters write straight into that object and raise change notifications,
 * so GetData returns the edited instance and SavePreference sends it, plus the scheduler data,
 * from a background task while a modal wait dialog blocks the UI thread. Search-site actions
 * (upload, delete, edit, account test) call _cgi, then refetch the site list into _data and
 * rebuild SearchSiteCollection. RSSFilterListVM keeps a collection of RSSFilterDataVM in step with
 * a filter list by ID. TimePeriodOption turns a TimeLimit value into a localized label for each
 * filter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using Utility;
using ASTUIExtendAPI;
using ASTUIExtendAPI.MVVM;
using ASTUIExtendAPI.MVVM.ViewModels;
using ASTUIWidget.Dialogs;
using DownloadAssistant.Kernel;
using DownloadAssistant.UI.Dialog;

namespace DownloadAssistant.ViewModel
{
    /// <summary>
    /// Edits go straight into the PreferenceData given to the constructor, so whoever holds that
    /// object sees every change before any save is sent.
    /// </summary>
    public class PreferenceVM : ViewModelBase
    {
        #region Field

        /// <summary>
        /// String keys for commands; each value is spelled exactly like its constant's name.
        /// </summary>
        public const String CmdKey_Browse_DefaultDir = "CmdKey_Browse_DefaultDir";
        public const String CmdKey_Browse_WatchDir = "CmdKey_Browse_WatchDir";
        public const String CmdKey_Add_Search_Site = "CmdKey_Add_Search_Site";
        public const String CmdKey_Delete_Search_Site = "CmdKey_Delete_Search_Site";
        public const String CmdKey_Edit_Search_Site = "CmdKey_Edit_Search_Site";

        /// <summary>
        /// Shared with the caller and never copied here; every pass-through property reads and
        /// writes this one instance.
        /// </summary>
        private PreferenceData _data;
        /// <summary>
        /// Wraps data.Scheduler; SavePreference sends this wrapper's GetData through SetScheduler
        /// as a second call after the preferences.
        /// </summary>
        private SchedulerDataVM _scheData ;
        /// <summary>
        /// Every device call and IsAdmin go through this; it is also handed to the folder picker
        /// dialog.
        /// </summary>
        private CgiCtrl _cgi;

        /// <summary>
        /// The site that DeleteSearchSite, EditSearchSite and SetSearchSiteAccount act on; those
        /// methods read it without a null check, so a site must be selected first.
        /// </summary>
        private SearchSiteDataVM _selectedSearchSite;

        /// <summary>
        /// Created on the first read of the matching Cmd property and reused after that.
        /// </summary>
        private CommandBase _cmdBrowseDefaultDir;
        private CommandBase _cmdBrowseWatchDir;
        private CommandBase _cmdAddSearchSite;
        private CommandBase _cmdDelteSearchSite;
        private CommandBase _cmdEditSearchSite;

        #endregion
        #region Constuctor

        public PreferenceVM(PreferenceData data, CgiCtrl cgi)
        {
            _data = data;
            _cgi = cgi;
            // Built from data.Scheduler, so scheduler edits reach that same object through the
            // wrapper.
            _scheData = new SchedulerDataVM(data.Scheduler);

            // The collection has to exist first, because UpdateSearchSiteList clears and then
            // fills it.
            SearchSiteCollection = new ObservableCollection<SearchSiteDataVM>();
            UpdateSearchSiteList(data.SearchSiteList);
        }

        #endregion

        #region Getter & Setter
        /// <summary>
        /// Read from _cgi on every get; no change notification is ever raised for it.
        /// </summary>
        public Boolean IsAdmin
        {
            get
            {
                return this._cgi.IsAdmin;
            }
        }
        /// <summary>
        /// Also set by CmdBrowseDefaultDir after a folder is picked; like the other setters it
        /// stores the value unchecked.
        /// </summary>
        public String DefaultDLDir
        {
            get {
                return this._data.DefaultDLDir;
            }
            set {
                this._data.DefaultDLDir = value;
                OnPropertyChanged("DefaultDLDir");
            }
        }
        
        public String WatchDir
        {
            get {
                return this._data.WatchDir;
            }
            set {
                this._data.WatchDir = value;
                OnPropertyChanged("WatchDir");
            }
        }

        public Boolean EnableShareRatio
        {
            get {
                return this._data.EnableShareRatio;
            }
            set {
                this._data.EnableShareRatio = value;
                OnPropertyChanged("EnableShareRatio");
            }
        }
        
        public Boolean EnableAutoRemove
        {
            get {
                return this._data.EnableAutoRemove;
            }
            set {
                this._data.EnableAutoRemove = value;
                OnPropertyChanged("EnableAutoRemove");
            }
        }
        
        public Boolean EnableGuide
        {
            get {
                return this._data.EnableGuide;
            }
            set {
                this._data.EnableGuide = value;
                OnPropertyChanged("EnableGuide");
            }
        }
        
        public Boolean EnableEncryption
        {
            get {
                return this._data.EnableEncryption;
            }
            set {
                this._data.EnableEncryption = value;
                OnPropertyChanged("EnableEncryption");
            }
        }
        
        public Boolean EnableDHT
        {
            get {
                return this._data.EnableDHT;
            }
            set {
                this._data.EnableDHT = value;
                OnPropertyChanged("EnableDHT");
            }
        }

        public Boolean EnableMaxDLRate
        {
            get {
                return this._data.EnableMaxDLRate;
            }
            set {
                this._data.EnableMaxDLRate = value;
                OnPropertyChanged("EnableMaxDLRate");
            }
        }

        public Boolean EnableMaxUPRate
        {
            get {
                return this._data.EnableMaxUPRate;
            }
            set {
                this._data.EnableMaxUPRate = value;
                OnPropertyChanged("EnableMaxUPRate");
            }
        }

        public Boolean EnableHttpFtpSpeedLimit
        {
            get {
                return this._data.EnableHttpFtpSpeedLimit;
            }
            set {
                this._data.EnableHttpFtpSpeedLimit = value;
                OnPropertyChanged("EnableHttpFtpSpeedLimit");
            }
        }

        public Boolean EnableWatchDir
        {
            get {
                return this._data.EnableWatchDir;
            }
            set {
                this._data.EnableWatchDir = value;
                OnPropertyChanged("EnableWatchDir");
            }
        }

        public Boolean EnablePushNotfy
        {
            get {
                return this._data.EnablePushNotfy;
            }
            set {
                this._data.EnablePushNotfy = value;
                OnPropertyChanged("EnablePushNotfy");
            }
        }

        /// <summary>
        /// No range check is made here; any Int32 is stored and sent on the next SavePreference.
        /// </summary>
        public Int32 Port
        {
            get {
                return this._data.Port;
            }
            set {
                this._data.Port = value;
                OnPropertyChanged("Port");
            }
        }
        
        public Int32 ShareRatio
        {
            get {
                return this._data.ShareRatio;
            }
            set {
                this._data.ShareRatio = value;
                OnPropertyChanged("ShareRatio");
            }
        }

        public Int32 HttpFtpSpeedLimit
        {
            get {
                return this._data.HttpFtpSpeedLimit;
            }
            set {
                this._data.HttpFtpSpeedLimit = value;
                OnPropertyChanged("HttpFtpSpeedLimit");
            }
        }
        
        public Int32 MaxUPRate
        {
            get {
                return this._data.MaxUPRate;
            }
            set {
                this._data.MaxUPRate = value;
                OnPropertyChanged("MaxUPRate");
            }
        }
        
        public Int32 MaxConn
        {
            get {
                return this._data.MaxConn;
            }
            set {
                this._data.MaxConn = value;
                OnPropertyChanged("MaxConn");
            }
        }
        
        public Int32 MaxConnPerPeer
        {
            get {
                return this._data.MaxConnPerPeer;
            }
            set {
                this._data.MaxConnPerPeer = value;
                OnPropertyChanged("MaxConnPerPeer");
            }
        }
        
        public Int32 MaxDLRate
        {
            get {
                return this._data.MaxDLRate;
            }
            set {
                this._data.MaxDLRate = value;
                OnPropertyChanged("MaxDLRate");
            }
        }
        
        public Int32 MaxDLNumber
        {
            get {
                return this._data.MaxDLNumber;
            }
            set {
                this._data.MaxDLNumber = value;
                OnPropertyChanged("MaxDLNumber");
            }
        }

        /// <summary>
        /// Replacing the wrapper changes what SavePreference sends, but _data.Scheduler is not
        /// reassigned here.
        /// </summary>
        public SchedulerDataVM SchedulerData
        {
            get {
                return _scheData;
            }
            set {
                this._scheData = value;
                OnPropertyChanged("SchedulerData");
            }
        }

        /// <summary>
        /// Filled by UpdateSearchSiteList; assigning a new collection raises no change
        /// notification.
        /// </summary>
        public ObservableCollection<SearchSiteDataVM> SearchSiteCollection { get; set; }

        /// <summary>
        /// CanSearchSiteDelete and CanSearchSiteEdit read this value to decide whether their
        /// commands may run.
        /// </summary>
        public SearchSiteDataVM SelectedSearchSite
        {
            get {
                return _selectedSearchSite;
            }
            set {
                _selectedSearchSite = value;
                OnPropertyChanged("SelectedSearchSite");
            }
        }

        public Boolean EnableIncomplete
        {
            get {
                return this._data.EnableIncomplete;
            }
            set {
                this._data.EnableIncomplete = value;
                OnPropertyChanged("EnableIncomplete");
            }
        }

        public Boolean IgnoreOtherUser
        {
            get {
                return this._data.IgnoreOtherUser;
            }
            set {
                this._data.IgnoreOtherUser = value;
                OnPropertyChanged("IgnoreOtherUser");
            }
        }
        
        public String IncompleteDir
        {
            get {
                return this._data.IncompleteDir;
            }
            set {
                this._data.IncompleteDir = value;
                OnPropertyChanged("IncompleteDir");
            }
        }
        
        public Boolean WatchDirError
        {
            get {
                return this._data.WatchDirError;
            }
            set {
                this._data.WatchDirError = value;
                OnPropertyChanged("WatchDirError");
            }
        }
        #endregion
        #region Public Method

        /// <summary>
        /// Returns the same instance the constructor received, not a copy.
        /// </summary>
        public PreferenceData GetData()
        {
            return _data;
        }
        /// <summary>
        /// The background task runs SetPreference and then SetScheduler; a nonzero return from
        /// either shows an error, and the second call still runs when the first one fails.
        /// Meanwhile ShowDialog holds the UI thread inside a nested message loop until the
        /// continuation closes the wait dialog.
        /// </summary>
        public void SavePreference()
        {
            var cancelToken = new CancellationTokenSource();
            var taskToken = cancelToken.Token;

            // Created on the UI thread before the task starts, so the continuation can close it
            // through the dispatcher.
            Dlg_Wait_NAS_Response waitDlg = new Dlg_Wait_NAS_Response();

            // The body never reads the token, so once it is running it goes on through both calls.
            Task.Factory.StartNew(() =>
            {
                //apply preference setting to nas
                if (_cgi.SetPreference(this.GetData()) != 0)
                {
                    // The message box must be shown on the UI thread; Invoke blocks the task until
                    // the user dismisses it, and it can run because ShowDialog keeps pumping
                    // messages.
                    Application.Current.Dispatcher.Invoke(new Action(()=>{
                    MessageDialog.Show(Application.Current.MainWindow, 
                        MessageDialogButton.OK, 
                        LanguageControl.Get_String("str_error_unable_apply_settings")); }));
                }
                if (_cgi.SetScheduler(_scheData.GetData()) != 0)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() => {
                    MessageDialog.Show(Application.Current.MainWindow,
                        MessageDialogButton.OK,
                        LanguageControl.Get_String("str_error_unable_apply_settings")); }));
                }

            },taskToken).ContinueWith(x =>
            {
                // ContinueWith with no options runs whether the task succeeded, faulted or was
                // cancelled. The IsVisible check skips Close when the dialog is not showing.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (waitDlg.IsVisible) waitDlg.Close();
                }));
            });

            // With the main window as owner, the wait dialog stays modal over it.
            waitDlg.Owner = Application.Current.MainWindow;
            // ShowDialog returns only once the dialog closes. A true result cancels the token.
            if (waitDlg.ShowDialog() == true)
            {
                cancelToken.Cancel();
            }
        }

        /// <summary>
        /// Returns the chosen folder on OK and null for any other button; both browse commands
        /// treat null as "keep the current value".
        /// </summary>
        public String BrowseFolder()
        {
            Dlg_Select_Folder folderPickerDialog = new Dlg_Select_Folder(_cgi);
            folderPickerDialog.Owner = Application.Current.MainWindow;
            ButtonResult result = folderPickerDialog.ShowBaseDialog();

            if (result == ButtonResult.OK)
            {
                return folderPickerDialog.ResultSelFolder;
            }
            return null;
        }
        /// <summary>
        /// The dialog receives this view model; this method neither refreshes the list nor returns
        /// a result.
        /// </summary>
        public void AddSearchSite()
        {
            Dlg_Add_Search_Site addDlg = new Dlg_Add_Search_Site(this);
            addDlg.Owner = Application.Current.MainWindow;
            addDlg.ShowBaseDialog();
        }
        /// <summary>
        /// Runs synchronously on the calling thread and shows message boxes directly, so it must be
        /// called from the UI thread. Zero from _cgi means success. The list is refetched only
        /// after a successful add, and true is returned only if that refetch also returns zero.
        /// </summary>
        public Boolean UploadDLMFile(String filePath)
        {
            Int64 result = _cgi.AddSearchSite(filePath);
            if (result == 0)
            {
                // The cached list is emptied before the refetch so GetSearchSiteList fills it from
                // scratch.
                _data.SearchSiteList.Clear();
                result = _cgi.GetSearchSiteList(ref _data.SearchSiteList);
                if (result == 0)
                {
                    this.UpdateSearchSiteList(_data.SearchSiteList);
                    return true;
                }
                else
                {
                    // The refetch failed, so SearchSiteCollection is not rebuilt. The message
                    // appends the code, for example a code of 5 shows as the fail text followed by
                    // ":5".
                    MessageDialog.Show(Application.Current.MainWindow,
                        MessageDialogButton.OK,
                        LanguageControl.Get_String("str_rtp_txt_fail") + ":" + result);
                }
            }
            else
            {
                MessageDialog.Show(Application.Current.MainWindow,
                    MessageDialogButton.OK,
                    LanguageControl.Get_String("str_rtp_txt_fail") + ":" + result);
            }
            return false;
        }
        /// <summary>
        /// Asks for confirmation first; answering No returns false with no call made. After a Yes,
        /// the return value depends only on the refetch: zero rebuilds the collection and returns
        /// true.
        /// </summary>
        public Boolean DeleteSearchSite()
        {
            // Needs a selected site; CmdDeleteSearchSite only allows this through
            // CanSearchSiteDelete, which returns false when nothing is selected.
            String name = SelectedSearchSite.Name;
            MessageDialogResult result = MessageDialog.Show(Application.Current.MainWindow,
                    MessageDialogButton.YESNO,
                    String.Format(LanguageControl.Get_String("str_remove_rss"),name));
            if (result == MessageDialogResult.Yes)
            {
                // This code is replaced by the refetch result two lines down before any check is
                // made.
                Int64 cgiResult = _cgi.DeleteSearchSite(name);
                _data.SearchSiteList.Clear();
                cgiResult = _cgi.GetSearchSiteList(ref _data.SearchSiteList);
                if (cgiResult == 0)
                {
                    this.UpdateSearchSiteList(_data.SearchSiteList);
                    return true;
                }
                else
                {
                    MessageDialog.Show(Application.Current.MainWindow,
                        MessageDialogButton.OK,
                        LanguageControl.Get_String("str_rtp_txt_fail") + ":" + cgiResult);
                }
            }
            return false;
        }
        /// <summary>
        /// Fills the selected site's data object with its account through _cgi, then opens the edit
        /// dialog, which receives this view model. The fetch result is not checked, and a site must
        /// be selected.
        /// </summary>
        public void EditSearchSite()
        {
            SearchSiteData data = SelectedSearchSite.GetData();
            
            _cgi.GetSearchSiteAccount(ref data);
            
            Dlg_Edit_Search_Site editDlg = new Dlg_Edit_Search_Site(this);
            editDlg.Owner = Application.Current.MainWindow;
            editDlg.ShowBaseDialog();
        }
        /// <summary>
        /// Runs the account test in a background task while a wait dialog blocks the UI thread.
        /// Trace for success: ret is 0, the task returns true, the continuation closes the dialog,
        /// ShowDialog returns something other than true, and task.Result gives true. For failure
        /// the error is shown, and the continuation returns false without closing the dialog, so it
        /// stays up until the user dismisses it.
        /// </summary>
        public Boolean TestSearchSiteAccount(String name,String account,String password)
        {
            var cancelToken = new CancellationTokenSource();
            var taskToken = cancelToken.Token;
            Dlg_Wait_NAS_Response waitDlg = new Dlg_Wait_NAS_Response();

            Task<Boolean> task = Task.Factory.StartNew(() =>
            {
                Int64 ret = _cgi.TestSearchSiteAccount(name, account, password);
                if (ret == 0)
                {
                    return true;
                }
                else
                {
                    // Failure is reported on the UI thread with the numeric code appended after
                    // ":".
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageDialog.Show(Application.Current.MainWindow,
                            MessageDialogButton.OK,
                            LanguageControl.Get_String("str_rtp_txt_fail") + ":" + ret);
                    }));
                }
                return false;
            }, taskToken).ContinueWith<Boolean>(x =>
            {
                // The dialog is left open on failure, which is why that path depends on the user
                // closing it.
                if (x.Result == false) return false;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (waitDlg.IsVisible) waitDlg.Close();
                }));
                return true;
            },taskToken);

            // Owner and ShowDialog come after StartNew, so the test is already running while the
            // dialog opens.
            waitDlg.Owner = Application.Current.MainWindow;
            // A true dialog result cancels the token and returns false without reading
            // task.Result.
            if (waitDlg.ShowDialog() == true)
            {
                cancelToken.Cancel();
                return false;
            }
            
            // Blocks until the continuation has finished and returns its value.
            return task.Result;
        }
        /// <summary>
        /// The account is stored only after TestSearchSiteAccount passes. True means the test
        /// passed; the return of SetSearchSiteAccount is not checked. The selected site is then
        /// refreshed, so a site must be selected.
        /// </summary>
        public Boolean SetSearchSiteAccount(String name, String account, String password)
        {
            if (this.TestSearchSiteAccount(name, account, password))
            {
                _cgi.SetSearchSiteAccount(name, account, password);

                // Reloads the account into the selected site's data object so it reflects what was
                // just stored.
                SearchSiteData data = SelectedSearchSite.GetData();
                _cgi.GetSearchSiteAccount(ref data);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Rebuilds the collection from scratch, wrapping the same SearchSiteData objects in new
        /// view models; an empty list leaves it empty. SelectedSearchSite is not reset, so it may
        /// point at a wrapper that is no longer in the collection.
        /// </summary>
        public void UpdateSearchSiteList(List<SearchSiteData> dataList)
        {
            SearchSiteCollection.Clear();
            foreach (SearchSiteData searchSiteData in dataList)
            {
                // Inserting at index 0 reverses the order: a list of A, B, C is shown as C, B, A.
                SearchSiteCollection.Insert(0, new SearchSiteDataVM(searchSiteData));
            }
        }
        #endregion
        #region Command

        /// <summary>
        /// The parameter is ignored. Cancelling the picker returns null and leaves DefaultDLDir as
        /// it was.
        /// </summary>
        public CommandBase CmdBrowseDefaultDir
        {
            get
            {
                if (_cmdBrowseDefaultDir == null)
                {
                    // Created once and cached, so every binding gets the same command instance.
                    _cmdBrowseDefaultDir = new CommandBase((param) =>
                    {
                        String resultDir = BrowseFolder();
                        if (resultDir != null)
                        {
                            this.DefaultDLDir = resultDir;
                        }
                    });
                }
                return _cmdBrowseDefaultDir;
            }
        }
        
        public CommandBase CmdBrowseWatchDir
        {
            get
            {
                if (_cmdBrowseWatchDir == null)
                {
                    _cmdBrowseWatchDir = new CommandBase((param) =>
                    {
                        String resultDir = BrowseFolder();
                        if (resultDir != null)
                        {
                            this.WatchDir = resultDir;
                        }
                    });
                }
                return _cmdBrowseWatchDir;
            }
        }

        public CommandBase CmdAddSearchSite
        {
            get
            {
                if (_cmdAddSearchSite == null)
                {
                    _cmdAddSearchSite = new CommandBase((param) =>
                    {
                        this.AddSearchSite();
                    });
                }
                return _cmdAddSearchSite;
            }
        }
        
        /// <summary>
        /// Gated by CanSearchSiteDelete; the bool from DeleteSearchSite is discarded.
        /// </summary>
        public CommandBase CmdDeleteSearchSite
        {
            get
            {
                if (_cmdDelteSearchSite == null)
                {
                    _cmdDelteSearchSite = new CommandBase((param) =>
                    {
                        this.DeleteSearchSite();
                    },CanSearchSiteDelete);
                }
                return _cmdDelteSearchSite;
            }
        }
        
        /// <summary>
        /// Gated by CanSearchSiteEdit, which requires a custom site that supports accounts.
        /// </summary>
        public CommandBase CmdEditSearchSite
        {
            get
            {
                if (_cmdEditSearchSite == null)
                {
                    _cmdEditSearchSite = new CommandBase((param) =>
                    {
                        this.EditSearchSite();
                    },CanSearchSiteEdit);
                }
                return _cmdEditSearchSite;
            }
        }
#endregion
        #region Event Handle

        /// <summary>
        /// External hook that gets a command key and this view model; its Boolean result is not
        /// used here.
        /// </summary>
        public Func<String, PreferenceVM, Boolean> CommandAction { get; set; }
        
        /// <summary>
        /// Does nothing when no CommandAction has been assigned.
        /// </summary>
        private void _Command_Execute(String cmdKey)
        {
            if (CommandAction != null)
            {
                CommandAction(cmdKey, this);
            }
        }
        #endregion
        #region CanCommand

        /// <summary>
        /// False with no selection; otherwise true only for a custom site when _cgi reports admin.
        /// For example, a custom site with a non-admin user gives false.
        /// </summary>
        private Boolean CanSearchSiteDelete(Object arg)
        {
            return SelectedSearchSite==null?false:(SelectedSearchSite.Custom && this.IsAdmin);
        }
        /// <summary>
        /// Unlike delete, admin rights are not required; the site must be custom and support
        /// accounts.
        /// </summary>
        private Boolean CanSearchSiteEdit(Object arg)
        {
            return SelectedSearchSite==null?false:(SelectedSearchSite.Custom && SelectedSearchSite.Account_Support);
        }
#endregion
    }

    #region RSSSearchSite

    /// <summary>
    /// Wraps one SearchSiteData; setters write through, and GetData hands out the same instance
    /// that PreferenceVM passes by ref to _cgi.
    /// </summary>
    public class SearchSiteDataVM : ViewModelBase
    {

        #region Field

        /// <summary>
        /// Shared with the cached list in PreferenceData, so edits here change that list's entries.
        /// </summary>
        private SearchSiteData _data;

        #endregion

        #region Constructor

        public SearchSiteDataVM(SearchSiteData data)
        {
            _data = data;
        }
        #endregion

        #region Getter & Setter
        public Boolean Enable
        {
            get
            {
                return _data.Enable;
            }
            set
            {
                _data.Enable = value;
                OnPropertyChanged("Enable");
            }
        }
        
        public Boolean NewEnableState
        {
            get
            {
                return _data.NewEnableState;
            }
            set
            {
                _data.NewEnableState = value;
                OnPropertyChanged("NewEnableState");
            }
        }

        public String Name
        {
            get
            {
                return _data.Name;
            }
            set
            {
                _data.Name = value;
                OnPropertyChanged("Name");
            }
        }
        
        public String Url
        {
            get
            {
                return _data.Url;
            }
            set
            {
                _data.Url = value;
                OnPropertyChanged("Url");
            }
        }
        
        public String Version
        {
            get
            {
                return _data.Version;
            }
            set
            {
                _data.Version = value;
                OnPropertyChanged("Version");
            }
        }

        public Boolean Account_Support
        {
            get
            {
                return _data.Account_Support;
            }
            set
            {
                _data.Account_Support = value;
                OnPropertyChanged("Account_Support");
            }
        }

        public Boolean Custom
        {
            get
            {
                return _data.Custom;
            }
            set
            {
                _data.Custom = value;
                OnPropertyChanged("Custom");
            }
        }

        public String Account
        {
            get
            {
                return _data.Account;
            }
            set
            {
                _data.Account = value;
                OnPropertyChanged("Account");
            }
        }
        
        public String Password
        {
            get
            {
                return _data.Password;
            }
            set
            {
                _data.Password = value;
                OnPropertyChanged("Password");
            }
        }
#endregion
        #region Public Method
        /// <summary>
        /// Returns the wrapped instance itself, not a copy.
        /// </summary>
        public SearchSiteData GetData()
        {
            return _data;
        }
        #endregion
    }
    
    #endregion

    #region RSSFilter VM

    /// <summary>
    /// Wraps one RSSFilterData. The two TV quality lists are copied into observable collections and
    /// written back only by GetData. TimePeriod mirrors TimeLimit, and either setter keeps the two
    /// in step.
    /// </summary>
    public class RSSFilterDataVM : ViewModelBase
    {
        #region Field

        private RSSFilterData _data;
        private TimePeriodOption _timePeriod;
        
        #endregion
        #region Constructor

        /// <summary>
        /// Both quality lists must be non-null, because the ObservableCollection constructor throws
        /// ArgumentNullException on a null source.
        /// </summary>
        public RSSFilterDataVM(RSSFilterData data)
        {
            _data = data;
            _timePeriod = new TimePeriodOption(data.TimeLimit);
            // These are copies: adding or removing items here leaves _data's lists untouched until
            // GetData.
            EnableTVQuality = new ObservableCollection<String>(_data.EnableTVQuality);
            DisEnableTVQuality = new ObservableCollection<String>(_data.DisEnableTVQuality);
        }

        #endregion
        #region Getter & Setter
        public Int32 ID
        {
            get
            {
                return _data.ID;
            }
            set
            {
                _data.ID = value;
                OnPropertyChanged("ID");
            }
        }

        public Int32 FeedID
        {
            get
            {
                return _data.FeedID;
            }
            set
            {
                _data.FeedID = value;
                OnPropertyChanged("FeedID");
            }
        }

        public String Name
        {
            get
            {
                return _data.Name;
            }
            set
            {
                _data.Name = value;
                OnPropertyChanged("Name");
            }
        }

        public String LastCheck
        {
            get
            {
                return _data.LastCheck;
            }
            set
            {
                _data.LastCheck = value;
                OnPropertyChanged("LastCheck");
            }
        }
        
        public String Include
        {
            get
            {
                return _data.Include;
            }
            set
            {
                _data.Include = value;
                OnPropertyChanged("Include");
            }
        }
        
        public String Exclude
        {
            get
            {
                return _data.Exclude;
            }
            set
            {
                _data.Exclude = value;
                OnPropertyChanged("Exclude");
            }
        }
        
        public Boolean TVEnable
        {
            get
            {
                return _data.TVEnable;
            }
            set
            {
                _data.TVEnable = value;
                OnPropertyChanged("TVEnable");
            }
        }
        
        public Int32 SeasonStart
        {
            get
            {
                return _data.SeasonStart;
            }
            set
            {
                _data.SeasonStart = value;
                OnPropertyChanged("SeasonStart");
            }
        }
        
        public Int32 SeasonEnd
        {
            get
            {
                return _data.SeasonEnd;
            }
            set
            {
                _data.SeasonEnd = value;
                OnPropertyChanged("SeasonEnd");
            }
        }
        
        public Int32 EpisodeStart
        {
            get
            {
                return _data.EpisodeStart;
            }
            set
            {
                _data.EpisodeStart = value;
                OnPropertyChanged("EpisodeStart");
            }
        }
        
        public Int32 EpisodeEnd
        {
            get
            {
                return _data.EpisodeEnd;
            }
            set
            {
                _data.EpisodeEnd = value;
                OnPropertyChanged("EpisodeEnd");
            }
        }
        
        public Boolean CheckInterval
        {
            get
            {
                return _data.CheckInterval;
            }
            set
            {
                _data.CheckInterval = value;
                OnPropertyChanged("CheckInterval");
            }
        }
        
        public Int32 UpdateInterval
        {
            get
            {
                return _data.UpdateInterval;
            }
            set
            {
                _data.UpdateInterval = value;
                OnPropertyChanged("UpdateInterval");
            }
        }
        
        public Boolean IsAuto
        {
            get
            {
                return _data.IsAuto;
            }
            set
            {
                _data.IsAuto = value;
                OnPropertyChanged("IsAuto");
            }
        }
        
        public String Dir
        {
            get
            {
                return _data.Dir;
            }
            set
            {
                _data.Dir = value;
                OnPropertyChanged("Dir");
            }
        }
        
        public String SaveDir
        {
            get
            {
                return _data.SaveDir;
            }
            set
            {
                _data.SaveDir = value;
                OnPropertyChanged("SaveDir");
            }
        }
        
        public String SaveFeeds
        {
            get
            {
                return _data.SaveFeeds;
            }
            set
            {
                _data.SaveFeeds = value;
                OnPropertyChanged("SaveFeeds");
            }
        }
        
        public Boolean Modified
        {
            get
            {
                return _data.Modified;
            }
            set
            {
                _data.Modified = value;
                OnPropertyChanged("Modified");
            }
        }

        public ObservableCollection<String> EnableTVQuality { get; set; }

        public ObservableCollection<String> DisEnableTVQuality { get; set; }

        /// <summary>
        /// Updates the stored value and the option object together and notifies both names, so
        /// bindings to either one refresh.
        /// </summary>
        public Int32 TimeLimit
        {
            get
            {
                return _data.TimeLimit;
            }
            set
            {
                _data.TimeLimit = value;
                // Value's own setter also raises a change notification on the option object.
                _timePeriod.Value = value;
                OnPropertyChanged("TimeLimit");
                OnPropertyChanged("TimePeriod");
            }
        }
        /// <summary>
        /// Resyncs the option object from _data on every read, because UpdateData can swap _data
        /// without touching _timePeriod.
        /// </summary>
        public TimePeriodOption TimePeriod
        {
            get
            {
                if (_timePeriod == null) return null;
                // Resyncing here means a binding always gets the current limit, even after
                // UpdateData.
                _timePeriod.Value = _data.TimeLimit;
                return _timePeriod;
            }
            set
            {
                _timePeriod = value ?? new TimePeriodOption();
                // Null clears the limit: a null option becomes one of 0, which ToString shows as
                // the no-limit label.
                _data.TimeLimit = _timePeriod.Value;
                OnPropertyChanged("TimeLimit");
                OnPropertyChanged("TimePeriod");
            }
        }
#endregion
        #region Public Method
        /// <summary>
        /// Replaces the wrapped object; the empty property name tells bindings that every property
        /// changed. TimePeriod picks up the new limit on its next read.
        /// </summary>
        public void UpdateData(RSSFilterData data)
        {
            _data = data;
            OnPropertyChanged("");
        }
        
        /// <summary>
        /// Copies the observable collections into new lists on _data before returning it, so the
        /// returned object carries the UI's current TV quality choices.
        /// </summary>
        public RSSFilterData GetData()
        {
            _data.EnableTVQuality = EnableTVQuality.ToList<string>();
            _data.DisEnableTVQuality = DisEnableTVQuality.ToList<string>();
            return _data;
        }
#endregion
    }

    /// <summary>
    /// Keeps FilterCollection in the same order as a List&lt;RSSFilterData&gt;, matched by ID, and
    /// reuses existing view models rather than recreating them. FeedCollection is created empty
    /// here.
    /// </summary>
    public class RSSFilterListVM : ViewModelBase
    {
        #region Field
        /// <summary>
        /// Signature of a callback that returns a CgiCtrl.
        /// </summary>
        public delegate CgiCtrl DelegateRequestCGIMethod();
        
        /// <summary>
        /// Replaced by each UpdateList call.
        /// </summary>
        private List<RSSFilterData> _list;
        /// <summary>
        /// Null unless the owner assigns it.
        /// </summary>
        public DelegateRequestCGIMethod RequestCGI = null;
        
        #endregion
        #region Constructor

        /// <summary>
        /// Both collections are created before UpdateList, which reads and changes
        /// FilterCollection.
        /// </summary>
        public RSSFilterListVM(List<RSSFilterData> list)
        {
            _list = list;
            FilterCollection = new ObservableCollection<RSSFilterDataVM>();
            FeedCollection = new ObservableCollection<RSSFeedDataVM>();
            this.UpdateList(list);
        }
        #endregion
        #region Getter & Setter

        public ObservableCollection<RSSFilterDataVM> FilterCollection { get; set; }
        
        public ObservableCollection<RSSFeedDataVM> FeedCollection { get; set; }

        #endregion
        #region Public Method
        /// <summary>
        /// After step i, position i holds the view model for list[i], so when the loop ends the
        /// first list.Count slots match the list. Trace: the collection holds IDs 1,2,3 and the
        /// list holds 3,1. At i=0, ID 3 moves from 2 to 0, giving 3,1,2; at i=1, ID 1 is already in
        /// place; the trim then removes ID 2. IDs should be unique, since a repeated ID matches the
        /// same view model again.
        /// </summary>
        public void UpdateList(List<RSSFilterData> list)
        {
            _list = list;
            // Notifies with the empty name before the loop; the collection changes raise their own
            // per-item notifications.
            OnPropertyChanged("");
            for (int i = 0; i < list.Count; ++i)
            {
                // With unique IDs, any match found here sits at index i or later, since earlier
                // slots already hold earlier list items.
                var item = FilterCollection.FirstOrDefault(x => x.ID == list[i].ID);
                if (item != null)
                {
                    // Move keeps the existing wrapper, so its bindings stay on the same object.
                    Int32 idx = FilterCollection.IndexOf(item);
                    if (idx != i)
                    {
                        FilterCollection.Move(idx, i);
                    }

                    // Refreshes the reused wrapper with the new data object.
                    item.UpdateData(list[i]);
                }
                else
                {
                    // New IDs are inserted at i; the trim loop below drops the old filters pushed
                    // past the end.
                    RSSFilterDataVM filterData = new RSSFilterDataVM(list.ElementAt(i));
                    FilterCollection.Insert(i, filterData);
                }
            }

            // Anything past list.Count is a filter whose ID is no longer in the list; removing at
            // that index repeatedly trims from the end.
            while (list.Count < FilterCollection.Count)
            {
                FilterCollection.RemoveAt(list.Count);
            }
        }
#endregion
    }
    
    #endregion

    /// <summary>
    /// Holds one Int32 limit value and turns it into a localized label through ToString; setting
    /// Value notifies every property.
    /// </summary>
    public class TimePeriodOption : ViewModelBase
    {
        /// <summary>
        /// Starts at 0 in the parameterless constructor.
        /// </summary>
        Int32 _sec;
        public TimePeriodOption()
        {
            _sec = 0;
        }

        public TimePeriodOption(int sec)
        {
            _sec = sec;
        }

        /// <summary>
        /// The setter raises an empty-name notification, so bindings refresh everything on this
        /// object, including displayed text.
        /// </summary>
        public Int32 Value
        {
            get
            {
                return _sec;
            }
            set
            {
                _sec = value;
                OnPropertyChanged("");
            }
        }
        /// <summary>
        /// Each case is a TimeLimitOptions constant, so each known value maps to exactly one label.
        /// The hours, days and weeks keys get a count, for example T_PAST_HOURS_SIX formats the
        /// hours text with 6 and T_PAST_WEEKS_TWO formats the weeks text with 2.
        /// </summary>
        public override string ToString()
        {
            String result;
            // Case labels must be distinct constants, so two options can never share one value.
            switch (_sec)
            {
                case TimeLimitOptions.T_NO_LIMITATION:
                    result = LanguageControl.Get_String("str_rss_timeperiod_no_limit");
                    break;
                case TimeLimitOptions.T_PAST_HOURS_THREE:
                    result = String.Format(LanguageControl.Get_String("str_rss_timeperiod_hours"),3);
                    break;
                case TimeLimitOptions.T_PAST_HOURS_SIX:
                    result = String.Format(LanguageControl.Get_String("str_rss_timeperiod_hours"),6);
                    break;
                case TimeLimitOptions.T_PAST_HOURS_TWELVE:
                    result = String.Format(LanguageControl.Get_String("str_rss_timeperiod_hours"),12);
                    break;
                case TimeLimitOptions.T_PAST_DAY_ONE:
                    result = String.Format(LanguageControl.Get_String("str_rss_timeperiod_one_day"));
                    break;
                case TimeLimitOptions.T_PAST_DAYS_THREE:
                    result = String.Format(LanguageControl.Get_String("str_rss_timeperiod_days"),3);
                    break;
                case TimeLimitOptions.T_PAST_WEEK:
                    result = String.Format(LanguageControl.Get_String("str_rss_timeperiod_week"));
                    break;
                case TimeLimitOptions.T_PAST_WEEKS_TWO:
                    result = String.Format(LanguageControl.Get_String("str_rss_timeperiod_weeks"),2);
                    break;
                case TimeLimitOptions.T_PAST_WEEKS_THREE:
                    result = String.Format(LanguageControl.Get_String("str_rss_timeperiod_weeks"),3);
                    break;
                case TimeLimitOptions.T_PAST_MONTH:
                    result = String.Format(LanguageControl.Get_String("str_rss_timeperiod_month"));
                    break;
                default:
                    // Any value that matches none of the constants shows the unknown label instead
                    // of throwing.
                    result = String.Format(LanguageControl.Get_String("str_unknow"));
                    break;
            }
            return result;
        }
    }
}
