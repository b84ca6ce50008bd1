using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace Sytazo.IO
{
    /// <summary>
    /// 监视一个注册表项（含子项）的变化，每次变化触发 RegChanged（在监视线程上）
    /// </summary>
    public class RegistryMonitor : IDisposable
    {
        /// <summary>
        /// KEY_NOTIFY must be requested when the key is opened, besides KEY_READ, or
        /// RegNotifyChangeKeyValue fails on the handle.
        /// </summary>
        private const int KeyNotify = 0x0010;
        private const int KeyRead = 0x20019;
        /// <summary>
        /// Reports subkeys added or deleted (name) and values changed (last set); attribute and
        /// security changes are not reported.
        /// </summary>
        private const int NotifyChangeName = 0x1;
        private const int NotifyChangeLastSet = 0x4;

        private readonly RegistryHive _hive;
        private readonly string _path;
        private readonly ManualResetEvent _stopEvent = new ManualResetEvent(false);
        private Thread _thread;

        /// <summary>
        /// 监视 HKEY_LOCAL_MACHINE 下的项
        /// </summary>
        public RegistryMonitor(string path) : this(RegistryHive.LocalMachine, path)
        {
        }

        public RegistryMonitor(RegistryHive hive, string path)
        {
            _hive = hive;
            _path = path ?? throw new ArgumentNullException(nameof(path));
        }

        /// <summary>
        /// 是否同时监视子项
        /// </summary>
        public bool IsWatchSubtree { get; set; } = true;

        public event EventHandler RegChanged;

        /// <summary>
        /// 打开注册表项并开始监视；项不存在或打不开时抛出异常
        /// </summary>
        public void Start()
        {
            // RegistryHive values are the predefined HKEY handle values (LocalMachine is
            // 0x80000002), which exceed int.MaxValue, hence the unchecked cast.
            var result = RegOpenKeyEx(new IntPtr(unchecked((int)_hive)), _path, 0, KeyRead | KeyNotify, out var key);
            if (result != 0)
            {
                throw new InvalidOperationException($"打开注册表项 {_hive}\\{_path} 失败，错误码 {result}");
            }

            // A Stop before this Start left the event set; without the reset the new thread would
            // exit at its first wait.
            _stopEvent.Reset();
            // The key handle now belongs to the thread, which closes it when it ends.
            _thread = new Thread(() => Monitor(key)) { IsBackground = true, Name = "RegistryMonitor" };
            _thread.Start();
        }

        /// <summary>
        /// 通知监视线程结束（线程在下一次等待时退出），不等待它，因此 RegChanged 的处理程序也可以停止自己的监视器
        /// </summary>
        public void Stop()
        {
            _stopEvent.Set();
            _thread = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private void Monitor(IntPtr key)
        {
            try
            {
                using (var changed = new AutoResetEvent(false))
                {
                    var handles = new WaitHandle[] { _stopEvent, changed };
                    while (true)
                    {
                        // The registration is one-shot, so it is made again on every pass;
                        // asynchronous means the call returns at once and sets changed later.
                        var result = RegNotifyChangeKeyValue(key, IsWatchSubtree, NotifyChangeName | NotifyChangeLastSet,
                            changed.SafeWaitHandle.DangerousGetHandle(), true);
                        // Index 0 is the stop event, and WaitAny reports the lowest signalled
                        // index, so a stop wins over a pending change; a failed registration also
                        // ends the thread.
                        if (result != 0 || WaitHandle.WaitAny(handles) == 0)
                        {
                            return;
                        }
                        RegChanged?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
            finally
            {
                // Runs on every exit, including an exception thrown by a RegChanged handler.
                RegCloseKey(key);
            }
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegOpenKeyEx(IntPtr hKey, string subKey, int options, int samDesired, out IntPtr phkResult);

        [DllImport("advapi32.dll")]
        private static extern int RegNotifyChangeKeyValue(IntPtr hKey, bool watchSubtree, int notifyFilter, IntPtr hEvent, bool asynchronous);

        [DllImport("advapi32.dll")]
        private static extern int RegCloseKey(IntPtr hKey);
    }
}
