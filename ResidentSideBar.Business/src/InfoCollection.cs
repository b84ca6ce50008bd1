/*
 * Sends analytics events and exceptions through the collection library, and does nothing when the
 * id or exception is missing or collection is disabled. One event overload attaches the cached
 * device properties plus one optional pair, while the other sends only the pairs it is given.
 */
using SOLLEVO.InfoCollection;
using System;
using System.Collections.Generic;

namespace ResidentSideBar.Business
{
    public class InfoCollection
    {
        public static void ReportEvent(string eventId, string address = "", string eventKey = "", string eventValue = "")
        {
            if (string.IsNullOrEmpty(eventId))
            {
                return;
            }

            if (!Info.IsEnable)
            {
                return;
            }

            var eventKV = new Dictionary<string, string>();

            foreach (var item in SpecialCollection.GetCommonProperty())
            {
                eventKV[item.Key] = item.Value;
            }

            if (!string.IsNullOrEmpty(eventKey))
            {
                // A key equal to a device property name overwrites that property for this event
                // only, since the properties were copied into a fresh dictionary.
                eventKV[eventKey]= eventValue;
            }
            Info.ReportEvent(eventId, eventKV, address);
        }

        public static void ReportException(Exception ex, string context = "", string attachments = "")
        {
            if (ex == null)
            {
                return;
            }

            if (!Info.IsEnable)
            {
                return;
            }

            Info.ReportError(new SOLLEVO.InfoCollection.Environments.ExceptionReport() { Exception = ex, Context = context, Attachment = attachments }, "");
        }

        public static void ReportEvent(string eventId,
            string address = "",
            params (string key, string value)[] keyValues)
        {
            if (string.IsNullOrEmpty(eventId))
            {
                return;
            }

            if (!Info.IsEnable)
            {
                return;
            }

            if (keyValues == null || keyValues.Length == 0)
            {
                Info.ReportEvent(eventId, address);
            }
            else
            {
                var eventKV = new Dictionary<string, string>();
                foreach (var item in keyValues)
                {
                    // Duplicate keys keep their last value; an empty or null pair list goes to the
                    // call that sends no dictionary.
                    eventKV[item.key] = item.value;
                }

                Info.ReportEvent(eventId, eventKV, address);
            }
        }
    }
}
