/*
 * Holds one batch of events. CacheReportEvent turns each event into a flat dictionary in a
 * thread-safe queue, and UpdateSpecialProperties copies that queue into the serialized
 * SpecialProperties list. Callers must call it before reading the list or serializing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace SOLLEVO.InfoCollection.Environments
{
    [Serializable]
    internal class EventReportData : ReportDataBase
    {
        /// <summary>
        /// Private and without a JsonProperty attribute, so Newtonsoft neither writes nor restores
        /// it. Calling UpdateSpecialProperties on a deserialized batch would empty its list.
        /// </summary>
        private readonly ConcurrentQueue<Dictionary<string, object>> _specialProperties = new ConcurrentQueue<Dictionary<string, object>>();

        public EventReportData()
        {
            SpecialProperties = new List<Dictionary<string, object>>();
        }

        [JsonProperty("$sp")]
        public List<Dictionary<string, object>> SpecialProperties { get; private set; }

        public void UpdateSpecialProperties()
        {
            SpecialProperties = _specialProperties.ToList();
        }

        public void CacheReportEvent(EventReport report)
        {
            var specialRecord = new Dictionary<string, object>
            {
                {"$code", report.EventCode},
                {"$ts", report.ReportTimestamp}
            };

            foreach (var kv in report.EventProperties)
            {
                // Add throws ArgumentException when an event property key is "$code" or "$ts",
                // because those keys are already present.
                specialRecord.Add(kv.Key, kv.Value);
            }
            _specialProperties.Enqueue(specialRecord);
        }
    }
}
