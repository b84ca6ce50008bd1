using System;
using System.IO;
using ResidentSideBar.Api.Interface;
using Win.AppConfig;

namespace ResidentSideBar
{
    /// <summary>
    /// 侧边栏的目录：用户数据在 %APPDATA%/SOLLEVO/ResidentSideBar 下，程序文件在启动目录下
    /// </summary>
    public class AppPath : IAppPath
    {
        public string ProductFamilyFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SOLLEVO");

        public string ApplicationDataFolder => Path.Combine(ProductFamilyFolder, "ResidentSideBar");

        public string LogFolder => Path.Combine(ApplicationDataFolder, "Log");

        /// <summary>
        /// Each read creates the folder if it is missing, so the returned path exists at that
        /// moment.
        /// </summary>
        public string TempFolder => Directory.CreateDirectory(Path.Combine(ApplicationDataFolder, "Temp")).FullName;

        public string MyouCacheFolder => Path.Combine(ApplicationDataFolder, "MyouCache");

        public string ApplicationStartupPath => AppDomain.CurrentDomain.BaseDirectory;

        public string LanguageFolder => Path.Combine(ApplicationStartupPath, "Language");

        /// <summary>
        /// The per-user config lives here, while LocalConfig is the file beside the program that
        /// AppConfig reads.
        /// </summary>
        public string CustomConfig => Path.Combine(ApplicationDataFolder, "AppConfig.ini");

        public string LocalConfig => AppConfig.ConfigFile;

        public void ClearTempFolder()
        {
            // Only files directly in Temp are removed; subfolders stay. Errors other than
            // IOException, such as access denied, are not caught and end the loop.
            foreach (var file in Directory.GetFiles(TempFolder))
            {
                try
                {
                    File.Delete(file);
                }
                catch (IOException)
                {
                    // 还在用的文件留到下次
                }
            }
        }
    }
}
