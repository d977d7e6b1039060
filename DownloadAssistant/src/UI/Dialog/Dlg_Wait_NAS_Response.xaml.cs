/*
 * A small wait window whose Cancel button records the choice in IsClickedCancel and sets
 * DialogResult; the flag is reset each time the window is activated.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DownloadAssistant.UI.Dialog
{
    /// <summary>
    /// Dlg_Wait_Nas_Response.xaml 的互動邏輯
    /// </summary>
    public partial class Dlg_Wait_NAS_Response : Window
    {
        public bool IsClickedCancel = false;

        public Dlg_Wait_NAS_Response()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            
        }

        private void On_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window when it was shown with ShowDialog.
            this.DialogResult = IsClickedCancel = true;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            IsClickedCancel = false;
        }
    }
}
