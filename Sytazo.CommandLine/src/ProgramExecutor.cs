/*
 * Runs an executable directly, with its input closed at once and its output and error redirected.
 * Execute waits for the program to finish and returns its exit code and both full outputs as a
 * ProgramOutput, without the trimming CmdOutput applies. ExecuteAsync instead passes each line to
 * callbacks as it arrives and returns only the exit code. Each method closes the process in a
 * finally block.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Sytazo.Diagnostics.Annotations;

namespace Sytazo.CommandLine
{
    /// <inheritdoc />
    /// <summary>
    /// 程序执行器
    /// </summary>
    public class ProgramExecutor : ProcessExecutor
    {
        /// <summary>
        /// 执行指定程序
        /// </summary>
        /// <param name="exePath">程序文件完全限定名</param>
        /// <param name="argument">程序执行参数</param>
        /// <returns>指定完全限定名程序的一个输出结果</returns>
        /// <exception cref="ArgumentException"><paramref name="exePath"/> is empty.</exception>
        [NotNull]
        public static ProgramOutput Execute([NotNull] string exePath,
                                            [CanBeNull] string argument = null)
        {
            if (string.IsNullOrWhiteSpace(exePath))
            {
                throw new ArgumentException(nameof(exePath));
            }

            var process = GetProcess(exePath, argument);

            process.Start();
            // Nothing is written to the program: its input ends at once, so a program that reads
            // it to the end does not wait forever.
            process.StandardInput.Close();

            try
            {
                // Error output is read in the background while standard output is read
                // synchronously. This keeps the program from stalling on a full error pipe while
                // this thread waits for standard output to end.
                var errorOutputTask = process.StandardError.ReadToEndAsync();
                var standardOutput = process.StandardOutput.ReadToEnd();
                var errorOutput = errorOutputTask.GetAwaiter().GetResult();

                // ExitCode can only be read once the process has exited, so this wait must come
                // before it is used below.
                process.WaitForExit();

                return new ProgramOutput(
                    process.ExitCode,
                    standardOutput,
                    errorOutput);
            }
            finally
            {
                process.Close();
            }
        }

        /// <summary>
        /// Unlike Execute, output is not collected. Each line goes to its callback, and a null
        /// callback drops that stream. The returned task gives the exit code. When the token is
        /// cancelled, the line readers stop, the await throws, and the finally block still closes
        /// the process.
        /// </summary>
        [NotNull]
        public static async Task<int> ExecuteAsync(
                                            [NotNull] string exePath,
                                            [CanBeNull] string argument,
                                            Action<string> getStandardOutputAction,
                                            Action<string> getErrorOutputAction,
                                            [NotNull] CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(exePath))
            {
                throw new ArgumentException(nameof(exePath));
            }

            var process = GetProcess(exePath, argument);

            process.Start();
            process.StandardInput.Close();
            try
            {
                var standardOutputTask = CreateOutputStreamReadTask(
                    process.StandardOutput,
                    getStandardOutputAction,
                    cancellationToken);

                var errorOutputTask = CreateOutputStreamReadTask(
                    process.StandardError,
                    getErrorOutputAction,
                    cancellationToken);

                await Task.WhenAll(standardOutputTask, errorOutputTask);

                process.WaitForExit();

                return process.ExitCode;
            }
            finally
            {
                process.Close();
            }
        }
    }
}
