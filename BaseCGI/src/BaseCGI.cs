/*
 * Wraps a CGI web service reached over HTTPS POST and keeps the login session that later calls
 * need. Send_Request is the single path to the server: it posts either form-encoded text or a
 * multipart file upload, then turns the reply, an HTTP error or an exception into a CGIResult.
 * Failures are passed to Error_Invoke, which reports them with the name of the method that called
 * Send_Request. Login must succeed first, because it stores the site, SID and server name that
 * Logout and other calls reuse. StopRequest and Send_Request share one cancellation source under a
 * lock, so a stop only affects the most recent request.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace BaseCGI
{
    public class BaseCGI
    {
        #region Attributes

        public string WebSite { get; private set; }

        public bool IsAdmin { get; private set; }

        public string SID { get; private set; }

        public bool IsLogin
        {
            // A session exists only while SID is non-null; a failed Login and every Logout that
            // sends a request set it back to null.
            get { return null != SID; }
        }

        public string ServerName { get; private set; }

        #endregion Attributes

        #region Methods

        public CGIResult Send_Request(string strPath, string strAct, string strParam, FileStream uploadFile = null)
        {
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
            // accept only certificates without errors

            ServicePointManager.Expect100Continue = false;
            // This disable an amazing usless feature

            string strRet = null;

            // Each request replaces the shared source and disposes the previous one, so
            // StopRequest can only reach the request that started last.
            CancellationToken cancelToken;
            lock (_cancelLock)
            {
                if (null != _cancelTokenSource)
                {
                    _cancelTokenSource.Dispose();
                }
                _cancelTokenSource = new CancellationTokenSource();
                cancelToken = _cancelTokenSource.Token;
            }

            using (var httpClient = new HttpClient())
            {
                HttpContent httpContent;

                httpClient.BaseAddress = new Uri(strPath);

                if (null != uploadFile)
                {
                    // The token goes only to the upload content, not to PostAsync, so cancelling
                    // can interrupt a file upload but not a plain form post.
                    var fileStreamContent = new ProgressableStreamContent(uploadFile, cancelToken);

                    string filename = "";
                    byte[] bufUTF8 = Encoding.UTF8.GetBytes(Path.GetFileName(uploadFile.Name));
                    foreach (var b in bufUTF8)
                    {
                        // Each UTF-8 byte becomes one char, so the raw UTF-8 bytes go into the
                        // header unchanged; for example "é" is two bytes (0xC3 0xA9) and turns
                        // into two chars.
                        filename += (char)b;
                    }
                    // 7-bit to utf8
                    fileStreamContent.Headers.TryAddWithoutValidation("Content-Disposition", "form-data; name=\"file\"; filename=\"" + filename + "\"");

                    fileStreamContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    fileStreamContent.OnProgress += On_Upload_Progress;

                    // The boundary is the current tick count written in hex, which makes it differ
                    // between requests.
                    var boundary = "----DaltaniaCGI" + DateTime.Now.Ticks.ToString("x");
                    var formDataContent = new MultipartFormDataContent(boundary);
                    // Replaces the Content-Type header that the multipart content generated with
                    // one written here, so the exact text of the boundary parameter is fixed.
                    formDataContent.Headers.Remove("Content-Type");
                    formDataContent.Headers.TryAddWithoutValidation("Content-Type", "multipart/form-data; boundary=" + boundary);
                    formDataContent.Add(fileStreamContent);

                    httpContent = formDataContent;
                }
                else
                {
                    httpContent = new StringContent(strParam, Encoding.UTF8, "application/x-www-form-urlencoded");
                }

                try
                {
                    // Blocking on Result wraps failures in an AggregateException, which is why the
                    // catch below walks down to the innermost exception.
                    var result = httpClient.PostAsync(strAct, httpContent).Result;

                    if (result.IsSuccessStatusCode)
                    {
                        byte[] buffer = result.Content.ReadAsByteArrayAsync().Result;

                        strRet = Encoding.UTF8.GetString(buffer, 0, buffer.Length);
                    }
                    else
                    {
                        var ret = new CGIResult(result);
                        Error_Invoke(strPath + strAct + "&" + strParam, ret);
                        return ret;
                    }
                }
                catch (Exception e)
                {
                    // A cancelled request returns a default result and is not reported through
                    // Error_Invoke.
                    if (cancelToken.IsCancellationRequested)
                    {
                        return new CGIResult();
                    }

                    Exception innerE = e;
                    while (null != e)
                    {
                        innerE = e;
                        e = e.InnerException;
                    }
                    var ret = new CGIResult(innerE);
                    Error_Invoke(strPath + strAct + "&" + strParam, ret);
                    return ret;
                }
                // An empty body is not passed to CGIResult; the result instead carries the request
                // path and parameters in Message.
                if (strRet == "")
                {
                    return new CGIResult
                    {
                        Message = strPath + strAct + "&" + strParam
                    };
                }
            }
            return new CGIResult(strRet);
        }

        public event ProgressChangeMethod OnUploadProgress;


        public long Login(string strSite, string strUser, string strPwd)
        {
            const string strCmd = "/portal/apis/login.cgi?act=login";
            var strParam = string.Format("account={0}&password={1}", Uri.EscapeDataString(strUser), Uri.EscapeDataString(strPwd));

            var ret = Send_Request(strSite, strCmd, strParam);
            if (CGIErrorCode.SUCCESS == ret.ErrorCode)
            {
                WebSite = strSite;
                // Reads sid, isAdminGroup and hostname from the reply; isAdminGroup is converted
                // to bool. A failed login leaves WebSite and ServerName as they were.
                SID = ret.JsonData["sid"];
                IsAdmin = Convert.ToBoolean(ret.JsonData["isAdminGroup"]);
                ServerName = ret.JsonData["hostname"];
            }
            else
            {
                SID = null;
                IsAdmin = false;
            }

            return (long)ret.ErrorCode;
        }

        public long Logout()
        {
            const string strCmd = "/portal/apis/login.cgi?act=logout";
            // When there is no session, no request is sent and the method returns -1. SID is
            // cleared after the request whatever its result.
            var strParam = string.Format("sid={0}", SID);

            if (null == SID) return -1;

            var ret = Send_Request(WebSite, strCmd, strParam);
            SID = null;

            return (long)ret.ErrorCode;
        }

        /// <summary>
        /// Returns defaultValue when the key holds null or when indexing throws, for example
        /// because the key is missing or jsonData cannot be indexed.
        /// </summary>
        public object TryGetValue(dynamic jsonData, string key, object defaultValue = null)
        {
            dynamic value = null;
            try
            {
                value = jsonData[key];
                if (value == null)
                {
                    value = defaultValue;
                }
            }
            catch (Exception)
            {
                return defaultValue;
            }

            return value;
        }

        public void StopRequest()
        {
            lock (_cancelLock)
            {
                if (null != _cancelTokenSource)
                {
                    _cancelTokenSource.Cancel();
                }
            }
        }

        private bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain,
    SslPolicyErrors sslPolicyErrors)
        {
            return SslPolicyErrors.None == sslPolicyErrors;
        }

        private void Err_DBPrint(string methodName, string path, CGIResult errRet)
        {

        }

        private void Error_Invoke(string path, CGIResult ret)
        {
            var trace = new StackTrace(false);
            // Frame 0 is Error_Invoke and frame 1 is Send_Request, so frame 2 is the method that
            // called Send_Request, such as Login or Logout.
            var frame = trace.GetFrames()[2];
            if (null != ErrHandler)
            {
                ErrHandler(frame.GetMethod().Name, path, ret);
            }
            else
            {
                // Without a registered ErrHandler, errors go to Err_DBPrint instead.
                Err_DBPrint(frame.GetMethod().Name, path, ret);
            }
        }

        private void On_Upload_Progress(double progress)
        {
            // The null check avoids invoking the event when nothing has subscribed.
            if (null != OnUploadProgress)
            {
                OnUploadProgress(progress);
            }
        }

        #endregion Methods

        #region Fields

        /// <summary>
        /// Holds the source for the latest request; the lock is held whenever Send_Request replaces
        /// it or StopRequest cancels it.
        /// </summary>
        private CancellationTokenSource _cancelTokenSource = null;

        private readonly object _cancelLock = new object();

        public BaseCGI.DelegateErrMethod ErrHandler;

        #endregion Fields

        #region Events

        public delegate void DelegateErrMethod(string methodName, string path, CGIResult ret);

        public delegate void ProgressChangeMethod(double progress);

        #endregion Events
    }
}
