/*
 * Shows the obsolete-version tip from a NasVM data context in TXT_Tip.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DownloadAssistant.ViewModel;
using ASTUIExtendAPI.Controls;
using ASTUIExtendAPI.MVVM.ViewModels;

namespace DownloadAssistant.UI.Dialog
{
    /// <summary>
    /// Interaction logic for Dlg_Version_Obsolete.xaml
    /// </summary>
    public partial class Dlg_Version_Obsolete : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Dlg_Version_Obsolete()
        {
            InitializeComponent();
        }

        #region event handler
        /// <summary>
        /// LayoutUpdated fires on every layout pass, so the text follows changes to ObsoleteTip. A
        /// missing or different data context leaves the text as it was.
        /// </summary>
        private void On_LayoutUpdated(object sender, EventArgs e)
        {
            var vModel = DataContext as NasVM;

            if (vModel != null)
            {
                TXT_Tip.Text = vModel.ObsoleteTip;
            }
        }
        #endregion
    }
}
