/*
 * Shows the outcome of uploading a batch of torrent files to the device. Depending on a mode flag
 * from the wizard data, it either adds each uploaded torrent straight away or lets the user pick
 * which ones to keep. The constructor pulls the CgiCtrl, the file list and the flag from
 * WizardData. The Loaded handler runs the uploads on a worker task while a modal wait dialog
 * blocks the page, and it marshals progress and result rows back through the dispatcher. In manual
 * mode, On_Finish then hands the checked rows to Application properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.IO;
using Utility;
using DownloadAssistant.UI;
using DownloadAssistant.ViewModel;
using DownloadAssistant.Kernel;
using ASTUIWidget.Wizards;
using System.Threading.Tasks;
using System.Threading;

namespace DownloadAssistant.UI.Dialog.Wizard
{
    /// <summary>
    /// Page_Upload_Result.xaml 的互動邏輯
    /// </summary>
    public partial class Page_Upload_Result : BaseWizardPage
    {
        DownloadAssistant.Kernel.CgiCtrl _cgi;
        /// <summary>
        /// Rows bound to LV_Ret; they are only touched on the UI thread, since the worker adds
        /// items through Dispatcher.Invoke.
        /// </summary>
        private ObservableCollection<UpTorrentDataVM> _updataList = new ObservableCollection<UpTorrentDataVM>();
        private List<string> _files;
        private bool _bAuto = false;

        public Page_Upload_Result()
        {
            InitializeComponent();

            // The keys "Cgi", "Files" and "bAuto" must be present in WizardData or the indexer
            // throws; a null "bAuto" converts to false, which gives manual mode.
            _cgi = ((Dictionary<string, object>)(this.WizardData))["Cgi"] as CgiCtrl;
            _files = ((Dictionary<string, object>)(this.WizardData))["Files"] as List<string>;
            _bAuto = Convert.ToBoolean(((Dictionary<string, object>)(this.WizardData))["bAuto"]);

            // 是否重新選擇以及上傳成功文字顯示
            TXT_Desc.Text = _bAuto == false ? LanguageControl.Get_String("str_rtp_txt_title") : LanguageControl.Get_String("str_result");

            this.LV_Ret.ItemsSource = _updataList;
            this.LV_Ret.Tag = _bAuto;

            CanGoToNextPage = true;
        }

        private void On_WizardPage_Loaded(object sender, RoutedEventArgs e)
        {
            CancellationTokenSource tokenSource = new CancellationTokenSource();
            var cancelToken = tokenSource.Token;
            // Created before the task starts so that both the worker and the continuation can
            // close it; it is shown modally at the end of this method.
            Dlg_Wait_UploadTorrent waitDlg = new Dlg_Wait_UploadTorrent();

            if (_bAuto)
            {
                IMG_Success.Visibility = System.Windows.Visibility.Visible;

                var defDir = "";
                // Fetched once on the UI thread before the worker starts, so every row in the
                // batch gets the same directory.
                defDir = _cgi.GetDefaultDir();

                Task.Factory.StartNew(() =>
                {
                    int fileIndex = 1;
                    foreach (var file in _files)
                    {
                        // Checked only between files, so a cancel lets the current upload finish
                        // before the loop stops.
                        if (cancelToken.IsCancellationRequested)
                        {
                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                if (waitDlg.IsVisible)
                                {
                                    waitDlg.Close();
                                }
                            }));

                            break;
                        }

                        waitDlg.Dispatcher.Invoke((Action)(() =>
                        {
                            // Invoke is synchronous, so the counter advances before the next
                            // upload; with three files the dialog shows 1/3, then 2/3, then 3/3.
                            waitDlg.UploadStatus = string.Format("{0}/{1}", fileIndex++, _files.Count);
                        }));

                        UpTorrentData up_data = new UpTorrentData();
                        long ret = _cgi.UploadTorrent(file, ref up_data);

                        UpTorrentDataVM vm = new UpTorrentDataVM(up_data, _cgi.IsAdmin);
                        // A failed upload is named after its file, shown in the list and not
                        // passed to AddTorrent.
                        if (ret != Utility.Error.S_OK)
                        {
                            vm.UpError = true;
                            vm.Name = Path.GetFileName(file);
                        }
                        else
                        {
                            this.Dispatcher.Invoke((Action)(() => {
                                vm.DefaultDir = defDir;
                            }));

                            // Auto mode adds each successful torrent immediately, so On_Finish has
                            // nothing left to collect in this mode.
                            _cgi.AddTorrent(vm.DefaultDir, false, vm.GetData());
                        }

                        this.Dispatcher.Invoke((Action)(() =>
                            {
                                _updataList.Add(vm);
                            }));
                    }
                }, tokenSource.Token).ContinueWith(x =>
                {
                    // The continuation runs however the task ended, closing the wait dialog so
                    // that ShowDialog below returns.
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            if (waitDlg.IsVisible)
                            {
                                waitDlg.Close();
                            }
                        }));
                });
            }
            else
            {
                IMG_Success.Visibility = System.Windows.Visibility.Collapsed;

                var defDir = "";
                defDir = _cgi.GetDefaultDir();
                
                Task.Factory.StartNew(() =>
                {
                    int fileIndex = 1;
                    foreach (var file in _files)
                    {
                        if (cancelToken.IsCancellationRequested)
                        {
                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                if (waitDlg.IsVisible)
                                {
                                    waitDlg.Close();
                                }
                            }));

                            break;
                        }

                        waitDlg.Dispatcher.Invoke((Action)(() =>
                        {
                            waitDlg.UploadStatus = string.Format("{0}/{1}", fileIndex++, _files.Count);
                        }));

                        UpTorrentData up_data = new UpTorrentData();
                        long ret = _cgi.UploadTorrent(file, ref up_data);

                        UpTorrentDataVM vm = new UpTorrentDataVM(up_data, _cgi.IsAdmin);
                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            if (ret != Utility.Error.S_OK)
                            {
                                vm.UpError = true;
                                vm.Name = Path.GetFileName(file);
                            }
                            else
                            {
                                // Successful uploads start checked, so On_Finish keeps them unless
                                // the user unticks them; failed rows are never set checked here.
                                vm.IsCheck = true;
                                vm.DefaultDir = defDir;
                            }
                            _updataList.Add(vm);
                        }));
                    }
                }, tokenSource.Token).ContinueWith(x =>
                {
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        if (waitDlg.IsVisible)
                        {
                            waitDlg.Close();
                        }
                    }));
                });
            }

            // 等待上傳完成後，可以關閉視窗
            waitDlg.Owner = Application.Current.MainWindow;
            // ShowDialog pumps messages while it blocks, which is what lets the worker's
            // Dispatcher.Invoke calls run; a true result cancels the token, so the loop stops
            // before its next file.
            var result = waitDlg.ShowDialog();
            if ((result.HasValue) && (result == true))
            {
                tokenSource.Cancel();
            }
        }

        public override bool? On_Finish()
        {
            // Auto mode already added the torrents during loading, so finishing needs no result
            // list.
            if (_bAuto)
                return base.On_Finish();

            // 結束指令只會回傳被打勾的項目
            System.Collections.Generic.List<UpTorrentDataVM> results = new System.Collections.Generic.List<UpTorrentDataVM>();
            foreach (var item in _updataList)
            {
                if (item.IsCheck == true)
                    results.Add(item);
            }

            // Manual mode publishes the checked rows here for code outside the wizard; an empty
            // list is stored if nothing was checked.
            Application.Current.Properties["MultiUpResult"] = results;

            // 如果回傳值回true，則會直接回導到資料選擇的頁面
            return false;
        }
    }
}
