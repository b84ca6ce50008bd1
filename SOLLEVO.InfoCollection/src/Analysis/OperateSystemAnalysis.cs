/*
 * Reports the installed UI culture name and the Environment.OSVersion string as plain strings,
 * without keeping any state.
 */
using System;
using System.Globalization;
using System.Windows.Interop;

namespace SOLLEVO.InfoCollection.Analysis
{
	/// <summary>
	/// 操作系统信息
	/// </summary>
	internal static class OperateSystemAnalysis
	{
		static internal string GetOsLanguage()
		{
			return CultureInfo.InstalledUICulture.Name;
		}


		static internal string GetOsVersion()
		{
			return Environment.OSVersion.ToString();
		}
	}
}
