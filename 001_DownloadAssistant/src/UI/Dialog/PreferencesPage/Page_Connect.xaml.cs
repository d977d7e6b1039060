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
        /// Connection page; its markup is an empty grid, so there is nothing to set up.
        /// </summary>
        public Page_Connect()
        {
            InitializeComponent();
        }
    }
}
