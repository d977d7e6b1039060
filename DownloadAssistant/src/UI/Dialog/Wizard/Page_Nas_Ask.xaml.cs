using System.Windows;
using System.Windows.Controls;
using DownloadAssistant.ViewModel;
using ASTUIWidget.Wizards;

namespace DownloadAssistant.UI.Dialog.Wizard
{
    /// <summary>
    /// Page_Nas_Ask.xaml 的互動邏輯
    /// </summary>
    public partial class Page_Nas_Ask : BaseWizardPage
    {
        private NasVM _nas;

        /// <summary>
        /// The fields are bound to the given device, so the caller sees what was typed; Finish
        /// logs in to it.
        /// </summary>
        public Page_Nas_Ask(ref NasVM nas)
        {
            InitializeComponent();

            _nas = nas;
            Layout_Root.DataContext = _nas;
            PWDBOX_Password.Password = _nas.Password;

            On_TXTBox_TextChanged(null, null);
        }

        /// <summary>
        /// Login shows its own wait dialog and returns when the login has ended, and its own
        /// message on failure; returning true keeps the wizard open until a login succeeds.
        /// </summary>
        public override bool? On_Finish()
        {
            _nas.Password = PWDBOX_Password.Password;
            _nas.Login(true, true);
            return !_nas.IsConnected;
        }

        /// <summary>
        /// Finish is enabled only while both the address and the account are filled in.
        /// </summary>
        private void On_TXTBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            CanGoToNextPage = (TXTBOX_Address.Text.Trim() != "") && (TXTBOX_Account.Text.Trim() != "");
        }
    }
}
