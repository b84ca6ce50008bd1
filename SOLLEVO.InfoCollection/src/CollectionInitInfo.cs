namespace SOLLEVO.InfoCollection
{
    /// <summary>
    /// 埋点初始化信息：一个埋点通道（CollectionInfoId）的上报参数
    /// </summary>
    public class CollectionInitInfo
    {
        /// <summary>
        /// 埋点通道Id，事件按它分批，缓存目录也按它区分
        /// </summary>
        public string CollectionInfoId { get; set; }

        /// <summary>
        /// 一批事件达到这个数量就上报
        /// </summary>
        public int CommitThreshold { get; set; }

        /// <summary>
        /// 上报时是否顺带重传缓存的数据
        /// </summary>
        public bool IsRefreshCacheWhenReport { get; set; }

        /// <summary>
        /// Every GetDefaultCollectionInitInfo call deserializes a new instance, so changing one
        /// report's values never carries into the next.
        /// </summary>
        public string FridayAppId { get; set; }

        public string SundayAuthAppId { get; set; }

        public string SundayAuthAppSecret { get; set; }

        public string UserId { get; set; }

        public string DeviceId { get; set; }

        public string PcSerialNumber { get; set; }

        public string ScreenType { get; set; }

        public string AndroidRomVersion { get; set; }
    }
}
