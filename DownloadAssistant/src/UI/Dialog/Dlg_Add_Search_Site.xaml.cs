/*
 * Lets the user pick a .dlm file and, on OK, hands its path to the shared PreferenceVM for upload.
 * The constructor binds the layout to that same view model. Browse fills TXTBOX_Path from a file
 * picker. OK only reaches the base handler when the path is empty or the upload reports success.
 */
using System.Windows;
using System.Windows.Controls;
using DownloadAssistant.ViewModel;


namespace DownloadAssistant.UI.Dialog
{
    /// <summary>
    /// Interaction logic for Dlg_Add_Search_Site.xaml
    /// </summary>
    public partial class Dlg_Add_Search_Site : ASTUIExtendAPI.Controls.BaseDialog
    {
        /// <summary>
        /// A new picker is created on every Browse click and kept here.
        /// </summary>
        private System.Windows.Forms.OpenFileDialog _fileDlg;
        private PreferenceVM _vmPref;

        public Dlg_Add_Search_Site(PreferenceVM preference)
        {
            InitializeComponent();

            ViewModelButtons.Set_Button_Title(ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.OK, "str_ok");
            ViewModelButtons.Set_Button_Title(ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.Cancel, "str_cancel");

            this.Layout_Root.DataContext = preference;
            _vmPref = preference;
        }

        public override bool On_Button_OK_Click()
        {
            // An empty or null path skips the upload, so OK can finish without a file. A false
            // upload result returns false instead of the base result.
            if (TXTBOX_Path.Text != null && TXTBOX_Path.Text != "")
            {
                if (!_vmPref.UploadDLMFile(TXTBOX_Path.Text))
                {
                    return false;
                }
            }

            return base.On_Button_OK_Click();
        }

        #region event Handler
        private void On_Browse_Click(object sender, RoutedEventArgs e)
        {
            //Create OpenFileDialog 
            _fileDlg = new System.Windows.Forms.OpenFileDialog();

            _fileDlg.Filter = "DLM File (*.dlm)|*dlm";
            _fileDlg.Multiselect = false;

            // Launch OpenFileDialog by calling ShowDialog method 
            System.Windows.Forms.DialogResult result = _fileDlg.ShowDialog();

            // Get the selected file name and display in a TextBox 
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // The path box changes only when the picker ends with OK, so cancelling keeps any
                // earlier path.
                TXTBOX_Path.Text = _fileDlg.FileName;
            }
        }
        #endregion
    }
}
