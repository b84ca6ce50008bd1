using System;
using System.Threading;

namespace ResidentSideBar.Util
{
    /// <summary>
    /// 节流：一段时间内只执行第一次的动作
    /// </summary>
    public class DelayAction
    {
        private readonly object _lock = new object();
        private DateTime _nextAllowed = DateTime.MinValue;

        /// <summary>
        /// 距上次执行不足 milliseconds 时忽略这次；state 传给不了 action，仅作调用方标记
        /// </summary>
        public void Throttle(int milliseconds, object state, Action action)
        {
            lock (_lock)
            {
                var now = DateTime.UtcNow;
                if (now < _nextAllowed)
                {
                    return;
                }
                // Calls inside the window are dropped, not delayed. With 500 ms, a run at t=0
                // blocks every call until t=500.
                _nextAllowed = now.AddMilliseconds(milliseconds);
            }
            // The action is queued after the lock is released, so a slow action never holds up
            // other callers, and the caller does not wait for it.
            ThreadPool.QueueUserWorkItem(_ => action());
        }
    }
}
