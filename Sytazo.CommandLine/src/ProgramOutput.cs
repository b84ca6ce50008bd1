using System;
using Sytazo.Diagnostics.Annotations;

namespace Sytazo.CommandLine
{
    /// <summary>
    /// 程序输出结果
    /// </summary>
    public class ProgramOutput
    {
        /// <summary>
        /// 初始化程序输出
        /// </summary>
        /// <param name="exitCode">指定程序退出代码</param>
        /// <param name="standardOutput">原始标准输出</param>
        /// <param name="errorOutput">错误输出</param>
        public ProgramOutput(int exitCode,
                             [NotNull] string standardOutput,
                             [NotNull] string errorOutput)
        {
            // The exit code is stored as given; only zero counts as a normal exit.
            this.ExitCode = exitCode;
            this.StandardOutput = standardOutput ?? throw new ArgumentNullException(nameof(standardOutput));
            this.ErrorOutput = errorOutput ?? throw new ArgumentNullException(nameof(errorOutput));
            // Uses the same whitespace rule as CmdOutput, so output made only of blank lines or
            // spaces does not set HasErrorOutput.
            this.HasErrorOutput = !string.IsNullOrWhiteSpace(errorOutput);
        }

        /// <summary>
        /// 程序退出代码
        /// </summary>
        public int ExitCode { get; }

        /// <summary>
        /// 程序是否正常退出
        /// </summary>
        public bool IsExitNormally => this.ExitCode == 0;

        /// <summary>
        /// 标准输出
        /// </summary>
        [NotNull]
        public string StandardOutput { get; }

        /// <summary>
        /// 错误输出
        /// </summary>
        [NotNull]
        public string ErrorOutput { get; }

        /// <summary>
        /// 是否存在错误输出
        /// </summary>
        public bool HasErrorOutput { get; }
    }
}
