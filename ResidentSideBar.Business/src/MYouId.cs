namespace ResidentSideBar.Business
{
    /// <summary>
    /// MYou埋点Id
    /// </summary>
    public class MYouId
    {
        /// <summary>
        /// 阅读模式
        /// </summary>
        public const string ReadingMode = @"sidebar_option_readingmode";

        /// <summary>
        /// 护眼模式
        /// </summary>
        public const string EyeCareMode = @"sidebar_option_protectionmode";

        /// <summary>
        /// 亮度自动调节
        /// </summary>
        public const string AutoLightMode = @"sidebar_option_automode";

        /// <summary>
        /// 节能模式
        /// </summary>
        public const string EnergyMode = @"sidebar_option_energymode";

        /// <summary>
        /// 调整音量
        /// </summary>
        public const string AdjustVolume = @"sidebar_option_volume";

        /// <summary>
        /// 调整亮度
        /// </summary>
        public const string AdjustBrightness = @"sidebar_option_brightness";

        /// <summary>
        /// 展开更多工具页面埋点
        /// </summary>
        public const string ToolMore = "sidebar_tools_more";
    }
}
