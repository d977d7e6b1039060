/*
 * Reads the default download folder and the torrent scheduler settings from the download CGI.
 * GetDefaultDir runs the preference fetch on a worker task while a modal wait dialog blocks the
 * caller, and the task closes the dialog through the UI dispatcher when it finishes. GetScheduler
 * sends one request and copies the JSON fields into the caller's SchedulerData.
 */
using System;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;


namespace DownloadAssistant.Kernel
{
  public partial class CgiCtrl : BaseCGI.BaseCGI
  {


    public string GetDefaultDir()
    {
      CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
      CancellationToken cancellationToken = cancellationTokenSource.Token;

      var waitDlg = new UI.Dialog.Dlg_Wait_NAS_Response();

      // ret stays empty if GetPreference returns a nonzero code.
      var ret = "";

      Task.Factory.StartNew(() =>
                  {
                    PreferenceData tempItem = new PreferenceData();

                    if (GetPreference(ref tempItem) == 0)
                      ret = tempItem.DefaultDLDir;
                  }, cancellationToken).ContinueWith(x =>
                  {
                    // The continuation runs off the UI thread, so closing the window goes through
                    // the dispatcher; the IsVisible check skips a dialog that is already closed.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                      if (waitDlg.IsVisible)
                      {
                        waitDlg.Close();
                      }
                    }));
                  });

      waitDlg.Owner = Application.Current.MainWindow;
      var result = waitDlg.ShowDialog();

      // Cancel is called only when the dialog returns true; a plain Close from the continuation
      // returns false.
      if (result != null && true == (bool)result)
        cancellationTokenSource.Cancel();

      return ret;
    }

    public long GetScheduler(ref SchedulerData data)
    {
      string sub_cgi = "/apps/download-center/btdlm.cgi?act=torrent-scheduler-get";
      string query_string = string.Format("sid={0}", SID);

      var result = Send_Request(WebSite, sub_cgi, query_string, null);

      if (BaseCGI.CGIErrorCode.SUCCESS == result.ErrorCode)
      {
        data.EnableScheduler = Convert.ToBoolean(result.JsonData["enable_scheduler"]);

        data.MaxDownloadSpeed = Convert.ToInt32(result.JsonData["max_download_speed"]);

        data.MaxUploadSpeed = Convert.ToInt32(result.JsonData["max_upload_speed"]);

        data.EnableMaxDownloadSpeed = Convert.ToBoolean(result.JsonData["enable_max_download_speed"]);

        data.EnableMaxUploadSpeed = Convert.ToBoolean(result.JsonData["enable_max_upload_speed"]);

        // Each weekday name adds one 24-entry array, one value per hour, to ArrynSche in
        // WeekDayName order, without clearing earlier entries.
        for(int i=0; i<SchedulerData.WeekDayName.Length; i++)
        {
          var daySchedule =result.JsonData[SchedulerData.WeekDayName[i]];

          var val = new int[24];

          for(int j=0; j<24; j++)
          {
            val[j] = Convert.ToInt32(daySchedule[j]);
          }

          data.ArrynSche.Add(val);
        }
      }

      // On failure data is left untouched and only the error code is returned.
      return (long)result.ErrorCode;
    }
  }   
}
