using System;
using System.Windows;
using System.Windows.Controls;

namespace DownloadAssistant.UI.Dialog
{
    /// <summary>
    /// Dlg_Wait_UploadTorrent.xaml 的互動邏輯
    /// </summary>
    public partial class Dlg_Wait_UploadTorrent : Window
    {
        public static readonly DependencyProperty UploadStatusProperty =
            DependencyProperty.Register("UploadStatus", typeof(string), typeof(Dlg_Wait_UploadTorrent), new PropertyMetadata(""));

        /// <summary>
        /// The progress shown under the wait text, e.g. "2/5". A dependency property, so it must
        /// be set on the dialog's thread (the uploader sets it through the dispatcher).
        /// </summary>
        public string UploadStatus
        {
            get { return (string)GetValue(UploadStatusProperty); }
            set { SetValue(UploadStatusProperty, value); }
        }

        public Dlg_Wait_UploadTorrent()
        {
            InitializeComponent();
        }

        private void On_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult also closes a window shown modally; true tells the caller to
            // stop before the next file.
            this.DialogResult = true;
        }
    }
}
