namespace SOLLEVO.WCF
{
    /// <summary>
    /// 内置的目标Id
    /// </summary>
    public static class BuildinTargetId
    {
        /// <summary>
        /// 发给所有已连接的客户端（发送者自己除外）
        /// </summary>
        public const string AllUser = "*AllUser*";
    }
}
