using System;
using System.IO;
using System.Text;

namespace Sytazo.IO
{
    /// <summary>
    /// 日志初始化信息
    /// </summary>
    public class LogInitInfo
    {
        /// <summary>
        /// 日志根目录，每天一个子目录
        /// </summary>
        public string LogFolder { get; set; }

        /// <summary>
        /// 程序版本，写在每次启动的第一行
        /// </summary>
        public string AppVersion { get; set; }
    }

    /// <summary>
    /// 日志：每次调用写一行到 &lt;LogFolder&gt;/&lt;yyyy-MM-dd&gt;/Log.txt
    /// </summary>
    public static class Log
    {
        private static readonly object _lock = new object();
        private static string _logFolder;

        public static void Init(LogInitInfo info)
        {
            // A null info or an empty folder turns logging off, because every Write then returns
            // at once.
            _logFolder = info?.LogFolder;
            // The folder is set first, so this Init line is the first line written to the day's
            // file.
            Write("Init", $"AppVersion：{info?.AppVersion}");
        }

        public static void Info(string message) => Write("Info", message);

        public static void Warn(string message) => Write("Warn", message);

        public static void Poll(string message) => Write("Poll", message);

        public static void Error(string message) => Write("Error", message);

        public static void Error(string message, Exception exception) => Write("Error", $"{message} {exception}");

        private static void Write(string level, string message)
        {
            if (string.IsNullOrEmpty(_logFolder))
            {
                return;
            }

            // A single timestamp feeds both the line and the folder name, so a line written near
            // midnight lands in the folder matching its own stamp.
            var now = DateTime.Now;
            var line = $"{now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}";
            try
            {
                // The lock serializes appends within this process only.
                lock (_lock)
                {
                    var folder = Path.Combine(_logFolder, now.ToString("yyyy-MM-dd"));
                    // CreateDirectory does nothing if the folder exists. Calling it on every write
                    // creates the next day's folder when the date changes.
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, "Log.txt"), line, Encoding.UTF8);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                // 日志写不进去时不影响程序本身
            }
        }
    }
}
