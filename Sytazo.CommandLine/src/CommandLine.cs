/*
 * Runs one command through a fresh cmd.exe with redirected streams, sending it as a single line
 * that ends in "&exit" so cmd quits after it. Execute collects the whole run into a CmdOutput and
 * detects failure through a GUID marker that is echoed only when the command fails. ExecuteAsync
 * passes lines to callbacks as they arrive and drops standard output up to and including the echo
 * of the sent line. Both close the process in a finally block.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Sytazo.Diagnostics.Annotations;

namespace Sytazo.CommandLine
{
    /// <inheritdoc />
    /// <summary>
    /// CMD命令行操作器
    /// </summary>
    public class CommandLine : ProcessExecutor
    {
        /// <summary>
        /// 执行命令
        /// </summary>
        /// <param name="command">命令参数</param>
        /// <returns>命令行执行过程输出结果</returns>
        /// <exception cref="ArgumentNullException"><paramref name="command"/> is null.</exception>
        /// <exception cref="InvalidOperationException">指定命令行执行失败</exception>
        [NotNull]
        public static CmdOutput Execute([NotNull] string command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            var cmdProcess = GetCmdProcess();
            cmdProcess.Start();

            // 开启自动刷新，用以将缓存中的命令执行
            cmdProcess.StandardInput.AutoFlush = true;

            // 屏障
            var placeholder = $"Failed-{Guid.NewGuid()}-Failed";

            // cmd parses this as ((command)||(echo marker))&exit. The echo runs only when the
            // command exits non-zero, and exit always runs. For example, if "dir Q:" fails, the
            // output after the echoed input line holds "Failed-<guid>-Failed".
            var inputCommand = $"({command})||(echo {placeholder})&exit";
            try
            {
                // 向CMD窗口发送输入信息
                cmdProcess.StandardInput.WriteLine(inputCommand);

                // Error output is read in the background while standard output is read to the end.
                // This keeps cmd from blocking on a full error pipe while this thread waits on the
                // other stream.
                var errorOutputTask = cmdProcess.StandardError.ReadToEndAsync();

                // 获取执行完成后的输出信息
                var standardOutput = cmdProcess.StandardOutput.ReadToEnd();

                // 获取执行完成后的错误信息
                var errorOutput = errorOutputTask.GetAwaiter().GetResult();

                // 等待输出完成
                cmdProcess.WaitForExit();

                var cmdOutput = new CmdOutput(
                    standardOutput,
                    errorOutput);

                // The check uses the trimmed output because the echoed input line itself contains
                // the marker, so the raw output would match on every run.
                if (cmdOutput.StandardOutput.Contains(placeholder))
                {
                    throw new InvalidOperationException($"命令行执行失败：{command}; 错误输出：{cmdOutput.ErrorOutput}; 标准输出：{cmdOutput.StandardOutput}");
                }

                return cmdOutput;
            }
            finally
            {
                cmdProcess.Close();
            }
        }

        [NotNull]
        public static async Task ExecuteAsync(
            [NotNull] string command,
            Action<string> getStandardOutputAction,
            Action<string> getErrorOutputAction,
            [NotNull] CancellationToken cancellationToken)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            var cmdProcess = GetCmdProcess();
            cmdProcess.Start();

            cmdProcess.StandardInput.AutoFlush = true;

            var isRedundantStandardOutputFiltered = false;
            var inputCommand = $"({command})&exit";
            try
            {
                await cmdProcess.StandardInput.WriteLineAsync(inputCommand);

                var standardOutputTask = CreateOutputStreamReadTask(
                    cmdProcess.StandardOutput,
                    standardOutput =>
                    {
                        if (isRedundantStandardOutputFiltered)
                        {
                            getStandardOutputAction?.Invoke(standardOutput);
                            return;
                        }

                        // Lines before the echo of inputCommand, and that echo line itself, are
                        // dropped; only lines after it reach the callback. If no line ever
                        // contains inputCommand, nothing from standard output is passed on.
                        if (standardOutput.Contains(inputCommand))
                        {
                            isRedundantStandardOutputFiltered = true;
                        }
                    },
                    cancellationToken);

                var errorOutputTask = CreateOutputStreamReadTask(
                    cmdProcess.StandardError,
                    getErrorOutputAction,
                    cancellationToken);

                await Task.WhenAll(standardOutputTask,
                                   errorOutputTask);

                cmdProcess.WaitForExit();
            }
            finally
            {
                cmdProcess.Close();
            }
        }

        /// <summary>
        /// 获取CMD进程
        /// </summary>
        /// <returns>CMD进程实例</returns>
        [NotNull]
        private static Process GetCmdProcess()
        {
            return GetProcess(exePath: "cmd.exe");
        }
    }
}
