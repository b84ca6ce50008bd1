/*
 * Wraps Microsoft.Win32 registry access in helpers that return a default, false or an empty string
 * instead of throwing on registry errors. Each operation has a full overload that takes hive and
 * view, and a short overload that fixes HKLM with the 32-bit view. Argument checks run before any
 * try block, so empty paths or names still throw ArgumentException. Domain helpers on top of Read
 * build paths with GetFormatProcessPath (the app's own key per registered name) or
 * GetFormatRegPath (the Windows Uninstall key per product code). GetRegistryNameFromAppManager and
 * GetActualExePath are meant to be chained: the first gives the subkey name that the second reads.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using Sytazo.IO;

namespace ResidentSideBar.Util
{
    public static partial class RegistryHelper
    {
        #region 读注册表

        //读取指定key，不存在则返回默认值

        public static T Read<T>(RegistryHive registryHive, RegistryView registryView, string regPath, string regKey, T defaultValue)
        {
            // These checks sit outside the try, so an empty path or name reaches the caller as an
            // exception rather than as defaultValue.
            if (string.IsNullOrEmpty(regPath))
            {
                throw new ArgumentException("regPath");
            }

            if (string.IsNullOrEmpty(regKey))
            {
                throw new ArgumentException("regKey");
            }

            try
            {
                // OpenBaseKey with RegistryView.Registry32 on 64-bit Windows reads the redirected
                // 32-bit view, so the same regPath can give different data per view.
                using (var hkml = RegistryKey.OpenBaseKey(registryHive, registryView))
                {
                    // OpenSubKey opens read-only and returns null for a missing path, which the
                    // null-conditional below turns into defaultValue.
                    using (var product = hkml.OpenSubKey(regPath))
                    {
                        // The cast is inside the try, so a type mismatch falls back to the
                        // default: a DWORD value of 5 read as Read<int> returns 5, but read as
                        // Read<string> it throws InvalidCastException, which is caught, and the
                        // caller gets defaultValue.
                        return product?.GetValue(regKey) == null ? defaultValue : (T)product.GetValue(regKey);
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures are logged only at Info level with the message text, and the caller
                // cannot tell a missing value from an error.
                Log.Info(exception.Message);

                return defaultValue;
            }
        }

        /// <summary>
        /// The convenience overload always reads HKLM, and defaults to the 32-bit view.
        /// </summary>
        public static T Read<T>(string regPath, string regKey, T defaultValue, RegistryView registryView = RegistryView.Registry32)
        {
            if (string.IsNullOrEmpty(regPath))
            {
                throw new ArgumentException("regPath");
            }

            if (string.IsNullOrEmpty(regKey))
            {
                throw new ArgumentException("regKey");
            }

            // Hive is always LocalMachine here; only the view can be chosen, which
            // GetVersionByProductCode uses to try both views.
            return Read<T>(RegistryHive.LocalMachine, registryView, regPath, regKey, defaultValue);
        }

        #endregion 读注册表

        #region 写注册表


        ///<summary>
        /// 在指定路径写注册表
        ///</summary>
        public static bool Write<T>(RegistryHive registryHive, RegistryView registryView, string regPath, string regKey, T value)
        {
            if (string.IsNullOrEmpty(regPath))
            {
                throw new ArgumentException("regPath");
            }

            if (string.IsNullOrEmpty(regKey))
            {
                throw new ArgumentException("regKey");
            }

            try
            {
                using (var hklm = RegistryKey.OpenBaseKey(registryHive, registryView))
                {
                    // CreateSubKey opens the key for writing and creates every missing level of
                    // regPath. Under HKLM this usually needs elevated rights, otherwise it throws
                    // and the method returns false.
                    using (var product = hklm.CreateSubKey(regPath))
                    {
                        if (product == null)
                        {
                            return false;
                        }

                        // SetValue picks the registry type from the runtime type: an int is stored
                        // as DWORD, a string as String. A null value throws and is caught, so the
                        // result is false.
                        product.SetValue(regKey, value);
                        return true;
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Info(exception.Message);

                return false;
            }
        }

        ///<summary>
        /// 默认写注册表路径为 HKLM32
        ///</summary>
        public static bool Write<T>(string regPath, string regKey, T value)
        {
            if (string.IsNullOrEmpty(regPath))
            {
                throw new ArgumentException("regPath");
            }

            if (string.IsNullOrEmpty(regKey))
            {
                throw new ArgumentException("regKey");
            }

            // Always HKLM in the 32-bit view; there is no overload that takes only a view.
            return Write(RegistryHive.LocalMachine, RegistryView.Registry32, regPath, regKey, value);
        }


        #endregion  写注册表

        #region 删除注册表

        /// <summary>
        /// Deletes a value, not a key. The path is created if it is missing, and a missing value
        /// throws inside the try, so the result is false.
        /// </summary>
        public static bool DeleteKey(RegistryHive registryHive, RegistryView registryView, string keyName, string registryKeyPath)
        {
            if (string.IsNullOrEmpty(keyName))
            {
                throw new ArgumentException("keyName");
            }

            if (string.IsNullOrEmpty(registryKeyPath))
            {
                throw new ArgumentException("registryKeyPath");
            }

            try
            {
                using (var hklm = RegistryKey.OpenBaseKey(registryHive, registryView))
                {
                    // CreateSubKey rather than OpenSubKey: the key is opened writable, which
                    // DeleteValue needs.
                    using (var key = hklm.CreateSubKey(registryKeyPath))
                    {
                        // If CreateSubKey returned null, nothing is deleted and the method still
                        // reports true.
                        key?.DeleteValue(keyName);
                        return true;
                    }
                }
            }
            catch (Exception exception)
            {
                // Unlike Read and Write, this failure is logged at Error level with the whole
                // exception.
                Log.Error($"删除key时出现异常{exception}");
                return false;
            }
        }

        /// <summary>
        /// Same rules as the full overload, fixed to HKLM in the 32-bit view.
        /// </summary>
        public static bool DeleteKey(string keyName, string registryKeyPath)
        {
            if (string.IsNullOrEmpty(keyName))
            {
                throw new ArgumentException("keyName");
            }

            if (string.IsNullOrEmpty(registryKeyPath))
            {
                throw new ArgumentException("registryKeyPath");
            }

            return DeleteKey(RegistryHive.LocalMachine, RegistryView.Registry32, keyName, registryKeyPath);
        }

        #endregion

        #region 检查注册表是否存在

        /// <summary>
        /// True only when the named value exists under the path; a missing path gives false.
        /// </summary>
        public static bool CheckKeyIsExist(RegistryHive registryHive, RegistryView registryView, string keyName, string registryKeyPath)
        {
            if (string.IsNullOrEmpty(keyName))
            {
                throw new ArgumentException("keyName");
            }

            if (string.IsNullOrEmpty(registryKeyPath))
            {
                throw new ArgumentException("registryKeyPath");
            }

            try
            {
                using (var hkml = RegistryKey.OpenBaseKey(registryHive, registryView))
                {
                    using (var key = hkml.OpenSubKey(registryKeyPath))
                    {
                        // Any stored data counts, including an empty string; a missing path gives
                        // a null key and so false.
                        return key?.GetValue(keyName) != null;
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error($"检查key是否存在时出现异常{exception}");
                return false;
            }
        }

        /// <summary>
        /// Fixed to HKLM in the 32-bit view.
        /// </summary>
        public static bool CheckKeyIsExist(string keyName, string registryKeyPath)
        {
            if (string.IsNullOrEmpty(keyName))
            {
                throw new ArgumentException("keyName");
            }

            if (string.IsNullOrEmpty(registryKeyPath))
            {
                throw new ArgumentException("registryKeyPath");
            }

            return CheckKeyIsExist(RegistryHive.LocalMachine, RegistryView.Registry32, keyName, registryKeyPath);
        }

        #endregion

        #region 获取子项

        /// <summary>
        /// defaultValue is returned only when the path is missing or an error occurs; it may be
        /// null, as CheckAppExistsByProductCode passes.
        /// </summary>
        public static string[] GetSubKeyNames(RegistryHive registryHive, RegistryView registryView, string regPath, string[] defaultValue)
        {
            if (string.IsNullOrEmpty(regPath))
            {
                throw new ArgumentException("regPath");
            }

            try
            {
                using (var hklm = RegistryKey.OpenBaseKey(registryHive, registryView))
                {
                    using (var key = hklm.OpenSubKey(regPath))
                    {
                        // A key that exists but has no subkeys returns an empty array, not
                        // defaultValue.
                        return key == null ? defaultValue : key.GetSubKeyNames();
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Info(exception.Message);

                return defaultValue;
            }
        }

        /// <summary>
        /// Fixed to HKLM in the 32-bit view.
        /// </summary>
        public static string[] GetSubKeyNames(string regPath, string[] defaultValue)
        {
            if (string.IsNullOrEmpty(regPath))
            {
                throw new ArgumentException("regPath");
            }

            return GetSubKeyNames(RegistryHive.LocalMachine, RegistryView.Registry32, regPath, defaultValue);
        }

        public static string[] GetValueNames(RegistryHive registryHive, RegistryView registryView, string regPath, string[] defaultValue)
        {
            if (string.IsNullOrEmpty(regPath))
            {
                throw new ArgumentException("regPath");
            }

            try
            {
                using (var hklm = RegistryKey.OpenBaseKey(registryHive, registryView))
                {
                    using (var key = hklm.OpenSubKey(regPath))
                    {
                        // Same split as GetSubKeyNames: a missing key gives defaultValue, an
                        // existing key with no values gives an empty array.
                        return key == null ? defaultValue : key.GetValueNames();
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Info(exception.Message);

                return defaultValue;
            }
        }

        public static string[] GetValueNames(string regPath, string[] defaultValue)
        {
            if (string.IsNullOrEmpty(regPath))
            {
                throw new ArgumentException("regPath");
            }

            return GetValueNames(RegistryHive.LocalMachine, RegistryView.Registry32, regPath, defaultValue);
        }

        #endregion

        #region 获取指定Process的ExePath和Version

        ///<summary>
        /// 获取指定Process进程的实际路径
        /// 注意：进程名相当于注册表路径下指定进程的项名
        ///</summary>
        ///<param name="processName">指定的进程名</param>
        ///<returns>进程完整路径</returns>
        public static string GetActualExePath(string processName)
        {
            if (string.IsNullOrEmpty(processName))
            {
                throw new ArgumentException("processName");
            }

            // For a registered name "Foo", this reads value ActualExePath under
            // GetFormatProcessPath("Foo") in the HKLM 32-bit view; a missing key or value gives
            // "", which TryOpenProcessByPath rejects.
            return Read(GetFormatProcessPath(processName), "ActualExePath", string.Empty);
        }

        ///<summary>
        /// 获取指定Process进程的定义路径
        ///</summary>
        ///<param name="processName">指定的进程名</param>
        ///<returns>指定的进程完整路径</returns>
        public static string GetExePath(string processName)
        {
            if (string.IsNullOrEmpty(processName))
            {
                throw new ArgumentException("processName");
            }

            // Same key as GetActualExePath; only the value name differs.
            return Read(GetFormatProcessPath(processName), "ExePath", string.Empty);
        }

        ///<summary>
        /// 获取指定Process进程的安装后的版本
        ///</summary>
        ///<param name="processName">指定的进程名</param>
        ///<returns>安装结束后指定Process进程的版本</returns>
        public static string GetVersion(string processName)
        {
            if (string.IsNullOrEmpty(processName))
            {
                throw new ArgumentException("processName");
            }

            // Registry value names are case-insensitive, so the lower-case name matches a value
            // stored as Version too.
            return Read(GetFormatProcessPath(processName), "version", string.Empty);
        }

        ///<summary>
        /// 获取应用微件信息
        ///</summary>
        ///<param name="key">注册表信息</param>
        ///<param name="processName">进程名</param>
        ///<returns>对应的微件信息</returns>
        public static string GetAppWidgetInfo(string key, string processName)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("key");
            }

            if (string.IsNullOrEmpty(processName))
            {
                throw new ArgumentException("processName");
            }

            // key is the value name and processName the subkey, so the argument order is the
            // reverse of how the path is built.
            return Read("SOFTWARE\\SOLLEVO\\AppWidget\\" + processName, key, string.Empty);
        }

        ///<summary>
        /// 获取注册表中对应应用的注册表名
        ///</summary>
        ///<param name="appName">进程名</param>
        ///<returns>注册表中关于该进程的注册名</returns>
        public static string GetRegistryNameFromAppManager(string appName)
        {
            if (string.IsNullOrEmpty(appName))
            {
                throw new ArgumentException(nameof(appName));
            }

            // appName is a value name under the AppManager key; its string data is the subkey name
            // that GetActualExePath and its siblings expect.
            return Read("SOFTWARE\\SOLLEVO\\AppManager", appName, string.Empty);
        }

        #endregion

        #region 本地应用注册表信息获取

        ///<summary>
        /// 从本地注册表获取有该应用的参数
        /// 获取应用发布者
        ///</summary>
        ///<param name="productCode">卸载时的产品GUID</param>
        ///<returns>发布者名称</returns>
        public static string GetProductFamilyByProductCode(string productCode)
        {
            if (string.IsNullOrEmpty(productCode))
            {
                throw new ArgumentException("productCode");
            }

            // Unlike CheckAppExistsByProductCode, no braces are added here, so productCode must
            // already match the subkey name exactly; only the 32-bit view is read.
            return Read(GetFormatRegPath(productCode), "Publisher", string.Empty);
        }

        ///<summary>
        /// 从本地注册表获取有该应用的参数
        /// 获取程序实际路径
        ///</summary>
        ///<param name="productCode">卸载时的产品GUID</param>
        ///<returns>程序实际路径</returns>
        public static string GetActualExePathByProductCode(string productCode)
        {
            if (string.IsNullOrEmpty(productCode))
            {
                throw new ArgumentException("productCode");
            }

            // DisplayIcon's data is returned as stored, with no trimming or parsing.
            return Read(GetFormatRegPath(productCode), "DisplayIcon", string.Empty);
        }

        ///<summary>
        /// 从本地注册表获取有该应用的参数
        /// 获取应用参数
        ///</summary>
        ///<param name="productCode">卸载时的产品GUID</param>
        ///<returns>执行参数</returns>
        public static string GetProductAppKeyByProductCode(string productCode)
        {
            if (string.IsNullOrEmpty(productCode))
            {
                throw new ArgumentException("productCode");
            }

            return Read(GetFormatRegPath(productCode), "AppKey", string.Empty);
        }

        ///<summary>
        /// 从本地注册表获取有该应用的参数
        /// 获取程序显示版本
        ///</summary>
        ///<param name="productCode">卸载时的产品GUID</param>
        ///<returns> 显示版本号</returns>
        public static string GetVersionByProductCode(string productCode)
        {
            if (string.IsNullOrEmpty(productCode))
            {
                throw new ArgumentException("productCode");
            }

            // Read already catches registry errors; this catch covers only what escapes it.
            try
            {
                var value = Read(GetFormatRegPath(productCode), "DisplayVersion", string.Empty, RegistryView.Registry32);
                // Whitespace counts as missing: a 32-bit value of "  " or none at all falls
                // through to the 64-bit read below, whose result is returned even if it is also
                // empty.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }
            }
            catch
            {
            }

            // 32位视图中读取不到时从64位视图读取
            return Read(GetFormatRegPath(productCode), "DisplayVersion", string.Empty, RegistryView.Registry64);
        }

        ///<summary>
        /// 从本地注册表获取有该应用的参数
        /// 确认本地是否有该应用存在
        ///</summary>
        ///<param name="productCode">卸载时的产品GUID</param>
        ///<param name="unInstallPath">路径</param>
        ///<returns>true or false</returns>
        public static bool CheckAppExistsByProductCode(string productCode, string unInstallPath)
        {
            if (string.IsNullOrEmpty(productCode))
            {
                throw new ArgumentException("productCode");
            }

            if (string.IsNullOrEmpty(unInstallPath))
            {
                throw new ArgumentException("unInstallPath");
            }

            // unInstallPath is a full path under HKLM in the 32-bit view; null as default lets a
            // missing path show up as null below.
            var allProductCode = GetSubKeyNames(unInstallPath, null);
            // productCode "X" is matched as subkey "{X}", so callers pass the code without braces
            // here.
            var checkProductCode = "{" + productCode + "}";
            // Contains compares strings with case sensitivity, so the letter case of productCode
            // must match the subkey name.
            return allProductCode != null && allProductCode.Contains(checkProductCode);
        }

        ///<summary>
        /// 从本地注册表获取有该应用的参数
        /// 传入待获取的key值
        ///</summary>
        ///<param name="productCode">卸载时的产品GUID</param>
        ///<param name="regKey">待获取的值</param>
        ///<param name="defaultValue">字段的默认值</param>
        ///<returns>读取到的值</returns>
        public static T GetSpecifyValueByProductCode<T>(string productCode, string regKey, T defaultValue)
        {
            if (string.IsNullOrEmpty(productCode))
            {
                throw new ArgumentException("productCode");
            }

            if (string.IsNullOrEmpty(regKey))
            {
                throw new ArgumentException("regKey");
            }

            // Same fallback as Read: a missing value or a stored type that does not cast to T
            // gives defaultValue.
            return Read(GetFormatRegPath(productCode), regKey, defaultValue);
        }

        #endregion 

        #region 将安装进度写入到注册表

        ///<summary>
        /// 将安装进度写到注册表中去
        ///</summary>
        ///<param name="progress">进度</param>
        public static void SetFamilyInstallProgress(string progress)
        {
            // The bool result of Write is dropped, so a failed write is visible only in the log.
            Write("SOFTWARE\\PC Suite", "Progress", progress);
        }

        #endregion

        #region string format

        /// <summary>
        /// content is appended directly, so it must already be in the form of the subkey name under
        /// Uninstall.
        /// </summary>
        private static string GetFormatRegPath(string content)
        {
            // Used for product codes: the text is appended after the Uninstall key path without
            // checks.
            return "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + content;
        }

        private static string GetFormatProcessPath(string content)
        {
            // Used for registered names from the AppManager key; content containing backslashes
            // addresses deeper subkeys.
            return "SOFTWARE\\SOLLEVO\\" + content;
        }

        #endregion
    }
}
