/*
 * Reads string values from the 32-bit view of HKEY_LOCAL_MACHINE; GetActualExePath looks up the
 * ActualExePath value under the uninstall entry for a product code.
 */
namespace LastContainer.Defender
{
    using System;
    using Microsoft.Win32;

    public static class RegistryHelper
    {
        /// <summary>
        /// On 64-bit Windows, Registry32 selects the WOW6432Node view, where 32-bit installers
        /// write their keys.
        /// </summary>
        private static readonly RegistryKey BaseRegistryKey =
            RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

        /// <summary>
        /// 读取注册表值
        /// </summary>
        /// <param name="keyName">键值名称</param>
        /// <param name="registryKeyPath">路径</param>
        /// <returns>返回键值</returns>
        public static string Read(string keyName, string registryKeyPath)
        {
            try
            {
                using (RegistryKey regKey = BaseRegistryKey.OpenSubKey(
                    registryKeyPath))
                {
                    if (regKey == null)
                    {
                        return string.Empty;
                    }

                    // GetValue returns null when the value is absent, so callers can get null as
                    // well as an empty string.
                    object result = regKey.GetValue(keyName);

                    return (string)result;
                }
            }
            catch (Exception)
            {
                // Any failure, such as denied access or a non-string value failing the cast,
                // becomes an empty string.
                return string.Empty;
            }
        }

        public static string GetActualExePath(string productCode)
        {
            return Read(
                "ActualExePath",
                "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" +
                productCode);
        }
    }
}
