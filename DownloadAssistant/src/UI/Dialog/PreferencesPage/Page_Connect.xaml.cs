using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DownloadAssistant.Kernel;

namespace DownloadAssistant.UI.Dialog.PreferencesPage
{
    /// <summary>
    /// Page_Connect.xaml 的互動邏輯
    /// </summary>
    public partial class Page_Connect : UserControl
    {
        /// <summary>
        /// Connection page; its markup binds to the PreferenceVM it inherits as DataContext.
        /// </summary>
        public Page_Connect()
        {
            InitializeComponent();
        }
    }
}
