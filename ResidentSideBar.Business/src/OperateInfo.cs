using System;

namespace ResidentSideBar.Business
{
    /// <summary>
    /// One recorded request: the command name and the process that sent it.
    /// </summary>
    class OperateInfo
    {
        /// <summary>
        /// 操作类型
        /// </summary>
        internal string Type { get; set; }

        /// <summary>
        /// 进程Id
        /// </summary>
        internal int  Pid { get; set; }
    }
}
