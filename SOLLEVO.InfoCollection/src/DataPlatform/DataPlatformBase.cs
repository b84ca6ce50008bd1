/*
 * Base for the reporting platforms. Each instance creates its own CollectionUploadWorker, and so
 * its own queue thread. Subclasses implement reporting, flushing, writing the current data to disk
 * and locating their cache folder.
 */
namespace SOLLEVO.InfoCollection.DataPlatform
{
    internal abstract class DataPlatformBase
    {
        protected DataPlatformBase()
        {
            Worker = new CollectionUploadWorker();
        }

        protected CollectionUploadWorker Worker { get; }

        public abstract void ReportEvent(object report, CollectionInitInfo initInfo);

        public abstract void FlushReportEvent(CollectionInitInfo initInfo);

        public abstract void CacheData(CollectionInitInfo initInfo);

        public abstract void FlushCacheData(CollectionInitInfo initInfo);

        public abstract string GetCacheFolder(CollectionInitInfo initInfo);
    }
}
