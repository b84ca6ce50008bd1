/*
 * Keeps a LastContainer process alive in the current Windows session. A mutex named after the user
 * stops a second watchdog from starting. An endless loop then looks for LastContainer processes:
 * when this session has none, it starts the executable whose path the static constructor read from
 * the registry; otherwise it waits for the existing one to exit. After every exit, Killer
 * force-closes any LastContainer left in this session before the loop checks again. The static
 * constructor hooks the embedded-assembly resolver before Main first uses Log.
 */
namespace LastContainer.Defender
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using Sytazo.IO;


    internal class Program
    {
        private static readonly string LastContainerName = "LastContainer";

        /// <summary>
        /// Set once by the static constructor; it is an empty string when the registry key is
        /// missing or cannot be read, so File.Exists in Restart returns false.
        /// </summary>
        private static readonly string LastContainerPath;

        private static readonly string MutexFlag =
            "L_A_S_T_C_O_N_T_A_I_N_E_R_D_e_f_e_n_d_e_r";

        private static readonly string LogFolder = Path.Combine(
            Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData),
            "lastos",
            "DaemonLogs");

        static Program()
        {
            ReflectionHelper.InitDll();
            LastContainerPath =
                RegistryHelper.GetActualExePath(
                    "{8e110f0c-33dd-4c56-b035-e182dbf62885}");
        }

        private static void Main()
        {
            Log.Init(
                new LogInitInfo { LogFolder = LogFolder, AppVersion = "1.0.0.1" });
            // Appending the user name gives each user account its own mutex, so each user can run
            // one watchdog.
            var mutexName = MutexFlag + Environment.UserName;
            using (new Mutex(true, mutexName, out var isCreated))
            {
                // isCreated is false when another process already holds this mutex name; because
                // the loop below never ends, the owning instance holds the mutex for its whole
                // lifetime.
                if (!isCreated)
                {
                    Log.Error(
                        $"已经有一个守护实例在运行了,{Process.GetCurrentProcess().Id} 退出");
                    Environment.Exit(1);
                }

                Log.Info(
                    $"守护进程启动Id：{Process.GetCurrentProcess().Id}");
                while (true)
                {
                    var containerProcs = Process.GetProcessesByName(
                        LastContainerName);
                    // GetProcessesByName returns matches from every session, which is why the
                    // session filter below is needed.
                    if (!containerProcs.Any())
                    {
                        Log.Info(
                            "未找到任何用户下的LastContainer进程，开始重启LastContainer");
                        Restart();
                        // Restart blocks until the started process exits, or sleeps when the file
                        // is missing, so the loop checks again right away.
                        continue;
                    }

                    var currentSessionId = Process.GetCurrentProcess()
                        .SessionId;
                    // True when processes exist but all belong to other sessions, for example when
                    // only another user's LastContainer is running.
                    var notExists = containerProcs.All(
                        t => t.SessionId != currentSessionId);
                    if (notExists)
                    {
                        Log.Info(
                            $"未找到{currentSessionId}用户下的LastContainer");
                        Restart();
                        continue;
                    }

                    Log.Info(
                        $"找到{currentSessionId}用户下的LastContainer，等待其退出");
                    // Only the first match in this session is awaited; Killer then removes any
                    // other copies in the same session.
                    containerProcs
                        .FirstOrDefault(
                            p => p.SessionId == currentSessionId)
                        ?.WaitForExit();
                    Killer();
                    Log.Info("被找到已经存在的LastContainer退出");
                }
            }
        }

        private static void Restart()
        {
            // With the file present, this blocks until the launched process exits; without it, the
            // two-second sleep keeps the loop from spinning and flooding the log.
            if (File.Exists(LastContainerPath))
            {
                using (var lastcontainer = Process.Start(LastContainerPath))
                {
                    // Process.Start can return null, for example when an existing process is
                    // reused, so the wait is skipped in that case.
                    lastcontainer?.WaitForExit();
                }
                Log.Info("被守护启动的LastContainer进程退出");
                Killer();
            }
            else
            {
                Log.Error("找不到LastContainer的执行文件");
                Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// Force kills every process of this session whose image name is LastContainer.exe. The one second pause
        /// gives taskkill time before the loop checks again.
        /// </summary>
        private static void Killer()
        {
            using (var killer = new Process
                         {
                             StartInfo =
                             {
                                 FileName = "taskkill",
                                 Arguments = $"/F /FI \"SESSION eq {Process.GetCurrentProcess().SessionId}\" /IM LastContainer.exe",
                                 CreateNoWindow = true,
                                 UseShellExecute = false
                             }
                         })
            {
                // taskkill is not awaited, and disposing the Process only releases its handle; the
                // sleep below is the only delay.
                killer.Start();
            }
            Thread.Sleep(1000);
        }
    }
}
