/*
 * Shows a torrent's file list and target folder so the user can choose which files are wanted.
 * Every handler that changes FileWanted flags ends by calling On_Content_Click, which enables OK
 * only while at least one file is wanted. This covers row clicks, the keyboard, the all-checkbox
 * and the select/unselect buttons. The browse button gets a CgiCtrl from the OnBrowseFolderExecute
 * callback, opens Dlg_Select_Folder with it, and writes the chosen path into DefaultDir.
 */
using ASTUIExtendAPI.Controls;
using ASTUIExtendAPI.MVVM.ViewModels;
using DownloadAssistant.Kernel;
using DownloadAssistant.ViewModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace DownloadAssistant.UI.Dialog
{
    /// <summary>
    /// Dlg_Task_Content_Ask.xaml 的互動邏輯
    /// </summary>
    public partial class Dlg_Task_Content_Ask : BaseDialog
    {
        private UpTorrentDataVM _dataVM = null;

        public Dlg_Task_Content_Ask(ref UpTorrentDataVM data) : base()
        {
            InitializeComponent();
            
            ViewModelButtons.Set_Button_Title(ButtonOptions.OK, "str_ok");
            ViewModelButtons.Set_Button_Title(ButtonOptions.Cancel, "str_cancel");

            // One view model backs both the bindings under Layout_Root and, through ContentList,
            // the grid rows.
            _dataVM = data;
            Layout_Root.DataContext = _dataVM;
            DG_TorrentContent.ItemsSource = data.ContentList;
        }

        public delegate CgiCtrl DelegateBrowseFolderMethod();
        /// <summary>
        /// Must be assigned before the browse button is clicked, since it is invoked without a
        /// check.
        /// </summary>
        public DelegateBrowseFolderMethod OnBrowseFolderExecute;

        private void On_BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            CgiCtrl cgi = OnBrowseFolderExecute();

            Dlg_Select_Folder dlg = new Dlg_Select_Folder(cgi);
            dlg.Owner = this;
            ButtonResult retDlg = dlg.ShowBaseDialog();
            if (retDlg == ButtonResult.OK)
            {
                // If OK was pressed with no folder node selected, this sets DefaultDir to null.
                _dataVM.DefaultDir = dlg.ResultSelFolder;
            }
        }

        private void On_CheckBox_All_Changed(object sender, RoutedEventArgs e)
        {
            bool selAll = (bool)this.CB_All.IsChecked;
            foreach (TorrentContentVM item in _dataVM.ContentList)
            {
                item.FileWanted = selAll;
            }

            // Recomputes whether OK may be enabled, now that every file has the same state.
            this.On_Content_Click(null, null);
        }

        private void On_SelectAllButton_Click(object sender, RoutedEventArgs e)
        {
            this.CB_All.IsChecked = true;
            foreach (TorrentContentVM item in _dataVM.ContentList)
            {
                item.FileWanted = true;
            }
            this.On_Content_Click(null, null);
        }

        private void On_UnSelectAllButton_Click(object sender, RoutedEventArgs e)
        {
            this.CB_All.IsChecked = false;
            foreach (TorrentContentVM item in _dataVM.ContentList)
            {
                item.FileWanted = false;
            }
            this.On_Content_Click(null, null);
        }

        private void On_Content_Clicked(object sender, MouseButtonEventArgs e)
        {
            DataGridRow row = sender as DataGridRow;
            TorrentContentVM item = row.Item as TorrentContentVM;

            item.FileWanted = !item.FileWanted;
            this.On_Content_Click(null, null);
        }

        private void On_DG_TorrentContent_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled stops the grid from scrolling to bring a clicked row or
            // cell fully into view.
            e.Handled = true;
        }

        private void On_Content_KeyUp(object sender, KeyEventArgs e)
        {
            if (DG_TorrentContent.SelectedItem == null)
                return;

            if (e.Key == Key.Space || e.Key == Key.Enter)
            {
                TorrentContentVM item = DG_TorrentContent.SelectedItem as TorrentContentVM;

                // Every selected row gets the inverse of the current item's state, so a mixed
                // selection becomes uniform. For example, if the current item is wanted, all
                // selected rows become unwanted.
                bool sel = !item.FileWanted;
                foreach (TorrentContentVM sub in DG_TorrentContent.SelectedItems)
                {
                    sub.FileWanted = sel;
                }
                this.On_Content_Click(null, null);

                e.Handled = true;
            }
        }

        private void On_Content_Click(object sender, RoutedEventArgs e)
        {
            bool isEnableOK = false;
            for (int i = 0; i < _dataVM.ContentList.Count; i++)
            {
                TorrentContentVM item = _dataVM.ContentList.ElementAt<TorrentContentVM>(i);
                if (item.FileWanted)
                {
                    isEnableOK = true;
                    break;
                }
            }

            if (isEnableOK == false)
            {
                // Setting or masking out only the OK flag leaves any other disabled buttons as
                // they are. An empty ContentList keeps OK disabled.
                this.ViewModelButtons.ButtonDisableOptions = this.ViewModelButtons.ButtonDisableOptions | ButtonOptions.OK;
            }
            else
            {
                this.ViewModelButtons.ButtonDisableOptions = this.ViewModelButtons.ButtonDisableOptions & ~ButtonOptions.OK;
            }
        }
    }
}
