/*
 * Contract for the folder and config paths the application uses. Every member but ClearTempFolder
 * is a read-only string getter, so how each path is built is left to the implementer.
 */
namespace ResidentSideBar.Api.Interface
{
    public interface IAppPath
    {
        string LogFolder { get; }
        string TempFolder { get; }
        string LanguageFolder { get; }
        string MyouCacheFolder { get; }

        /// <summary>
        /// 产品族目录
        /// </summary>
        string ProductFamilyFolder { get; }

        /// <summary>
        /// 用户应用数据
        /// </summary>
        string ApplicationDataFolder { get; }

        /// <summary>
        /// 应用程序启动目录
        /// </summary>
        string ApplicationStartupPath { get; }

        string CustomConfig { get; }
        string LocalConfig { get; }
        /// <summary>
        /// This is the only member here that acts rather than returns a value.
        /// </summary>
        void ClearTempFolder();
    }
}
