using System.Windows;
using System.Windows.Controls;

namespace DownloadAssistant.UI.Dialog
{
    /// <summary>
    /// Interaction logic for Dlg_Reconnect.xaml
    /// </summary>
    public partial class Dlg_Reconnect : UserControl
    {
        /// <summary>
        /// An overlay over the main window for the selected device (its DataContext): it shows
        /// while the device is not connected, offers Reconnect and Close through the device's
        /// commands, and shows the obsolete-version tip instead of its own when that applies.
        /// </summary>
        public Dlg_Reconnect()
        {
            InitializeComponent();
        }
    }
}
