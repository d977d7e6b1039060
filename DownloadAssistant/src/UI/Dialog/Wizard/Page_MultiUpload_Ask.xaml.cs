using System;
using System.Collections.Generic;
using System.Windows;
using Utility;
using DownloadAssistant.Kernel;
using DownloadAssistant.ViewModel;
using ASTUIWidget.Wizards;

namespace DownloadAssistant.UI.Dialog.Wizard
{
    /// <summary>
    /// Page_MultiUpload_Ask.xaml 的互動邏輯
    /// </summary>
    public partial class Page_MultiUpload_Ask : BaseWizardPage
    {
        /// <summary>
        /// Asks whether the torrents are all added at once or reviewed one by one, then hands the
        /// connection, the files and that choice to Page_Upload_Result through the wizard data.
        /// </summary>
        public Page_MultiUpload_Ask(List<string> files, CgiCtrl cgi)
        {
            InitializeComponent();

            WizardData["Cgi"] = cgi;
            WizardData["Files"] = files;

            // The caller reads this list after the wizard; the automatic mode leaves it empty,
            // since those torrents are already added.
            Application.Current.Properties["MultiUpResult"] = new List<UpTorrentDataVM>();

            TXT_Desc.Text = String.Format(LanguageControl.Get_String("str_multiupload_desc"), files.Count);
            RB_Auto.IsChecked = true;
        }

        /// <summary>
        /// Page_Upload_Result reads the wizard data in its constructor, so the next page is made
        /// again each time the choice changes.
        /// </summary>
        private void On_UploadMode_Checked(object sender, RoutedEventArgs e)
        {
            WizardData["bAuto"] = (RB_Auto.IsChecked == true);
            NextPage = new Page_Upload_Result();
            CanGoToNextPage = true;
        }
    }
}
