using System.Windows;
using System.Windows.Controls;
using ASTUIExtendAPI.Controls;
using ASTUIExtendAPI.MVVM.ViewModels;
using ASTUIWidget.Dialogs;
using DownloadAssistant.Kernel;
using Utility;

namespace DownloadAssistant.UI.Dialog
{
    /// <summary>
    /// Interaction logic for Dlg_User_Initial.xaml
    /// </summary>
    public partial class Dlg_User_Initial : BaseDialog
    {
        private CgiCtrl _cgi = null;

        /// <summary>
        /// First use of the Download Center by this account: the user picks the default download
        /// folder on the device, and OK sends it through the given connection.
        /// </summary>
        public Dlg_User_Initial(CgiCtrl cgi) : base()
        {
            InitializeComponent();

            ViewModelButtons.Set_Button_Title(ButtonOptions.OK, "str_ok");
            ViewModelButtons.Set_Button_Title(ButtonOptions.Cancel, "str_cancel");

            // OK stays disabled until a folder is chosen.
            ViewModelButtons.ButtonDisableOptions |= ButtonOptions.OK;

            _cgi = cgi;
        }

        #region On_Button_xxxx_Click method's overwrite
        public override bool On_Button_OK_Click()
        {
            // A failed call keeps the dialog open, so the user can try again or cancel.
            if (_cgi.SetUserInitPref(TXTBOX_DefaultFolder.Text) != 0)
            {
                MessageDialog.Show(this, MessageDialogButton.OK,
                    LanguageControl.Get_String("str_error_unable_apply_settings"));
                return false;
            }

            return base.On_Button_OK_Click();
        }
        #endregion

        #region event Handler
        private void On_BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            Dlg_Select_Folder dlg = new Dlg_Select_Folder(_cgi);
            dlg.Owner = this;
            ButtonResult retDlg = dlg.ShowBaseDialog();
            if (retDlg == ButtonResult.OK && dlg.ResultSelFolder != null)
            {
                TXTBOX_DefaultFolder.Text = dlg.ResultSelFolder;
                ViewModelButtons.ButtonDisableOptions &= ~ButtonOptions.OK;
            }
        }
        #endregion
    }
}
