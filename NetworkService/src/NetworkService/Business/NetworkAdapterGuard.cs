using System;
using System.Text.RegularExpressions;
using System.Threading;
using Sytazo.IO;

namespace NetworkService.Business
{
    /// <summary>
    /// 网卡守护：按间隔检测并修复网卡。一次检测只修一处（返回 false），下次按最小间隔再查；
    /// 网卡正常时间隔逐次加倍，直到最大间隔。每次检测后引发 Checked。
    /// </summary>
    public abstract class NetworkAdapterGuard : Api.INetworkAdapterGuard
    {
        private readonly object _lock = new object();
        private Timer _checkTimer;

        protected NetworkAdapterGuard(int minCheckIntervalSeconds, int maxCheckIntervalSeconds)
        {
            MinCheckIntervalSeconds = minCheckIntervalSeconds;
            MaxCheckIntervalSeconds = maxCheckIntervalSeconds;
            // Checking starts at the minimum interval. Start also resets it to the minimum.
            CurrentCheckIntervalSeconds = minCheckIntervalSeconds;
        }

        public int MinCheckIntervalSeconds { get; }

        public int MaxCheckIntervalSeconds { get; }

        public int CurrentCheckIntervalSeconds { get; private set; }

        public NetworkAdapter EthAdapter { get; set; }

        /// <summary>
        /// 需要存在的路由的添加命令；为空时不检查路由
        /// </summary>
        protected virtual string RouteRuleCommand => null;

        /// <summary>
        /// 这条路由在 route print 中的样子（网络目标 掩码 网关，以一个空格分隔）
        /// </summary>
        protected virtual string RouteRuleContent => null;

        public event EventHandler Started;

        public event EventHandler Checked;

        public abstract bool IsAdapterExists();

        /// <summary>
        /// 检测并修复网卡；网卡正常时返回 true
        /// </summary>
        protected abstract bool CheckAndFixNetworkAdapter();

        public virtual void Start()
        {
            lock (_lock)
            {
                CurrentCheckIntervalSeconds = MinCheckIntervalSeconds;
                _checkTimer?.Dispose();
                // A due time of zero runs the first check at once. The infinite period makes the
                // timer one-shot, and Check re-arms it, so checks never overlap.
                _checkTimer = new Timer(Check, null, TimeSpan.Zero, Timeout.InfiniteTimeSpan);
            }
            // Raised outside the lock, after the timer has been created.
            Started?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Stop()
        {
            lock (_lock)
            {
                _checkTimer?.Dispose();
                // Once the timer is null, a check that is still running skips its re-arm, so no
                // further check follows.
                _checkTimer = null;
            }
        }

        private void Check(object state)
        {
            var isNormal = CheckAndFixNetworkAdapter();
            // With min 10 and max 300, normal results give 20, 40, 80, 160, 300, 300…; any fix
            // drops the interval back to 10.
            CurrentCheckIntervalSeconds = isNormal
                ? Math.Min(CurrentCheckIntervalSeconds * 2, MaxCheckIntervalSeconds)
                : MinCheckIntervalSeconds;
            Checked?.Invoke(this, EventArgs.Empty);
            lock (_lock)
            {
                // Re-armed under the same lock as Stop, so a timer that Stop has disposed is never
                // changed.
                _checkTimer?.Change(TimeSpan.FromSeconds(CurrentCheckIntervalSeconds), Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>
        /// 路由表里没有这条路由时把它加上
        /// </summary>
        protected void CheckRoute()
        {
            if (string.IsNullOrEmpty(RouteRuleCommand))
            {
                return;
            }

            try
            {
                // Runs of spaces and tabs collapse to one space, so RouteRuleContent written with
                // single spaces can match across the columns.
                var routes = Regex.Replace(CommandUtil.RunCmd("route print"), @"[ \t]+", " ");
                // This is a plain substring match against the whole route table.
                if (routes.Contains(RouteRuleContent))
                {
                    Log.Info($"路由 {RouteRuleContent} 已存在");
                    return;
                }

                Log.Info($"缺少路由 {RouteRuleContent}，开始添加");
                CommandUtil.RunCmd(RouteRuleCommand);
                Log.Info($"完成添加路由 {RouteRuleContent}");
            }
            catch (Exception e)
            {
                // Errors are only logged. The next check tries again.
                Log.Error("CheckRoute 异常：" + e.Message);
            }
        }
    }
}
