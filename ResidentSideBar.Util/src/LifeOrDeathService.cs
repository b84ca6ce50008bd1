/*
 * Decides whether the process keeps running or exits with code 0. LifeOrDeathByEnvironment first
 * reads the machine-level MAUMainVersion variable: a value that parses to 6 lets the process
 * continue, and any other integer exits at once. When the variable is missing or is not an
 * integer, WaitForMcuInit polls McuHunter through TryGetPidVi, once straight away and then up to
 * 20 more times 5 seconds apart. The process exits only if no detected MCU reports Pid 3891 in all
 * those tries.
 */
using Sytazo.IO;
using Sytazo.Mcu;
using System;
using System.Threading;

namespace ResidentSideBar.Util
{
    public static class LifeOrDeathService
    {
        /// <summary>
        /// True when the machine-level environment variable IgnoreOtherConditions is "1" or
        /// "true": the process then keeps running without the generation check.
        /// </summary>
        public static bool IsIgnoreOtherConditions()
        {
            var ignoreOtherConditions = Environment.GetEnvironmentVariable("IgnoreOtherConditions", EnvironmentVariableTarget.Machine);
            return ignoreOtherConditions == "1" || string.Equals(ignoreOtherConditions, "true", StringComparison.OrdinalIgnoreCase);
        }

        public static void LifeOrDeathByEnvironment()
        {
            var mainVersion = Environment.GetEnvironmentVariable("MAUMainVersion",EnvironmentVariableTarget.Machine);
            // int.TryParse fails on null, so an unset variable takes the MCU path, and so does
            // text such as "6.0" or " 6x".
            if (int.TryParse(mainVersion, out int value))
            {
                if (value == 6)
                {
                    Log.Info("环境变量中的值是6，默认为6代机，继续运行");
                }
                else
                {
                    Log.Info($"从环境变量中获取到的值为:{value},直接退出吧");
                    Environment.Exit(0);
                }
            }
            else
            {
                Log.Info("找不到该环境变量，则继续往下用MCU的Pid来判断");

                if (WaitForMcuInit())
                {
                    return;
                }

                var mcuPid = McuHunter.DetectedMcu?.Pid;
                Log.Info($"获取到的PID为:{mcuPid}");
                Log.Info("从环境变量中、从Mcu中，都读不到6代及以上机器的特性，直接退出");
                Environment.Exit(0);
            }
        }

        private static bool WaitForMcuInit()
        {
            if (TryGetPidVi())
            {
                return true;
            }
            else
            {
                Log.Info("第一次获取VI代MCU失败");
                // Twenty retries 5000 ms apart make up the 100 seconds named in the log, not
                // counting the time each FindMcu call takes.
                for (var i = 0; i < 20; i++)
                {
                    Thread.Sleep(5000);
                    if (TryGetPidVi())
                    {
                        return true;
                    }
                }
                Log.Info("100s内获取VI代MCU失败");
                return false;
            }
        }

        private static bool TryGetPidVi()
        {
            McuHunter.FindMcu();
            // With no detected MCU the null-conditional gives null, which never equals 3891, so a
            // missing device counts as a failed try instead of throwing.
            if (McuHunter.DetectedMcu?.Pid == 3891)
            {
                Log.Info("检测到是6代机的MCU，所以默认为6代机，继续运行");
                return true;
            }
            return false;
        }
    }
}
