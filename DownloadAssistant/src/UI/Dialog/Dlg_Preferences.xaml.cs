/*
 * Edits the preferences read from the CgiCtrl through a PreferenceVM bound to the settings tab
 * control. The three base buttons are retitled: Yes acts as OK and saves before the base handling,
 * No leaves without saving, and the Cancel slot acts as Apply, saving while returning false.
 */
using System.Windows;
using System.Windows.Controls;
using DownloadAssistant.Kernel;
using DownloadAssistant.ViewModel;


namespace DownloadAssistant.UI.Dialog
{
    /// <summary>
    /// Interaction logic for Dlg_Preferences.xaml
    /// </summary>
    public partial class Dlg_Preferences : ASTUIExtendAPI.Controls.BaseDialog
    {
        private CgiCtrl _cgi;
        private PreferenceVM _preferVM;


        /// <summary>
        /// Constructor
        /// </summary>
        public Dlg_Preferences( CgiCtrl cgi )
        {
            InitializeComponent();
            ViewModelButtons.Build_Button_List(ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.Yes | ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.No | ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.Cancel);
            ViewModelButtons.Set_Button_Title(ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.Yes, "str_ok");
            ViewModelButtons.Set_Button_Title(ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.No, "str_cancel");
            ViewModelButtons.Set_Button_Title(ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.Cancel, "str_apply");

            _cgi = cgi;

            // Starts from an empty PreferenceData that GetPreference fills through the ref
            // argument. The view model is built only after that call, so it wraps the loaded
            // values.
            PreferenceData preferDt = new PreferenceData();

            cgi.GetPreference(ref preferDt);
            _preferVM = new PreferenceVM(preferDt, cgi);

            TBC_Settings.DataContext = _preferVM;
        }

        #region On_Button_xxxx_Click method's overwrite
        /// <summary>
        /// Save modification, then close the dialog
        /// </summary>
        public override bool On_Button_Yes_Click()
        {
            // Saving happens before the base handler runs, so the data is written before the
            // dialog's normal OK handling.
            _preferVM.SavePreference();
            return base.On_Button_Yes_Click();
        }

        /// <summary>
        /// Close the dialog without saving
        /// </summary>
        public override bool On_Button_No_Click()
        {
            return base.On_Button_No_Click();
        }

        /// <summary>
        /// Save modification
        /// </summary>
        public override bool On_Button_Cancel_Click()
        {
            // Saves but returns false rather than calling the base handler, which is how this
            // Apply button differs from Yes.
            _preferVM.SavePreference();
            return false;
        }


        #endregion
    }
}
