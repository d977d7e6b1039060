using System.Windows;
using System.Windows.Controls;
using DownloadAssistant.ViewModel;

namespace DownloadAssistant.UI.Dialog
{
    /// <summary>
    /// Interaction logic for Dlg_Edit_Search_Site.xaml
    /// </summary>
    public partial class Dlg_Edit_Search_Site : ASTUIExtendAPI.Controls.BaseDialog
    {
        private PreferenceVM _vmPref;

        /// <summary>
        /// Edits the account of the preference's selected search site; the caller fetches that
        /// account from the device before opening the dialog.
        /// </summary>
        public Dlg_Edit_Search_Site(PreferenceVM preference)
        {
            InitializeComponent();

            ViewModelButtons.Set_Button_Title(ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.OK, "str_ok");
            ViewModelButtons.Set_Button_Title(ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.Cancel, "str_cancel");

            _vmPref = preference;
            this.Layout_Root.DataContext = _vmPref.SelectedSearchSite;
            TXTBOX_Account.Text = _vmPref.SelectedSearchSite.Account;
            PWDBOX_Password.Password = _vmPref.SelectedSearchSite.Password;
        }

        #region On_Button_xxxx_Click method's overwrite
        public override bool On_Button_OK_Click()
        {
            // SetSearchSiteAccount tests the account on the device first and shows its own
            // failure message; a failed test keeps the dialog open.
            if (!_vmPref.SetSearchSiteAccount(_vmPref.SelectedSearchSite.Name, TXTBOX_Account.Text, PWDBOX_Password.Password))
            {
                return false;
            }

            return base.On_Button_OK_Click();
        }
        #endregion
    }
}
