using System;
using System.Threading.Tasks;
using Microsoft.Win32;
using Sytazo.IO;

namespace ResidentSideBar.Util
{
    public static class RegistryMonitorStarter
    {
        /// <summary>
        /// 在后台打开并监视注册表项；失败时记录日志并返回 (false, null)
        /// </summary>
        /// <param name="isWatchSubtree">是否同时监视子项</param>
        public static Task<(bool, RegistryMonitor)> StartMonitorRegistry(string registryPath, RegistryHive registryHive, bool isWatchSubtree)
        {
            // The work runs on a pool thread, so the caller is not blocked. The task never faults:
            // a failure comes back as (false, null) after being logged.
            return Task.Run(() =>
            {
                try
                {
                    var monitor = new RegistryMonitor(registryHive, registryPath) { IsWatchSubtree = isWatchSubtree };
                    // A constructor or Start failure lands in the same catch.
                    monitor.Start();
                    return (true, monitor);
                }
                catch (Exception ex)
                {
                    Log.Error($"监控注册表失败：{registryHive}\\{registryPath}", ex);
                    return (false, (RegistryMonitor)null);
                }
            });
        }
    }
}
