using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;

namespace Win.AppConfig
{
    /// <summary>
    /// 程序设置：程序目录下的 AppConfig.ini（[节] 下的 键=值），每次读取时打开
    /// </summary>
    public static class AppConfig
    {
        /// <summary>
        /// 不指定节时的默认节
        /// </summary>
        public const string DefaultSection = "setting";

        /// <summary>
        /// Settable, and Read looks at it on every call.
        /// </summary>
        public static string ConfigFile { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppConfig.ini");

        /// <summary>
        /// 读一个设置并转换为 T；没有设置或转换失败时为 defaultValue
        /// </summary>
        public static T GetSettingValue<T>(string key, T defaultValue, string section = DefaultSection)
        {
            // The whole file is read on every call, so edits apply without a restart. A missing
            // file gives defaultValue.
            if (!Read(section).TryGetValue(key, out var text))
            {
                return defaultValue;
            }

            try
            {
                // InvariantCulture makes "1.5" parse the same on every locale. A value the
                // converter rejects throws and yields defaultValue.
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, CultureInfo.InvariantCulture, text);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        private static Dictionary<string, string> Read(string section)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (!File.Exists(ConfigFile))
            {
                return values;
            }

            var current = string.Empty;
            foreach (var rawLine in File.ReadAllLines(ConfigFile))
            {
                var line = rawLine.Trim();
                // A header switches the current section. Lines before the first header match no
                // non-empty section.
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                }
                else if (current.Equals(section, StringComparison.OrdinalIgnoreCase) && line.Contains("=") && !line.StartsWith(";"))
                {
                    // Splits at the first '=', so "a=b=c" gives key "a" and value "b=c". Keys
                    // compare case-insensitively, and a later duplicate overwrites an earlier one.
                    var index = line.IndexOf('=');
                    values[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
                }
            }
            return values;
        }
    }
}
