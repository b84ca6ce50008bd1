using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Sytazo.IO;
using Microsoft.Win32;
using NetworkService.Business;

namespace NetworkService
{
    public class NetworkSharingService
    {
        #region Fields

        /// <summary>
        /// Prefix compared against the first hardware ID of each adapter in GetEthAdapter; any
        /// adapter whose first ID starts with it is a candidate Ethernet adapter.
        /// </summary>
        private const string EthHardwareId = @"PCI\VEN_10EC&DEV_8168";

        /// <summary>
        /// Consecutive failed guard lookups; Start resets it to 0 on success and stops scheduling
        /// retries once it passes 30.
        /// </summary>
        private int _retryCount;

        /// <summary>
        /// Both commands go to one CommandUtil.RunCmd call: the first deletes the matching default
        /// route from the active table, the -p form deletes the persistent entry.
        /// </summary>
        private const string DeleteUpdateMetricCommand = "route delete 0.0.0.0 mask 0.0.0.0 192.168.153.1";
        private const string DeleteUpdateMetricForeverCommand = "route delete -p 0.0.0.0 mask 0.0.0.0 192.168.153.1";

        /// <summary>
        /// 网卡守护对象
        /// </summary>
        private Api.INetworkAdapterGuard _networkAdapterGuard;

        /// <summary>
        /// 以太网络
        /// </summary>
        private NetworkAdapter _ethAdapter;

        /// <summary>
        /// 重启计时器
        /// </summary>
        private readonly Timer _restartTimer;

        #endregion Fields

        #region Constructors

        public NetworkSharingService()
        {
            // Only the interval is set here; Restart starts the timer and its Elapsed handler
            // stops it again, so it behaves as a one-shot per Restart.
            _restartTimer = new Timer(3000);
            _restartTimer.Elapsed += RestartTimerOnElapsed;
        }

        #endregion Constructors

        #region Methods

        public void Start()
        {
            Log.Info("开始检测与机型对应的网卡守护……");

            if (!NetworkAdapterGuardProvider.TryGetNetworkAdapterGuard(out _networkAdapterGuard))
            {
                // Pre-increment, so the first failure makes it 1; the 31st consecutive failure
                // ends polling without another Restart, giving one initial try plus 30 retries.
                if (++_retryCount > 30)
                {
                    Log.Info("已经测试超过30次了，我空转累了，要直接退出轮询了，再见");
                    return;
                }

                Log.Warn("没有检测到任何与机型匹配的网卡守护……");
                Restart();
                return;
            }

            _retryCount = 0;
            var type = _networkAdapterGuard.GetType().Name;
            Log.Info($"检测到网卡守护为 {type}");

            // Stop removes these same handlers before dropping the guard, which is why the timer
            // handler calls Stop before Start.
            _networkAdapterGuard.Started += NetworkAdapterGuardOnStarted;
            _networkAdapterGuard.Checked += NetworkAdapterGuardOnChecked;

            _networkAdapterGuard.Start();
        }

        public void Stop()
        {
            // Returns early when no guard was ever found or Stop already ran.
            if (_networkAdapterGuard == null)
            {
                return;
            }

            _networkAdapterGuard.Started -= NetworkAdapterGuardOnStarted;
            _networkAdapterGuard.Checked -= NetworkAdapterGuardOnChecked;

            _networkAdapterGuard.Stop();
            _networkAdapterGuard = null;
        }

        public void Restart()
        {
            Log.Info("3000 毫秒后重新进行网卡守护检测……");
            // Stop before Start resets the countdown, so several Restart calls within 3 s lead to
            // a single re-detection.
            _restartTimer.Stop();
            _restartTimer.Start();
        }

        private void RestartTimerOnElapsed(
            object sender,
            ElapsedEventArgs e
        )
        {
            // Runs on a timer thread; the timer is stopped first so it fires once, then the old
            // guard is detached and released before Start looks up a new one.
            _restartTimer.Stop();
            Stop();
            Start();
        }

        private void NetworkAdapterGuardOnChecked(
            object sender,
            EventArgs e
        )
        {
            // Runs before the existence check on every Checked event, so the guard's EthAdapter is
            // refreshed even when detection is about to restart.
            CheckEth();

            if (_networkAdapterGuard.IsAdapterExists())
            {
                return;
            }

            Log.Warn("检测到硬件架构发生伪变更……");
            // Handlers stay attached here; the timer handler's Stop removes them and clears the
            // guard before the new Start.
            _networkAdapterGuard.Stop();
            Restart();
        }

        private static void NetworkAdapterGuardOnStarted(
            object sender,
            EventArgs e
        )
        {
            // Route deletion runs first, and its failures are absorbed, so sharing is still
            // disabled afterwards.
            DeleteUpdateMetric();
            DisableSharing();
        }

        private static void DisableSharing()
        {
            Log.Info("开始关闭网络共享");
            // Two passes: the sharing-manager COM objects first, then the HomeNet WMI connection
            // properties.
            NetworkUtil.DisableSharing();
            NetworkUtil.Disable_ICS_WMI();
            Log.Info("完成关闭网络共享");
        }

        private static void DeleteUpdateMetric()
        {
            try
            {
                Log.Info("开始删除更新跃点数");
                // Any exception is logged with its message only and not rethrown, so the Started
                // handler carries on to DisableSharing.
                CommandUtil.RunCmd(DeleteUpdateMetricCommand, DeleteUpdateMetricForeverCommand);
                Log.Info("完成删除更新跃点数");
            }
            catch (Exception e)
            {
                Log.Error("DeleteUpdateMetric异常：" + e.Message);
            }
        }

        private void CheckEth()
        {
            // Null when no adapter matches the hardware ID or the cached name no longer resolves;
            // the address cleanup is skipped then.
            if (GetEthAdapter() == null)
            {
                return;
            }

            Log.Info("Eth网卡：" + _ethAdapter?.Name);
            RemoveInvalidIp();
        }

        private NetworkAdapter GetEthAdapter()
        {
            // First resolution: one match is taken directly; with several, the first whose
            // NetEnabled is true wins, otherwise the first listed; with none the field stays null
            // and the next call searches again.
            if (_ethAdapter == null)
            {
                var networkAdapters = NetworkUtil.GetNetworkAdapterByHardwareId(EthHardwareId);

                if (networkAdapters.Count == 1)
                {
                    _ethAdapter = networkAdapters[0];
                }

                if (networkAdapters.Count > 1)
                {
                    _ethAdapter = networkAdapters.FirstOrDefault(adapter => adapter.IsNetEnabled) ?? networkAdapters[0];
                }

                // The guard receives whatever was resolved, null included.
                _networkAdapterGuard.EthAdapter = _ethAdapter;

                return _ethAdapter;
            }

            // Later calls refresh the cached adapter by connection name: the old wrapper is
            // disposed and a new one read from current WMI data. If the name is gone the field
            // becomes null and the next call falls back to the hardware-ID search.
            var name = _ethAdapter.Name;
            _ethAdapter.Dispose();
            _ethAdapter = NetworkUtil.GetNetworkAdapterByName(name);
            _networkAdapterGuard.EthAdapter = _ethAdapter;
            return _ethAdapter;
        }

        private void RemoveInvalidIp()
        {
            // Only static configurations are edited; with DHCP on, the registry lists are left
            // alone.
            if (_ethAdapter == null || _ethAdapter.IsDhcpEnabled)
            {
                return;
            }

            try
            {
                // Opened writable under the adapter GUID; a missing key, or values that are not
                // string arrays, end the method with nothing changed.
                using var key = Registry.LocalMachine.OpenSubKey($@"SYSTEM\ControlSet001\Services\Tcpip\Parameters\Interfaces\{_ethAdapter.Id}", true);

                if (key == null)
                {
                    return;
                }

                if (!(key.GetValue("IPAddress") is string[] ips))
                {
                    return;
                }

                var updatedIpList = ips.ToList();

                if (updatedIpList.Count <= 1 || !updatedIpList.Contains("192.168.137.1") || updatedIpList.All(x => x == "192.168.137.1"))
                {
                    return;
                }

                if (!(key.GetValue("SubnetMask") is string[] subnetMasks))
                {
                    return;
                }

                var updatedSubnetMaskList = subnetMasks.ToList();

                for (var i = 0; i < updatedIpList.Count; i++)
                {
                    var ip = updatedIpList[i];
                    if (ip != "192.168.137.1")
                    {
                        continue;
                    }

                    // Removes the mask at the same position to keep both parallel lists aligned;
                    // earlier matches are already gone, so IndexOf yields i. A mask list shorter
                    // than the address list throws here and the empty catch leaves the registry
                    // unchanged.
                    updatedSubnetMaskList.RemoveAt(updatedIpList.IndexOf(ip));
                    updatedIpList.Remove(ip);
                    // The next entry has moved to this index.
                    i--;
                }

                // Both values are written back as string arrays, keeping them multi-string
                // registry values.
                key.SetValue("IPAddress", updatedIpList.ToArray());
                key.SetValue("SubnetMask", updatedSubnetMaskList.ToArray());

                Log.Info("开始重启Eth");
                // The adapter is disabled now and re-enabled 3000 ms later on a timer thread, so
                // this method returns without waiting; EnableAdapter itself then blocks that
                // thread for 5 s.
                NetworkUtil.DisableAdapter(_ethAdapter.NetworkAdapterManagementObject);
                RunTimer(3000, () =>
                {
                    NetworkUtil.EnableAdapter(_ethAdapter.NetworkAdapterManagementObject);
                    Log.Info("完成重启Eth");
                });
            }
            catch (Exception)
            {
            }
        }

        private static void RunTimer(double interval, Action action)
        {
            // AutoReset false makes the timer fire exactly once, running the action on a
            // thread-pool thread.
            var timer = new Timer
            {
                Interval = interval,
                AutoReset = false
            };
            timer.Elapsed += (sender, args) =>
            {
                action();
            };
            timer.Start();
        }

        #endregion Methods
    }
}
