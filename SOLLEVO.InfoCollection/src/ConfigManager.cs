using System;
using System.IO;
using Newtonsoft.Json;

namespace SOLLEVO.InfoCollection
{
    /// <summary>
    /// 埋点配置，读自程序集旁的 InfoCollection.json（每次调用都重新读取）
    /// </summary>
    public static class ConfigManager
    {
        internal class Settings
        {
            public bool CanReport { get; set; }

            public string FridayReportAddress { get; set; }

            /// <summary>
            /// {0} 为 Sunday 的 AppId
            /// </summary>
            public string SundayReportAddress { get; set; }

            public CollectionInitInfo DefaultCollectionInitInfo { get; set; }
        }

        /// <summary>
        /// The file is resolved next to the assembly file, not the working directory.
        /// </summary>
        internal static string SettingsFile =>
            Path.Combine(Path.GetDirectoryName(typeof(ConfigManager).Assembly.Location), "InfoCollection.json");

        internal static Settings Read()
        {
            try
            {
                // An empty file or one holding "null" deserializes to null and becomes default
                // Settings, so CanReport is false.
                return JsonConvert.DeserializeObject<Settings>(File.ReadAllText(SettingsFile)) ?? new Settings();
            }
            catch (Exception)
            {
                // 没有配置时不上报
                return new Settings();
            }
        }

        /// <summary>
        /// 是否允许上报
        /// </summary>
        public static bool GetCanReport() => Read().CanReport;

        public static string GetFridayReportAddress() => Read().FridayReportAddress;

        /// <summary>
        /// With no address configured, the result is "". "x/{0}" with "abc" gives "x/abc". A
        /// malformed format throws here, outside Read's catch.
        /// </summary>
        public static string GetSundayReportAddress(string appId) => string.Format(Read().SundayReportAddress ?? string.Empty, appId);
    }
}
