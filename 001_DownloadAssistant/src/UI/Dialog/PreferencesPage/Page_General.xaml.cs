using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DownloadAssistant.Kernel;

namespace DownloadAssistant.UI.Dialog.PreferencesPage
{
    /// <summary>
    /// Page_General.xaml 的互動邏輯
    /// </summary>
    public partial class Page_General : UserControl
    {
        /// <summary>
        /// General page; the watch folder box is enabled through a binding to CB_WatchDir.
        /// </summary>
        public Page_General()
        {
            InitializeComponent();
        }
    }
}
