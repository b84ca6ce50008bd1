using Sytazo.IO;
using System;

using Microsoft.Win32;

namespace SOLLEVO.InfoCollection.Utils
{
    /// <summary>
    /// Registry helpers that return the caller's default value instead of throwing on missing keys
    /// or read errors.
    /// </summary>
    public class RegistryUtility
    {
        /// <summary>
        /// Empty path or value name throws before the try. A missing key or value, or any read
        /// error, returns defaultValue.
        /// </summary>
        public static T Read<T>(RegistryHive registryHive,RegistryView registryView, string regPath, string regKey, T defaultValue )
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
                using (var localKey = RegistryKey.OpenBaseKey(registryHive, registryView))
                {
                    using (var subKey = localKey.OpenSubKey(regPath))
                    {
                        if (subKey == null || subKey.GetValue(regKey) == null)
                        {
                            return defaultValue;
                        }
                        // Unboxing cast: T must match the stored type, e.g. int for a DWORD or
                        // string for a text value. A mismatch throws InvalidCastException and
                        // yields defaultValue.
                        return (T)subKey.GetValue(regKey);
                    }
                }
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Always HKLM with the 32-bit view; on 64-bit Windows, redirected keys resolve under
        /// WOW6432Node.
        /// </summary>
        public static T Read<T>(string regPath, string regKey, T defaultValue)
        {
            if (string.IsNullOrEmpty(regPath))
            {
                throw new ArgumentException("regPath");
            }
            if (string.IsNullOrEmpty(regKey))
            {
                throw new ArgumentException("regKey");
            }
            //默认读取32位的注册表
           return Read(RegistryHive.LocalMachine, RegistryView.Registry32, regPath, regKey, defaultValue);
        }

        /// <summary>
        /// Here the value name comes before the path; the shorter overload takes the path first.
        /// </summary>
        public static bool CheckKeyIsExist(RegistryHive registryHive, RegistryView registryView, string keyName, string registryKeyPath)
        {
            if (string.IsNullOrEmpty(keyName))
            {
                throw new ArgumentException(@"keyName");
            }

            if (string.IsNullOrEmpty(registryKeyPath))
            {
                throw new ArgumentException("registryKeyPath");
            }

            try
            {
                using (var localKey = RegistryKey.OpenBaseKey(registryHive, registryView))
                {
                    using (var subKey = localKey.OpenSubKey(registryKeyPath))
                    {
                        // True only when the value exists; a key that exists without that value
                        // gives false.
                        return subKey?.GetValue(keyName) != null;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool CheckKeyIsExist(string registryKeyPath, string keyName)
        {
            if (string.IsNullOrEmpty(keyName))
            {
                throw new ArgumentException(@"keyName");
            }

            if (string.IsNullOrEmpty(registryKeyPath))
            {
                throw new ArgumentException("registryKeyPath");
            }
            //默认读取32位的注册表
            return CheckKeyIsExist(RegistryHive.LocalMachine, RegistryView.Registry32, keyName, registryKeyPath);
        }
        /// <summary>
        /// Returns defaultValue, which may be null, when the key is missing or unreadable, so
        /// callers looping over the result must handle null.
        /// </summary>
        public static string[] GetSubKeyNames(string regPath, string[] defaultValue)
        {
            if (string.IsNullOrEmpty(regPath))
            {
                throw new ArgumentException("regPath");
            }
            //默认读取32位的注册表
            return GetSubKeyNames(RegistryHive.LocalMachine, RegistryView.Registry32, regPath, defaultValue);
        }
        public static string[] GetSubKeyNames(RegistryHive registryHive, RegistryView registryView, string regPath, string[] defaultValue)
        {
            if (string.IsNullOrEmpty(regPath))
            {
                throw new ArgumentException("regPath");
            }
            try
            {
                using (var localKey = RegistryKey.OpenBaseKey(registryHive, registryView))
                {
                    using (var subKey = localKey.OpenSubKey(regPath))
                    {
                        return subKey == null ? defaultValue : subKey.GetSubKeyNames();
                    }
                }
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

    }
}
