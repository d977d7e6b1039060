/*
 * Asks for a new folder's name, keeps OK disabled while the box is empty, and copies the text to
 * ResultFolderName when OK closes the dialog.
 */
using System.Windows;
using System.Windows.Controls;

namespace DownloadAssistant.UI.Dialog
{
    /// <summary>
    /// Interaction logic for Dlg_Create_Folder.xaml
    /// </summary>
    public partial class Dlg_Create_Folder : ASTUIExtendAPI.Controls.BaseDialog
    {
        /// <summary>
        /// The name typed for the new folder; set only on OK.
        /// </summary>
        public string ResultFolderName { get; set; }

        public Dlg_Create_Folder()
        {
            InitializeComponent();
            ViewModelButtons.Set_Button_Title(ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.OK, "str_ok");
            ViewModelButtons.Set_Button_Title(ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.Cancel, "str_cancel");

            // OK stays disabled until a name is typed.
            ViewModelButtons.ButtonDisableOptions |= ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.OK;
        }

        #region On_Button_xxxx_Click method's overwrite
        public override bool On_Button_OK_Click()
        {
            // The text is taken as typed, untrimmed. Only an empty box disables OK, so a name of
            // spaces is accepted.
            ResultFolderName = TXTBOX_Name.Text;
            return base.On_Button_OK_Click();
        }
        #endregion

        #region On_xxxx_Changed method's overwrite
        private void On_TXTBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // ButtonDisableOptions is a flag set: clearing the OK bit enables OK and setting it
            // disables OK. The other buttons' bits are left as they are.
            if (0 < TXTBOX_Name.Text.Length)
            {
                ViewModelButtons.ButtonDisableOptions &= ~ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.OK;
                return;
            }
            ViewModelButtons.ButtonDisableOptions |= ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.OK;
        }
        #endregion
    }
}
