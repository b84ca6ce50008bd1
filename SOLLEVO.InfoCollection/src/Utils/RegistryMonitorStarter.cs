using Sytazo.IO;
using System;
using System.Windows.Threading;

namespace SOLLEVO.InfoCollection.Utils
{
    public class RegistryMonitorStarter
    {
        /// <summary>
        /// Construction or Start failure is logged and reported as (false, null); nothing is
        /// rethrown.
        /// </summary>
        public static (bool isStart, RegistryMonitor monitor) StartMonitorRegistry(string registryPath, string argument = @"SOFTWARE\SOLLEVO\AppWidget")
        {
            try
            {
                var monitor = new RegistryMonitor(@registryPath);
                monitor.Start();
                return (true, monitor);
            }
            catch (Exception ex)
            {
                Log.Error("监控注册表失败：" + ex.Message, ex);
                return (false, null);
            }
         
        }
    }
}
