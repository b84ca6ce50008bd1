namespace SOLLEVO.WCF.Framework
{
    /// <summary>
    /// 连接状态
    /// </summary>
    public enum ServiceState
    {
        /// <summary>
        /// 已关闭
        /// </summary>
        Closed,

        /// <summary>
        /// 正在连接
        /// </summary>
        Opening,

        /// <summary>
        /// 管道已连上，服务端尚未接受此客户端Id
        /// </summary>
        Opened,

        /// <summary>
        /// 服务端已接受，可以收发消息
        /// </summary>
        Open,

        /// <summary>
        /// 正在关闭
        /// </summary>
        Closing,

        /// <summary>
        /// 连接意外断开
        /// </summary>
        Faulted
    }
}
