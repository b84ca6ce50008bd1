using Microsoft.Win32;

namespace ResidentSideBar.Util
{
    /// <summary>
    /// 与其他应用共享的侧边栏设置（HKLM\Software\Common\Settings\Configs）
    /// </summary>
    public static class AppInteraction
    {
        private const string SettingsRegistryPath = "Software\\Common\\Settings\\Configs";

        /// <summary>
        /// 侧边栏窗口是否显示：值 isShowSideBar 为 "false" 或 0 时隐藏，没有设置时显示
        /// </summary>
        public static bool IsShowWindow()
        {
            // Reads the 32-bit registry view.
            var value = RegistryHelper.Read(RegistryHive.LocalMachine, RegistryView.Registry32, SettingsRegistryPath, "isShowSideBar", (object)null);
            // Missing value shows the bar; only "0" or any-case "false" hides it, so other text
            // like "no" still shows.
            return value == null || !(value.ToString() == "0" || "FALSE".Equals(value.ToString().ToUpper()));
        }
    }
}
