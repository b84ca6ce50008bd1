namespace SOLLEVO.InfoCollection
{
    /// <summary>
    /// 埋点初始化信息的来源
    /// </summary>
    public class CollectionInitInfoManager
    {
        private static readonly CollectionInitInfoManager Instance = new CollectionInitInfoManager();

        public static CollectionInitInfoManager GetInstance() => Instance;

        /// <summary>
        /// 配置里的默认埋点通道；没有配置时为空通道
        /// </summary>
        public CollectionInitInfo GetDefaultCollectionInitInfo()
        {
            // Returns a new object on every call, read from the file each time. That lets Info
            // overwrite CollectionInfoId without affecting later calls.
            return ConfigManager.Read().DefaultCollectionInitInfo ?? new CollectionInitInfo { CollectionInfoId = string.Empty };
        }
    }
}
