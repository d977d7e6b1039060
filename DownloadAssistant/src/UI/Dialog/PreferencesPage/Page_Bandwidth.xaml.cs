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
        /// Bandwidth page; its markup binds to the PreferenceVM it inherits as DataContext.
        /// </summary>
        public Page_Bandwidth()
        {
            InitializeComponent();
        }
    }
}
