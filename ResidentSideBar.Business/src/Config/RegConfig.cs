namespace ResidentSideBar.Business.Config
{
    /// <summary>
    /// 注册表键
    /// </summary>
    public class RegConfig
    {
        /// <summary>
        /// 大IOT 写入注册表
        /// </summary>
        public const string IotRegPath = @"SOFTWARE\ResidentSideBar\Iot";

        /// <summary>
        /// 大IOT 写入注册表
        /// </summary>
        public const string IotMoreRegPath = @"SOFTWARE\ResidentSideBar\Iot\More";

        /// <summary>
        /// 特殊应用
        /// </summary>
        public const string ExePathKey = "exePath";

        /// <summary>
        ///  特殊 设置参数
        /// </summary>
        public const string ParamsKey = "params";

    }
}
