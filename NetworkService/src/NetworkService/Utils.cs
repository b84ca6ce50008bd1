using System;
using Sytazo.CommandLine;

namespace NetworkService
{
    /// <summary>
    /// 通过 cmd 执行命令
    /// </summary>
    public static class CommandUtil
    {
        /// <summary>
        /// 在同一个 cmd 中依次执行各条命令，返回它们的标准输出；最后一条命令失败时抛出 InvalidOperationException
        /// </summary>
        public static string RunCmd(params string[] commands)
        {
            // "&" makes cmd run each command even when the previous one fails; RunCmd("a", "b")
            // runs "a&b".
            return CommandLine.Execute(string.Join("&", commands)).StandardOutput;
        }
    }

    /// <summary>
    /// 执行程序和 PowerShell 脚本
    /// </summary>
    public static class ScriptUtil
    {
        /// <summary>
        /// 执行程序，返回它的标准输出
        /// </summary>
        public static string RunCmd(string exePath)
        {
            return ProgramExecutor.Execute(exePath).StandardOutput;
        }

        public static (int ExitCode, string Output) RunPowerShellScript(string script)
        {
            var output = ProgramExecutor.Execute("powershell.exe",
                "-NoProfile -NonInteractive -Command \"" + script.Replace("\"", "\\\"") + "\"");
            // Standard output comes first, followed by error output, in one string.
            return (output.ExitCode, output.StandardOutput + output.ErrorOutput);
        }
    }

    /// <summary>
    /// Windows 的 NAT 设置
    /// </summary>
    public static class NetNatUtil
    {
        /// <summary>
        /// 查询命令失败（NAT 不存在）时执行创建命令
        /// </summary>
        public static void SetNetNatConfig(string createCommand, string queryCommand)
        {
            try
            {
                // An exit code of 0 from the query means the NAT already exists, so nothing is
                // created.
                if (ScriptUtil.RunPowerShellScript(queryCommand).ExitCode == 0)
                {
                    Sytazo.IO.Log.Info("NAT 已存在");
                    return;
                }

                var result = ScriptUtil.RunPowerShellScript(createCommand);
                // The result of creation is only logged and is never checked.
                Sytazo.IO.Log.Info($"创建 NAT 的结果：{result.ExitCode} {result.Output}");
            }
            catch (Exception e)
            {
                Sytazo.IO.Log.Error("SetNetNatConfig 异常：" + e.Message);
            }
        }
    }

    public static class ComputerUtil
    {
        /// <summary>
        /// 系统启动的时间（当前时间减去开机后经过的时间）
        /// </summary>
        public static DateTime LogicalStartupTime => DateTime.Now - TimeSpan.FromMilliseconds(Environment.TickCount & int.MaxValue);
    }

    /// <summary>
    /// <see cref="ReceivedEventHandler"/> 事件参数
    /// </summary>
    public class ReceivedEventArgs : EventArgs
    {
    }
}
