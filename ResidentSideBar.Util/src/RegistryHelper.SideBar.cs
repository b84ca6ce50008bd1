using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace ResidentSideBar.Util
{
    /// <summary>
    /// 侧边栏的注册表读取：小工具（AppWidget）、全局按钮（AppTools）和工具栏的返回/主页/任务动作
    /// </summary>
    public static partial class RegistryHelper
    {
        private const string AppWidgetPath = "SOFTWARE\\SOLLEVO\\AppWidget";
        private const string AppToolsPath = "SOFTWARE\\SOLLEVO\\AppTools";
        private const string ToolbarActionsPath = "SOFTWARE\\SOLLEVO\\ToolbarActions";

        /// <summary>
        /// 读字符串值（32 位视图）；项或值不存在时为 null
        /// </summary>
        public static string Read(string key, string regPath, RegistryHive registryHive)
        {
            return TryRead(key, regPath, out string value, registryHive) ? value : null;
        }

        public static bool TryRead(string key, string regPath, out string value, RegistryHive registryHive)
        {
            // Read and TryRead always use the 32-bit view, so they miss values that exist only in
            // the 64-bit view.
            return TryReadFromRegistryView(key, regPath, out value, registryHive, RegistryView.Registry32);
        }

        /// <summary>
        /// 从 64 位视图读值；项或值不存在、类型不符时返回 false
        /// </summary>
        public static bool TryReadFromRegistryView64<T>(string key, string regPath, out T value, RegistryHive registryHive)
        {
            return TryReadFromRegistryView(key, regPath, out value, registryHive, RegistryView.Registry64);
        }

        private static bool TryReadFromRegistryView<T>(string key, string regPath, out T value, RegistryHive registryHive, RegistryView registryView)
        {
            value = default(T);
            using (var baseKey = RegistryKey.OpenBaseKey(registryHive, registryView))
            using (var subKey = baseKey.OpenSubKey(regPath))
            {
                // A missing subkey or value fails the check and returns false, and so does a value
                // of another registry type, such as a DWORD when T is string.
                if (subKey?.GetValue(key) is T result)
                {
                    value = result;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// 子项名（32 位视图）；项不存在时为 null
        /// </summary>
        public static string[] GetSubKeyNames(string regPath, RegistryHive registryHive)
        {
            // Passes null as the fallback, so a missing key gives null rather than an empty array.
            return GetSubKeyNames(registryHive, RegistryView.Registry32, regPath, null);
        }

        /// <summary>
        /// 所有小工具的项名
        /// </summary>
        public static string[] GetAllAppWidget()
        {
            // Falls back to an empty array, so callers can enumerate without a null check.
            return GetSubKeyNames(AppWidgetPath, new string[0]);
        }

        /// <summary>
        /// 所有全局按钮工具的项名
        /// </summary>
        public static string[] GetAllAppTools()
        {
            return GetSubKeyNames(AppToolsPath, new string[0]);
        }

        /// <summary>
        /// 全局按钮工具的一个值；不存在时为空串
        /// </summary>
        public static string GetAppToolsInfo(string key, string appTool)
        {
            // The arguments are the path, the value name and then the fallback, not the same order
            // as Read(key, regPath, hive).
            return Read(AppToolsPath + "\\" + appTool, key, string.Empty);
        }

        public static List<ToolbarActionInfo> GetBackActionInfos() => GetToolbarActionInfos("Back");

        public static List<ToolbarActionInfo> GetHomeActionInfos() => GetToolbarActionInfos("Home");

        public static List<ToolbarActionInfo> GetTaskActionInfos() => GetToolbarActionInfos("Task");

        /// <summary>
        /// 应用在 ToolbarActions\&lt;动作&gt;\&lt;应用&gt; 下登记自己处理的工具栏动作：
        /// appName、actualExePath、params、isNeedPosition（"true"）
        /// </summary>
        private static List<ToolbarActionInfo> GetToolbarActionInfos(string action)
        {
            var path = ToolbarActionsPath + "\\" + action;
            // Gives one entry per subkey, in the order the registry returns them. Each value is a
            // separate read.
            return GetSubKeyNames(path, new string[0]).Select(app => new ToolbarActionInfo
            {
                AppName = Read(path + "\\" + app, "appName", app),
                ActualExePath = Read(path + "\\" + app, "actualExePath", string.Empty),
                ParamsStr = Read(path + "\\" + app, "params", string.Empty),
                IsNeedPosition = "TRUE".Equals(Read(path + "\\" + app, "isNeedPosition", string.Empty).ToUpper())
            }).ToList();
        }
    }

    /// <summary>
    /// 处理一个工具栏动作的应用
    /// </summary>
    public class ToolbarActionInfo
    {
        public string AppName { get; set; }

        public string ActualExePath { get; set; }

        public string ParamsStr { get; set; }

        /// <summary>
        /// 启动参数后是否追加工具栏所在的一侧（Left/Right）
        /// </summary>
        public bool IsNeedPosition { get; set; }
    }
}
