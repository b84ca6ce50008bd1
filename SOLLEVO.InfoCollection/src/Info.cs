using System.Collections.Generic;
using SOLLEVO.InfoCollection.Environments;

namespace SOLLEVO.InfoCollection
{
    /// <summary>
    /// 埋点入口：address 为埋点通道Id（CollectionInfoId），为空时用默认通道
    /// </summary>
    public static class Info
    {
        /// <summary>
        /// One collection serves every channel, so IsEnable switches all of them together.
        /// </summary>
        private static readonly IInfoCollection Collection = new Cache.InfoCollection();

        public static bool IsEnable
        {
            get => Collection.IsEnable;
            set => Collection.IsEnable = value;
        }

        public static void ReportEvent(string eventCode, Dictionary<string, string> eventProperties, string address)
        {
            Collection.ReportEvent(GetInitInfo(address), new EventReport(eventCode, eventProperties));
        }

        public static void ReportEvent(string eventCode, string address)
        {
            Collection.ReportEvent(GetInitInfo(address), new EventReport(eventCode));
        }

        public static void ReportError(ExceptionReport report, string address)
        {
            Collection.ReportError(GetInitInfo(address), report);
        }

        private static CollectionInitInfo GetInitInfo(string address)
        {
            var initInfo = CollectionInitInfoManager.GetInstance().GetDefaultCollectionInitInfo();
            // A null or empty address keeps the configured id. The override changes only this
            // call's fresh object.
            if (!string.IsNullOrEmpty(address))
            {
                initInfo.CollectionInfoId = address;
            }
            return initInfo;
        }
    }
}
