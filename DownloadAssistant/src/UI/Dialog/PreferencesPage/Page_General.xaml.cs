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
        /// General page; binds to the inherited PreferenceVM, and the watch folder box is enabled through CB_WatchDir.
        /// </summary>
        public Page_General()
        {
            InitializeComponent();
        }
    }
}
