/*
 * Initializes logging with the executing assembly's version, starts the network sharing service,
 * then blocks the main thread indefinitely so the process keeps running.
 */
using System.Reflection;
using System.Threading;
using Sytazo.IO;

namespace NetworkService
{
    public static class Program
    {
        /// <summary>
        /// 网络共享服务：启动后一直运行，守护与机型对应的内网网卡
        /// </summary>
        public static void Main()
        {
            Log.Init(new LogInitInfo { LogFolder = PathUtil.LogPath, AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString() });
            new NetworkSharingService().Start();
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
