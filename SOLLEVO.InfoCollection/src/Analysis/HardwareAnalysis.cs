/*
 * Gathers hardware facts about the local machine and returns each one as a display string. The
 * sources are network interfaces, GDI device capabilities of the desktop, the primary screen,
 * fixed drives and WMI queries. The methods share no state and can be called in any order. The
 * private gdi32 and user32 imports at the end support the two methods that query device
 * capabilities. Sizes are reduced with truncating or rounded arithmetic and given unit suffixes
 * such as "GB" or "inch". The WMI lookups fall back to "未知" when no value can be read.
 */
using SOLLEVO.InfoCollection.Environments;
using Microsoft.Win32.SafeHandles;
using System;
using System.Drawing;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Windows.Forms;
using SOLLEVO.InfoCollection.Utils;

namespace SOLLEVO.InfoCollection.Analysis
{
	/// <summary>
	/// 设备硬件信息
	/// </summary>
	internal static class HardwareAnalysis
	{
		/// <summary>
		/// 设备 MAC 地址
		/// </summary>
		static internal string GetDeviceMAC()
		{
			// Only the first interface reported as Up contributes, so if no interface is Up the
			// result stays empty.
			string mac = string.Empty;
			var cards = NetworkInterface.GetAllNetworkInterfaces();
			foreach (var item in cards)
			{
				if (item.OperationalStatus == OperationalStatus.Up)
				{
					mac += item.GetPhysicalAddress().ToString();
					break;
				}
			}
			return mac;
		}

		/// <summary>
		/// 屏幕尺寸
		/// </summary>
		static internal string GetPhysicalScreenSize()
		{
			var graphics = Graphics.FromHwnd(IntPtr.Zero);
			IntPtr hdc = graphics.GetHdc();
			// GetDeviceCaps reports physical size in millimetres, and dividing by 10 gives
			// centimetres: 527 mm by 296 mm become 52.7 and 29.6.
			var x = GetDeviceCaps(hdc, (int)DeviceCap.HORZSIZE) / 10.0;
			var y = GetDeviceCaps(hdc, (int)DeviceCap.VERTSIZE) / 10.0;
			graphics.ReleaseHdc(hdc);
			graphics.Dispose();
			// The diagonal in centimetres is divided by 2.54 and truncated: sqrt(52.7² + 29.6²) ≈
			// 60.4 cm, which is 23.8 inches and gives "23inch".
			return (int)(Math.Sqrt(x * x + y * y) / 2.54) + "inch";
		}

		/// <summary>
		/// 屏幕 DPI
		/// </summary>
		static internal string GetScreenDpi()
		{
			int LOGPIXELSX = 88;
			int LOGPIXELSY = 90;
			System.Drawing.Point p = new System.Drawing.Point();
			IntPtr desktop = GetDC(IntPtr.Zero);
			p.X = GetDeviceCaps(desktop, LOGPIXELSX);
			p.Y = GetDeviceCaps(desktop, LOGPIXELSY);
			ReleaseDC(IntPtr.Zero, desktop);
			return p.X.ToString();
		}

		/// <summary>
		/// 屏幕大小
		/// </summary>
		static internal string GetScreenResolution()
		{
			int height = Screen.PrimaryScreen.Bounds.Height; //屏幕垂直方向像素数(高度)
			int width = Screen.PrimaryScreen.Bounds.Width; //屏幕水平方向像素数(宽度)
			return width + "*" + height;
		}

		/// <summary>
		/// 硬盘空间
		/// </summary>
		static internal string GetHardDriveSize()
		{
			DriveInfo[] dis = DriveInfo.GetDrives();
			long totalSize = 0;
			foreach (DriveInfo s in dis)
			{
				// TotalSize throws on a drive that is not ready, so such drives are skipped, and
				// only fixed drives are counted.
				if (s.IsReady && s.DriveType == DriveType.Fixed)
				{
					totalSize += s.TotalSize;
				}
			}
			// Long division truncates at each step: 500,107,862,016 bytes gives "465GB".
			return totalSize / 1024 / 1024 / 1024 + "GB";
		}

		/// <summary>
		/// 内存大小
		/// </summary>
		static internal string GetRamSize()
		{
			double totalMemory = 0;
			ManagementClass cimobject = new ManagementClass("Win32_PhysicalMemory");
			ManagementObjectCollection moc = cimobject.GetInstances();
			foreach (ManagementObject mo in moc)
			{
				// Capacity is reduced to whole megabytes in long arithmetic, then to gigabytes as
				// a double rounded to one decimal place: 8589934592 becomes 8192, then 8.0.
				totalMemory += Math.Round(Int64.Parse(mo.Properties["Capacity"].Value.ToString()) / 1024 / 1024 / 1024.0, 1);
			}
			moc.Dispose();
			cimobject.Dispose();
			return totalMemory + "GB";
		}

		/// <summary>
		/// CPU信息
		/// </summary>
		static internal string GetCpuInfo()
		{
			using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Processor"))
			using (var processors = searcher.Get())
			{
				foreach (ManagementObject info in processors)
				{
					try
					{
						// This returns the first processor whose Name reads without throwing, and
						// a failed read moves on to the next one. ProcessorCount appends the
						// logical processor count.
						return info.GetPropertyValue("Name").ToString() + "," + Environment.ProcessorCount + "核";
					}
					catch { continue; }
				}
			}
			return "未知";
		}

		/// <summary>
		/// 显卡信息
		/// </summary>
		static internal string GetGraphicsCardInfo()
		{
			using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_DisplayConfiguration"))
			using (var configurations = searcher.Get())
			{
				foreach (ManagementObject info in configurations)
				{
					try
					{
						return info.GetPropertyValue("Description").ToString();
					}
					catch { continue; }
				}
			}
			return "未知";
		}
		[DllImport("gdi32.dll")]
		private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

		private enum DeviceCap
		{
			HORZSIZE = 4, //物理宽度
			VERTSIZE = 6, //物理高度
		}

		[DllImport("user32.dll")]
		static extern IntPtr GetDC(IntPtr hWnd); //获得dc
		[DllImport("user32.dll")]
		private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC); //释放dc
	}
}
