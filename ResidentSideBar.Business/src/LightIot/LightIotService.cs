using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Sytazo.IO;
using ResidentSideBar.Util;

namespace ResidentSideBar.Business.LightIot
{
    /// <summary>
    /// 一个轻量 IoT 设备
    /// </summary>
    public class DeviceInfo
    {
        public string Sid { get; set; }

        /// <summary>
        /// 连接状态，"OFF" 为未使用
        /// </summary>
        public string ConnectState { get; set; }

        /// <summary>
        /// 产品类型，如 smartpen、speaker
        /// </summary>
        public string Product { get; set; }
    }

    /// <summary>
    /// 轻量 IoT 设备列表：设备服务在 HKLM\SOFTWARE\ResidentSideBar\LightIot\&lt;Sid&gt; 下写 product 和
    /// connectState；Init 读一次，之后每次变化都重新读，每次都触发 DeviceChanged
    /// </summary>
    public class LightIotService
    {
        private const string LightIotRegPath = @"SOFTWARE\ResidentSideBar\LightIot";
        private RegistryMonitor _monitor;

        public event EventHandler<List<DeviceInfo>> DeviceChanged;

        /// <summary>
        /// async void, so the caller cannot await this. The first DeviceChanged is raised
        /// synchronously, before monitoring starts, so subscribe before calling Init.
        /// </summary>
        public async void Init()
        {
            RaiseDeviceChanged();
            var (isStarted, monitor) = await RegistryMonitorStarter.StartMonitorRegistry(LightIotRegPath, RegistryHive.LocalMachine, true);
            // If the monitor fails to start, the list is raised only this once.
            if (isStarted)
            {
                _monitor = monitor;
                // Every registry change under the key rebuilds the whole list from scratch.
                _monitor.RegChanged += (sender, e) => RaiseDeviceChanged();
            }
        }

        private void RaiseDeviceChanged()
        {
            var devices = new List<DeviceInfo>();
            // A missing key gives an empty list, and DeviceChanged is still raised.
            foreach (var sid in RegistryHelper.GetSubKeyNames(LightIotRegPath, RegistryHive.LocalMachine) ?? new string[0])
            {
                devices.Add(new DeviceInfo
                {
                    Sid = sid,
                    Product = RegistryHelper.Read("product", LightIotRegPath + "\\" + sid, RegistryHive.LocalMachine),
                    ConnectState = RegistryHelper.Read("connectState", LightIotRegPath + "\\" + sid, RegistryHive.LocalMachine)
                });
            }
            Log.Info($"[LightIot]设备数：{devices.Count}");
            DeviceChanged?.Invoke(this, devices);
        }
    }
}
