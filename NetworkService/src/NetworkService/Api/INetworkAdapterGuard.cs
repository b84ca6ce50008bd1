using System;
using System.Collections.Concurrent;

namespace NetworkService.Api
{
    /// <summary>
    /// 监听网卡状态变化
    /// </summary>
    public interface INetworkAdapterGuard
    {
        /// <summary>
        /// 检测间隔最小秒数
        /// </summary>
        int MinCheckIntervalSeconds { get; }
        
        /// <summary>
        /// 检测间隔最大秒数
        /// </summary>
        int MaxCheckIntervalSeconds { get; }
        
        /// <summary>
        /// 当前检测间隔秒数
        /// </summary>
        int CurrentCheckIntervalSeconds { get; }

        /// <summary>
        /// 网卡对象
        /// </summary>
        NetworkAdapter EthAdapter { get; set; }
        
        /// <summary>
        /// 网卡是否存在
        /// </summary>
        /// <returns>存在返回true，不存在返回false</returns>
        bool IsAdapterExists();

        /// <summary>
        /// 启动监听
        /// </summary>
        void Start();

        /// <summary>
        /// 结束监听
        /// </summary>
        void Stop();
        
        /// <summary>
        /// 启动监听事件
        /// </summary>
        event EventHandler Started;
        
        /// <summary>
        /// 网卡是否存在检测事件
        /// </summary>
        event EventHandler Checked;
    }
}
