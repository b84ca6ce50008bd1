/*
 * Reads string values and whole value sets from HKEY_LOCAL_MACHINE through two base keys that are
 * opened once in static fields, one for the 64-bit registry view and one for the 32-bit view. Each
 * method opens the subkey read-only and disposes of it afterwards. A missing subkey or any
 * exception gives an empty result rather than an exception to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace SideSlipService
{
    public class RegistryHelper
    {
        private static readonly RegistryKey BaseRegistryKey
            = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

        //32位兼容
        private static readonly RegistryKey BaseRegistryKey32
            = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

        public static string Read(string keyName, string registryKeyPath)
        {
            try
            {
                using (var subKey = BaseRegistryKey.OpenSubKey(registryKeyPath, false))
                {
                    if (subKey == null)
                    {
                        return string.Empty;
                    }
                    // A missing value gives null, not empty. A value of another type, such as a
                    // DWORD, fails the cast, and the catch turns that into an empty string.
                    return (string)subKey.GetValue(keyName);
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static string Read32(string keyName, string registryKeyPath)
        {
            try
            {
                using (var subKey = BaseRegistryKey32.OpenSubKey(registryKeyPath, false))
                {
                    if (subKey == null)
                    {
                        return string.Empty;
                    }
                    return (string)subKey.GetValue(keyName);
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static Dictionary<string, object> ReadKeyValuePairs(string registryKeyPath, RegistryKey baseRegistryKey = null)
        {
            var keyValues = new Dictionary<string, object>();

            try
            {
                // With no key from the caller, the 64-bit view is used.
                baseRegistryKey = baseRegistryKey ?? BaseRegistryKey;

                using (var subKey = baseRegistryKey.OpenSubKey(registryKeyPath, false))
                {
                    if (subKey == null)
                    {
                        return keyValues;
                    }
                    // The dictionary is filled one value at a time, so if an exception occurs
                    // partway through, the values read so far are still returned.
                    subKey.GetValueNames().ToList().ForEach(k => { keyValues.Add(k, subKey.GetValue(k)); });
                }

                return keyValues;
            }
            catch (Exception)
            {
                return keyValues;
            }
        }

        public static string GetProductActualExePathByProductCode(string productCode)
        {
            // Reads from the 32-bit view of the uninstall entry named by the product code; an
            // absent entry or value gives empty or null, as in Read32.
            return Read32("DisplayIcon", $"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{productCode}");
        }
    }
}
