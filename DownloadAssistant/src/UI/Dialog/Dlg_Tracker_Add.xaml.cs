using System.Windows;
using System.Windows.Controls;

namespace DownloadAssistant.UI.Dialog
{
    /// <summary>
    /// Interaction logic for Dlg_Tracker_Add.xaml
    /// </summary>
    public partial class Dlg_Tracker_Add : ASTUIExtendAPI.Controls.BaseDialog
    {
        /// <summary>
        /// The tracker URLs typed by the user, one per line, joined by "\n" (carriage returns
        /// removed) as the tracker parameter of the request; set only on OK.
        /// </summary>
        public string Result { get; set; }

        public Dlg_Tracker_Add()
        {
            InitializeComponent();
            ViewModelButtons.Set_Button_Title(ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.OK, "str_ok");
            ViewModelButtons.Set_Button_Title(ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.Cancel, "str_cancel");

            // OK stays disabled until something is typed.
            ViewModelButtons.ButtonDisableOptions |= ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.OK;
        }

        #region On_Button_xxxx_Click method's overwrite
        public override bool On_Button_OK_Click()
        {
            Result = TXTBOX_Trackers.Text.Replace("\r", "").Trim();
            return base.On_Button_OK_Click();
        }
        #endregion

        #region On_xxxx_Changed method's overwrite
        private void On_TXTBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (0 < TXTBOX_Trackers.Text.Trim().Length)
            {
                ViewModelButtons.ButtonDisableOptions &= ~ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.OK;
                return;
            }
            ViewModelButtons.ButtonDisableOptions |= ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.OK;
        }
        #endregion
    }
}
