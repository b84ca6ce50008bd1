/*
 * Supplies the two helpers the executors share. GetProcess builds an unstarted Process with all
 * three standard streams redirected and no window; the caller must Start it and later Close it.
 * CreateOutputStreamReadTask drains one redirected stream on the thread pool and passes each line
 * to a callback.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Sytazo.Diagnostics.Annotations;

namespace Sytazo.CommandLine
{
    /// <summary>
    /// 抽象进程执行器
    /// </summary>
    public abstract class ProcessExecutor
    {
        /// <summary>
        /// 获取进程
        /// </summary>
        /// <param name="exePath">程序文件完全限定名</param>
        /// <param name="argument">程序执行参数</param>
        /// <returns>指定完全限定名和参数的一个进程</returns>
        [NotNull]
        protected static Process GetProcess([NotNull] string exePath,
                                            [CanBeNull] string argument = null)
        {
            if (string.IsNullOrWhiteSpace(exePath))
            {
                throw new ArgumentException(nameof(exePath));
            }

            // UseShellExecute must be false for the stream redirections to be allowed. A null
            // argument becomes an empty argument string.
            return new Process
                   {
                       StartInfo =
                           {
                               FileName = exePath,
                               Arguments = argument ?? string.Empty,
                               UseShellExecute = false,
                               RedirectStandardInput = true,
                               RedirectStandardOutput = true,
                               RedirectStandardError = true,
                               CreateNoWindow = true
                           }
                   };
        }

        protected static Task CreateOutputStreamReadTask(
            StreamReader streamReader,
            Action<string> outputAction,
            CancellationToken cancellationToken)
        {
            if (streamReader == null)
            {
                throw new ArgumentNullException(nameof(streamReader));
            }

            // The token is also passed to Task.Run, so a token that is already cancelled cancels
            // the task before any read.
            return Task.Run(async () =>
            {
                do
                {
                    // Cancellation is checked only here, between lines; a read already waiting on
                    // the stream is not interrupted.
                    cancellationToken.ThrowIfCancellationRequested();

                    var output = await streamReader.ReadLineAsync();
                    // ReadLineAsync returns null at end of stream. Because the do-while reads at
                    // least once, an empty stream yields one null line, which is skipped.
                    if (output != null)
                    {
                        outputAction?.Invoke(output);
                    }
                }
                while (!streamReader.EndOfStream);
            }, cancellationToken);
        }
    }
}
