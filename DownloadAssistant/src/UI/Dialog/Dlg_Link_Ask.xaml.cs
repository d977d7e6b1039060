using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ASTUIExtendAPI.Controls;
using ASTUIExtendAPI.MVVM.ViewModels;
using DownloadAssistant.Kernel;
using DownloadAssistant.ViewModel;

namespace DownloadAssistant.UI.Dialog
{
    /// <summary>
    /// Dlg_Link_Ask.xaml 的互動邏輯
    /// </summary>
    public partial class Dlg_Link_Ask : BaseDialog
    {
        private LinkTypeDataVM _dataVM = null;
        private List<string> _torrentFiles = new List<string>();

        /// <summary>
        /// Keeps the given view model, so the choices made here are visible to the caller after
        /// the dialog closes. LinkType and Paths are written only on OK.
        /// </summary>
        public Dlg_Link_Ask(ref LinkTypeDataVM data) : base()
        {
            InitializeComponent();

            ViewModelButtons.Set_Button_Title(ButtonOptions.OK, "str_ok");
            ViewModelButtons.Set_Button_Title(ButtonOptions.Cancel, "str_cancel");

            _dataVM = data;
            Layout_Root.DataContext = _dataVM;
            PWDBOX_Password.Password = _dataVM.Password;

            if (_dataVM.LinkType == (int)LinkDataType.URL)
                RB_URL.IsChecked = true;
            else
                RB_Torrent.IsChecked = true;
        }

        /// <summary>
        /// The caller supplies the connection to browse with; OnBrowseFolderExecute must be set
        /// before the Browse button is clicked.
        /// </summary>
        public Dlg_Task_Content_Ask.DelegateBrowseFolderMethod OnBrowseFolderExecute;

        #region On_Button_xxxx_Click method's overwrite
        public override bool On_Button_OK_Click()
        {
            _dataVM.Paths.Clear();
            if (RB_URL.IsChecked == true)
            {
                _dataVM.LinkType = (int)LinkDataType.URL;
                // NasVM.AddURL joins the paths with nothing between them, so each URL keeps its
                // line end; blank lines are dropped.
                foreach (string line in TXTBOX_Urls.Text.Split('\n'))
                {
                    string url = line.Trim();
                    if (url != "")
                        _dataVM.Paths.Add(url + "\n");
                }
            }
            else
            {
                _dataVM.LinkType = (int)LinkDataType.TORRENT;
                _dataVM.Paths.AddRange(_torrentFiles);
            }
            _dataVM.Password = PWDBOX_Password.Password;

            return base.On_Button_OK_Click();
        }
        #endregion

        #region event Handler
        private void On_BrowseTorrentButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog fileDlg = new System.Windows.Forms.OpenFileDialog();
            fileDlg.Filter = "Torrent File (*.torrent)|*.torrent";
            fileDlg.Multiselect = true;

            if (fileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _torrentFiles = new List<string>(fileDlg.FileNames);
                TXTBOX_TorrentFiles.Text = String.Join(Environment.NewLine, _torrentFiles);
                Update_OK_State();
            }
        }

        private void On_BrowseFolderButton_Click(object sender, RoutedEventArgs e)
        {
            CgiCtrl cgi = OnBrowseFolderExecute();

            Dlg_Select_Folder dlg = new Dlg_Select_Folder(cgi);
            dlg.Owner = this;
            ButtonResult retDlg = dlg.ShowBaseDialog();
            if (retDlg == ButtonResult.OK && dlg.ResultSelFolder != null)
            {
                _dataVM.DefaultDir = dlg.ResultSelFolder;
            }
        }

        private void On_LinkType_Checked(object sender, RoutedEventArgs e)
        {
            Update_OK_State();
        }

        private void On_TXTBOX_Urls_TextChanged(object sender, TextChangedEventArgs e)
        {
            Update_OK_State();
        }
        #endregion

        /// <summary>
        /// OK is enabled only while the chosen kind has something to add: at least one torrent
        /// file, or some text in the URL box.
        /// </summary>
        private void Update_OK_State()
        {
            bool isEnableOK = (RB_URL.IsChecked == true) ? (TXTBOX_Urls.Text.Trim() != "") : (_torrentFiles.Count > 0);
            if (isEnableOK)
                ViewModelButtons.ButtonDisableOptions &= ~ButtonOptions.OK;
            else
                ViewModelButtons.ButtonDisableOptions |= ButtonOptions.OK;
        }
    }
}
