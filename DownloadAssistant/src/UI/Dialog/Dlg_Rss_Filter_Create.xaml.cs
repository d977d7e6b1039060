/*
 * Asks for a name for a new RSS filter and stores it in ResultName on OK.
 */
using System.Windows;
using System.Windows.Controls;
using ASTUIExtendAPI.Controls;
using DownloadAssistant.ViewModel;
using DownloadAssistant.Kernel;

namespace DownloadAssistant.UI.Dialog
{
    /// <summary>
    /// Interaction logic for Dlg_Rss_Filter_Create.xaml
    /// </summary>
    public partial class Dlg_Rss_Filter_Create : BaseDialog
    {
        /// <summary>
        /// Stays null unless OK was pressed, and an empty box gives an empty string. The caller
        /// reads it after ShowBaseDialog returns OK.
        /// </summary>
        public string ResultName { get; set; }

        public Dlg_Rss_Filter_Create()
        {
            InitializeComponent();
            ViewModelButtons.Set_Button_Title(ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.OK, "str_ok");
            ViewModelButtons.Set_Button_Title(ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.Cancel, "str_cancel");
        }

        #region On_Button_xxxx_Click method's overwrite
        public override bool On_Button_OK_Click()
        {
            ResultName = TXTBOX_Name.Text;
            return base.On_Button_OK_Click();
        }
        #endregion
    }
}
