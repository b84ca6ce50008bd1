using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Sytazo.IO;
using ResidentSideBar.Util;

namespace ResidentSideBar.Defender
{
    class Program
    {
        private static readonly string SideBarName;
        private static readonly string SideBarPath;
        private static readonly string MutexFlag;
        private static readonly string LogFolder;

        static Program()
        {
            SideBarName = "ResidentSideBar";
            MutexFlag = "R_e_s_i_d_e_n_t_B_a_r_D_e_f_e_n_d_e_r";
            LogFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "ResidentSideBar", "DefenderLog");
            // This version is used in logs only when the sidebar executable is missing or its
            // version cannot be read.
            var version = "1.0.0.1";
            SideBarPath = Path.Combine(System.Windows.Forms.Application.StartupPath, SideBarName + ".exe");
            if (File.Exists(SideBarPath))
            {
                try
                {
                    version = FileVersionInfo.GetVersionInfo(SideBarPath).ProductVersion ?? version;
                }
                catch (Exception)
                {
                    // ignored
                }
            }

            Log.Init(new LogInitInfo
            {
                LogFolder = LogFolder,
                AppVersion = version
            });
        }

        static void Main()
        {
            // The user name is appended so each user gets a separate mutex and a separate single
            // instance.
            var mutexName = MutexFlag + Environment.UserName;
            // The mutex is requested with initial ownership; isCreated is false when another
            // process already holds a mutex with this name.
            var mutex = new Mutex(true, mutexName, out var isCreated);
            try
            {
                // 保证Defender要唯一
                if (!isCreated)
                {
                    Log.Error($"[SideBar.Defender]已经有一个守护实例在运行了,{Process.GetCurrentProcess().Id} 退出");
                    Environment.Exit(1);
                }

                if (!LifeOrDeathService.IsIgnoreOtherConditions())
                {
                    LifeOrDeathService.LifeOrDeathByEnvironment();
                }

                Log.Info($"[SideBar.Defender]守护进程启动Id：{Process.GetCurrentProcess().Id}");
                while (true)
                {
                    var sideBars = Process.GetProcessesByName(SideBarName);
                    if (!sideBars.Any())
                    {
                        Log.Info($"[SideBar.Defender]未找到任何用户下的ResidentSideBar进程，开始重启ResidentSideBar");
                        Restart();
                    }
                    else
                    {
                        var currentSessionId = Process.GetCurrentProcess().SessionId;
                        // Sidebars in other user sessions do not count; a restart happens unless
                        // one runs in this process's own session.
                        if (sideBars.All(t => t.SessionId != currentSessionId))
                        {
                            Log.Info($"未找到{currentSessionId}用户下的侧边栏");
                            Restart();
                        }
                        else
                        {
                            Log.Info($"找到{currentSessionId}用户下的侧边栏，等待其退出");
                            // WaitForExit blocks the loop until this session's sidebar exits, so
                            // the next process scan only happens after that exit.
                            sideBars.FirstOrDefault(t => t.SessionId == currentSessionId)?.WaitForExit();
                            Log.Info($"被找到已经存在的侧边栏退出");
                        }
                    }
                }
            }
            finally
            {
                mutex.Dispose();
            }
        }

        private static void Restart()
        {
            // The environment check runs again before every restart, not only at startup.
            if (!LifeOrDeathService.IsIgnoreOtherConditions())
            {
                LifeOrDeathService.LifeOrDeathByEnvironment();
            }

            if (File.Exists(SideBarPath))
            {
                // 开启主程序
                using (var sideBar = Process.Start(SideBarPath))
                {
                    sideBar?.WaitForExit();
                }
                Log.Info($"[SideBar.Defender]被守护启动的侧边栏进程退出");
            }
            else
            {
                Log.Error($"[SideBar.Defender]找不到ResidentSideBar的执行文件");
                // The pause stops the loop from spinning and flooding the error log while the
                // executable is absent.
                Thread.Sleep(2 * 1000);
            }
        }
    }
}
