using System.Collections.Generic;
using SOLLEVO.InfoCollection.DataPlatform;
using SOLLEVO.InfoCollection.Environments;

namespace SOLLEVO.InfoCollection.Cache
{
    /// <summary>
    /// 埋点实现：事件走 Friday 通道（分批、缓存、上报），异常走 Sunday 通道
    /// </summary>
    public class InfoCollection : IInfoCollection
    {
        private readonly FridayCollection _friday = new FridayCollection();
        private readonly SundayCollection _sunday = new SundayCollection();

        public bool IsEnable { get; set; } = true;

        /// <summary>
        /// IsEnable gates only the reporting calls. CacheData and FlushCacheData run even when
        /// reporting is disabled.
        /// </summary>
        public void ReportDataImmediate(CollectionInitInfo initInfo)
        {
            if (IsEnable)
            {
                _friday.FlushReportEvent(initInfo);
            }
        }

        public void ReportEvent(CollectionInitInfo initInfo, params EventReport[] report)
        {
            if (!IsEnable)
            {
                return;
            }
            // Each report is passed on separately. An empty params array reports nothing.
            foreach (var eventReport in report)
            {
                _friday.ReportEvent(eventReport, initInfo);
            }
        }

        public void ReportError(CollectionInitInfo initInfo, ExceptionReport ex)
        {
            if (IsEnable)
            {
                _sunday.ReportEvent(ex, initInfo);
            }
        }

        public void CacheData(CollectionInitInfo initInfo)
        {
            _friday.CacheData(initInfo);
        }

        public void FlushCacheData(CollectionInitInfo initInfo)
        {
            // Friday is flushed before Sunday.
            _friday.FlushCacheData(initInfo);
            _sunday.FlushCacheData(initInfo);
        }

        public IList<string> GetCacheFolder(CollectionInitInfo initInfo)
        {
            // The Friday folder comes first, then Sunday.
            return new List<string> { _friday.GetCacheFolder(initInfo), _sunday.GetCacheFolder(initInfo) };
        }
    }
}
