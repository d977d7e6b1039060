/*
 * Asks how a task should be removed and exposes the choice as RemoveMode after OK.
 */
using System.Windows;
using System.Windows.Controls;

namespace DownloadAssistant.UI.Dialog
{
    /// <summary>
    /// Interaction logic for Dlg_Remove_Task.xaml
    /// </summary>
    public partial class Dlg_Remove_Task : ASTUIExtendAPI.Controls.BaseDialog
    {
        /// <summary>
        /// Set to 1 when the task-data option was checked at OK, otherwise 0. It stays 0 if OK is
        /// never pressed.
        /// </summary>
        public int RemoveMode { get; set; }

        public Dlg_Remove_Task()
        {
            InitializeComponent();
            ViewModelButtons.Set_Button_Title(ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.OK, "str_ok");
            ViewModelButtons.Set_Button_Title(ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.Cancel, "str_cancel");
        }

        #region On_Button_xxxx_Click method's overwrite
        public override bool On_Button_OK_Click()
        {
            // IsChecked is a nullable bool, so an indeterminate state counts as unchecked.
            if (RB_TaskData.IsChecked == true)
            {
                RemoveMode = 1;
            }
            else
            {
                RemoveMode = 0;
            }
            return base.On_Button_OK_Click();
        }
        #endregion
    }
}
