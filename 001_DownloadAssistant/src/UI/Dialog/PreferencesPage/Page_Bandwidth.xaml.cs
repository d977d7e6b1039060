using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DownloadAssistant.Kernel;

namespace DownloadAssistant.UI.Dialog.PreferencesPage
{
    /// <summary>
    /// Page_Bandwidth.xaml 的互動邏輯
    /// </summary>
    public partial class Page_Bandwidth : UserControl
    {
        /// <summary>
        /// Bandwidth page; holds only the rate check boxes defined in its markup.
        /// </summary>
        public Page_Bandwidth()
        {
            InitializeComponent();
        }
    }
}
