/*
 * An exception report filled in by the caller; SundayCollection converts it into
 * ExceptionReportData before writing and posting it.
 */
using System;
using Newtonsoft.Json;

namespace SOLLEVO.InfoCollection.Environments
{
    [Serializable]
    public class ExceptionReport
    {
        [JsonProperty("exception")]
        public Exception Exception { get; set; }

        [JsonProperty("context")]
        public string Context { get; set; }

        [JsonProperty("attachment")]
        public string Attachment { get; set; }
    }
}
