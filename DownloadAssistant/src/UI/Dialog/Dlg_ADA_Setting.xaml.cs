/*
 * Lets the user pick the display language and, from the saved devices, the one that receives
 * torrents opened from the file manager. It preselects the current language and the device whose
 * address matches the stored one. On OK it loads a language only if it changed, and it stores the
 * chosen device's address.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Utility;
using DownloadAssistant.RegOpration;
using DownloadAssistant.ViewModel;

namespace DownloadAssistant.UI.Dialog
{
    /// <summary>
    /// Interaction logic for Dlg_ADA_Setting.xaml
    /// </summary>
    public partial class Dlg_ADA_Setting : ASTUIExtendAPI.Controls.BaseDialog
    {
        private LanguageControl _langCtrl;

        /// <summary>
        /// The program's own settings: its language, and the device that receives torrents opened
        /// from the file manager (stored by address).
        /// </summary>
        public Dlg_ADA_Setting(LanguageControl langCtrl, NasCollection nasList)
        {
            InitializeComponent();
            ViewModelButtons.Set_Button_Title(ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.OK, "str_ok");
            ViewModelButtons.Set_Button_Title(ASTUIExtendAPI.MVVM.ViewModels.ButtonOptions.Cancel, "str_cancel");

            _langCtrl = langCtrl;
            CB_Language.ItemsSource = _langCtrl.Get_Language_List();
            // The items are language names, so the current language is selected by its name.
            CB_Language.SelectedItem = _langCtrl.currentLanguage.name;

            string address = RegMethod.GetDBClick_NAS();
            CB_DBClickNas.ItemsSource = nasList;
            // If no device has the stored address, or none is stored, nothing is selected. With
            // duplicate addresses, the first match wins.
            CB_DBClickNas.SelectedItem = nasList.FirstOrDefault(x => x.Address == address);
        }

        #region On_Button_xxxx_Click method's overwrite
        public override bool On_Button_OK_Click()
        {
            string language = CB_Language.SelectedItem as string;
            // A null selection or the same language leaves the loaded language as it is.
            if (language != null && language != _langCtrl.currentLanguage.name)
            {
                _langCtrl.LoadLanguage(language);
            }

            NasVM nas = CB_DBClickNas.SelectedItem as NasVM;
            // With no device selected, the stored address is left unchanged rather than cleared.
            if (nas != null)
            {
                RegMethod.SetDBClick_NAS(nas.Address);
            }

            return base.On_Button_OK_Click();
        }
        #endregion
    }
}
