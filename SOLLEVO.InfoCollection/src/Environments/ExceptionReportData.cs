/*
 * The body posted for an exception. The context becomes "message", and the exception gives its
 * short type name, its message joined to its stack trace, and itself under "extra".
 */
using System;
using Newtonsoft.Json;

namespace SOLLEVO.InfoCollection.Environments
{
    [Serializable]
    internal class ExceptionReportData : ReportDataBase
    {
        /// <summary>
        /// Used when cached files are deserialized.
        /// </summary>
        public ExceptionReportData()
        {
        }

        public ExceptionReportData(ExceptionReport report)
        {
            Message = report.Context;
            var exceptionInfo = report.Exception;
            // With no exception, name, stack and extra stay null and only the message is sent.
            if (exceptionInfo != null)
            {
                ExceptionName = exceptionInfo.GetType().Name;
                // StackTrace is null for an exception that was never thrown, leaving just the
                // message and the separator.
                ExceptionStack = exceptionInfo.Message + " \r\n" + exceptionInfo.StackTrace;
                InnerException = exceptionInfo;
            }
        }

        [JsonProperty("name")]
        public string ExceptionName { get; set; }

        [JsonProperty("stack")]
        public string ExceptionStack { get; set; }

        [JsonProperty("extra")]
        public object InnerException { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
