/*
 * Collects a feed name, URL and interval for adding or editing an RSS feed, and passing existing
 * data prefills the fields. OK stays disabled until both text boxes hold text. On OK the values
 * are copied into Result for the caller to read.
 */
using System.Windows;
using System.Windows.Controls;

namespace DownloadAssistant.UI.Dialog
{
    public class Dlg_Rss_Add_Data
    {
        public string Name { get; set; }
        public string Url { get; set; }
        /// <summary>
        /// Holds the position in CB_Interval, not a time amount; both the constructor and OK map it
        /// through SelectedIndex.
        /// </summary>
        public int Interval { get; set; }
    }
    /// <summary>
    /// Interaction logic for Dlg_Rss_Add.xaml
    /// </summary>
    public partial class Dlg_Rss_Add : ASTUIExtendAPI.Controls.BaseDialog
    {
        public Dlg_Rss_Add_Data Result = new Dlg_Rss_Add_Data();
        public Dlg_Rss_Add(Dlg_Rss_Add_Data data = null)
        {
            InitializeComponent();
            ViewModelButtons.Set_Button_Title(ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.OK, "str_ok");
            ViewModelButtons.Set_Button_Title(ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.Cancel, "str_cancel");

            if (data != null)
            {
                TXTBOX_Name.Text = data.Name;
                TXTBOX_Url.Text = data.Url;
                CB_Interval.SelectedIndex = data.Interval;
            }
            // TextChanged is not raised for boxes that start empty, so OK is set here for the
            // starting text.
            On_TXTBox_TextChanged(null, null);
        }

        #region On_Button_xxxx_Click method's overwrite
        public override bool On_Button_OK_Click()
        {
            Result.Name = TXTBOX_Name.Text;
            Result.Url = TXTBOX_Url.Text;
            Result.Interval = CB_Interval.SelectedIndex;
            return base.On_Button_OK_Click();
        }
        #endregion

        #region On_xxxx_Changed method's overwrite
        private void On_TXTBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The null checks matter because TextChanged can fire while InitializeComponent is
            // still creating the boxes. Example: a name of "News" with an empty URL falls through
            // and disables OK.
            if ( TXTBOX_Name != null && 0 < TXTBOX_Name.Text.Length )
            {
                if (TXTBOX_Url != null && 0 < TXTBOX_Url.Text.Length)
                {
                    // Removing OK from the disable flags enables it; the or below adds it back.
                    ViewModelButtons.ButtonDisableOptions &= ~ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.OK;
                    return;
                }
            }
            ViewModelButtons.ButtonDisableOptions |= ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.OK;
        }
        #endregion
    }
}
