using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;

namespace BaseCGI
{
    /// <summary>
    /// Error codes of a cgi request: the device's own error_code, or one of the failures below.
    /// </summary>
    public enum CGIErrorCode : long
    {
        SUCCESS = 0,
        UNKNOWN_ERROR = -1,
        HTTP_ERROR = -2,
        EXCEPTION = -3,
        EMPTY_REPLY = -4,
        CANCELLED = -5,
        INVALID_REPLY = -6
    }

    /// <summary>
    /// The result of one cgi request: its error code and the device's JSON reply.
    /// </summary>
    public class CGIResult
    {
        #region Attributes

        public CGIErrorCode ErrorCode { get; private set; }

        public dynamic JsonData { get; private set; }

        public string Message { get; set; }

        #endregion Attributes

        #region Constructors

        /// <summary>
        /// A request that was cancelled, or that gave no reply.
        /// </summary>
        public CGIResult()
        {
            ErrorCode = CGIErrorCode.CANCELLED;
            Message = "";
        }

        public CGIResult(HttpResponseMessage response)
        {
            ErrorCode = CGIErrorCode.HTTP_ERROR;
            Message = string.Format("HTTP {0} {1}", (int)response.StatusCode, response.ReasonPhrase);
        }

        public CGIResult(Exception e)
        {
            ErrorCode = CGIErrorCode.EXCEPTION;
            Message = e.Message;
        }

        /// <summary>
        /// Reads the device's reply: {"success":true, ...} or {"success":false,"error_code":N}.
        /// </summary>
        public CGIResult(string reply)
        {
            Message = reply;
            if (string.IsNullOrEmpty(reply))
            {
                ErrorCode = CGIErrorCode.EMPTY_REPLY;
                return;
            }
            try
            {
                JsonData = JToken.Parse(reply);
            }
            catch (JsonException)
            {
                ErrorCode = CGIErrorCode.INVALID_REPLY;
                return;
            }
            JToken success = (JsonData is JObject) ? JsonData["success"] : null;
            if (null == success || success.Type != JTokenType.Boolean || (bool)success)
            {
                ErrorCode = CGIErrorCode.SUCCESS;
                return;
            }
            JToken code = JsonData["error_code"];
            ErrorCode = (null == code || code.Type != JTokenType.Integer || (long)code == 0)
                        ? CGIErrorCode.UNKNOWN_ERROR : (CGIErrorCode)(long)code;
        }

        #endregion Constructors
    }
}
