/*
 * An event with a code, string properties, an optional attachment and a timestamp taken from
 * DateTime.Now at construction. The get-only properties are set only by the full constructor; the
 * parameterless one leaves them null, with a timestamp of 0.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using SOLLEVO.InfoCollection.Extensions;

namespace SOLLEVO.InfoCollection.Environments
{
    [Serializable]
    public class EventReport
    {
        public EventReport()
        {
        }

        /// <summary>
        /// Supplies an empty dictionary, so EventProperties is not null and can be enumerated when
        /// the event is batched.
        /// </summary>
        public EventReport(string eventCode) : this(eventCode, new Dictionary<string, string>())
        {
        }

        /// <summary>
        /// Defaults the attachment to an empty string.
        /// </summary>
        public EventReport(string eventCode, Dictionary<string, string> eventproperties) : this(eventCode, eventproperties, string.Empty)
        {
        }

        public EventReport(string eventCode, Dictionary<string, string> eventproperties, string attachment)
        {
            Attachment = attachment;
            EventCode = eventCode;
            EventProperties = eventproperties;
            ReportTimestamp = DateTime.Now.ConvertDateTimeInt();
        }

        [JsonProperty("attachment")]
        public string Attachment { get; }

        [JsonProperty("eventCode")]
        public string EventCode { get; }

        [JsonProperty("eventValue")]
        public Dictionary<string, string> EventProperties { get; }

        [JsonProperty("reportTime")]
        public long ReportTimestamp { get; }
    }
}
