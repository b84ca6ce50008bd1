/*
 * Returns the entry assembly's name and version, preferring the file version, and the version of
 * the running CLR.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace SOLLEVO.InfoCollection.Analysis
{
    internal static class AssemblyAnalysis
    {
        public static string GetAppName()
        {
            return Assembly.GetEntryAssembly().GetName().Name;
        }

        public static string GetAppVersion()
        {
            // A null FileVersion, meaning no file version resource, falls back to the assembly
            // version from the assembly name.
            return FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion ?? Assembly.GetEntryAssembly().GetName().Version.ToString();
        }

        public static string GetSdkVersion()
        {
            return Environment.Version.ToString();
        }
    }
}
