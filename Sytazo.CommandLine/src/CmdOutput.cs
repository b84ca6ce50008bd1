/*
 * Holds the result of a cmd.exe run: the raw standard output, the error output, whether the error
 * text has any non-whitespace character, and a trimmed standard output. The constructor computes
 * the trimmed form once. It keeps only the text after the first point preceded by "&exit" and as
 * many whitespace characters as Environment.NewLine holds. CommandLine.Execute ends its input line
 * with "&exit", so this is the output that follows that line. Text without such a point makes
 * construction throw FormatException.
 */
using System;
using System.Text.RegularExpressions;
using Sytazo.Diagnostics.Annotations;

namespace Sytazo.CommandLine
{
    /// <summary>
    /// CMD命令行输出结果
    /// </summary>
    public class CmdOutput
    {
        /// <summary>
        /// 行长度
        /// </summary>
        private static readonly int NewLineLength = Environment.NewLine.Length;

        /// <summary>
        /// 初始化命令行输出
        /// </summary>
        /// <param name="originalStandardOutput">原始标准输出</param>
        /// <param name="errorOutput">错误输出</param>
        public CmdOutput([NotNull] string originalStandardOutput,
                         [NotNull] string errorOutput)
        {
            this.OriginalStandardOutput = originalStandardOutput ?? throw new ArgumentNullException(nameof(originalStandardOutput));
            this.ErrorOutput = errorOutput ?? throw new ArgumentNullException(nameof(errorOutput));
            // Whitespace-only error text, such as a lone line break, counts as no error output.
            this.HasErrorOutput = !string.IsNullOrWhiteSpace(errorOutput);
            this.StandardOutput = GetCentralStandardOutput(originalStandardOutput);
        }

        /// <summary>
        /// 原始标准输出
        /// </summary>
        [NotNull]
        public string OriginalStandardOutput { get; }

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

        /// <summary>
        /// 获取页面中间部分标准输出
        /// </summary>
        /// <param name="originalStandardOutput">原始标准输出</param>
        /// <returns>标准输出</returns>
        /// <exception cref="ArgumentNullException"><paramref name="originalStandardOutput"/> is null.</exception>
        /// <exception cref="FormatException">Match.Value is not exist.</exception>
        [NotNull]
        private static string GetCentralStandardOutput([NotNull] string originalStandardOutput)
        {
            if (originalStandardOutput == null)
            {
                throw new ArgumentNullException(nameof(originalStandardOutput));
            }

            // The lookbehind needs "&exit" followed by exactly NewLineLength whitespace characters
            // of any kind, and [\S|\s] matches every character, so the match runs to the end. With
            // "\r\n" (length 2), "…&exit\r\nVolume\r\n" gives "Volume\r\n". The leftmost
            // qualifying "&exit" wins. If "&exit\r\n" ends the text, the match succeeds with an
            // empty value.
            var match = Regex.Match(
                                originalStandardOutput,
                                $@"(?<=&exit\s{{{NewLineLength}}})[\S|\s]*$");
            if (!match.Success)
            {
                throw new FormatException($"无法剔除从命令行输出中筛选出核心信息，原始输出为：{originalStandardOutput}");
            }

            return match.Value;
        }
    }
}
