/*
 * Logs the rename request and passes the name straight to DeviceUtil, returning its result and
 * letting its blank-name exception through.
 */
using Sytazo.IO;

namespace ComputerService
{
    public class SettingTool
    {
        /// <summary>
        /// 设置计算机名称
        /// 
        /// 主要是为了兼容win7和win10在重命名后能够立即生效。
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool SetComputerName(string name)
        {
            Log.Info("SetComputerName...");

            return DeviceUtil.SetComputerName(name);
        }
    }
}
