/*
 * Turns a swipe that starts at the bottom edge of the screen into a launcher for a list of apps
 * stored in the registry. Once the window has loaded, it is hidden from task switching and
 * subscribed to the shared GestureHelper's start and completion events. The two handlers share
 * _isStart and the start time and position: only an armed start lets a completion be judged. A
 * qualifying swipe reads every app entry from the registry and runs each one in turn.
 */
using Sytazo.IO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using Sytazo.Windows.Native.Win32;
using ResidentSideBar.Util;

namespace SideSlipService
{
	static class WindowExtension
	{
		[DllImport("user32.dll", EntryPoint = "GetWindowLong")]
		private static extern int GetWindowLong(IntPtr window, int index);
		[DllImport("user32.dll", EntryPoint = "SetWindowLong")]
		private static extern int SetWindowLong(IntPtr window, int index, int value);

		const int GWL_EXSTYLE = -20;
		const int WS_EX_NOACTIVATE = 0x08000000;
		const int WS_EX_TOOLWINDOW = 0x00000080;
		public static void HideInTaskView(this Window window)
		{
			// Until the native window exists the handle is zero, so the call re-runs itself on
			// SourceInitialized.
			if (GetHandle(window) == IntPtr.Zero)
			{
				window.SourceInitialized += (sender, args) => HideInTaskView(window);
			}
			else
			{
				window.ShowInTaskbar = false;

				var handle = GetHandle(window);
				var exStyle = GetWindowLong(handle, GWL_EXSTYLE);
				// OR-ing keeps the window's existing extended styles and adds only the tool-window
				// bit.
				exStyle |= WS_EX_TOOLWINDOW;
				SetWindowLong(handle, GWL_EXSTYLE, exStyle);
			}
		}

		/// <summary>
		/// Gives IntPtr.Zero for a null window or one without an HwndSource.
		/// </summary>
		private static IntPtr GetHandle(this Window window) => ((window == null) ? IntPtr.Zero : (PresentationSource.FromVisual(window) as System.Windows.Interop.HwndSource)?.Handle) ?? IntPtr.Zero;
	}

	/// <summary>
	/// MainWindow.xaml 的交互逻辑
	/// </summary>
	public partial class MainWindow : Window
	{
		private static readonly double MaxTapHeight = 15;
		private static readonly double MinHeightOpen = 270;
		private static readonly double MinSpeedOpen = 0.15;
		static readonly string RunsAppRegisterPath = @"SOFTWARE\WOW6432Node\SideSlipService\runs";

		public MainWindow()
		{
			InitializeComponent();
			Loaded += MainWindow_Loaded;
		}

		private void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
			this.HideInTaskView();
			GestureHelper.Instance.Starting += Gesture_Starting;
			GestureHelper.Instance.Completed += Gesture_Completed;
			GestureHelper.Instance.StartMonitor();
		}

		bool _isStart;
		DateTime _startTime;
		double _startX;
		double _startY;
		private void Gesture_Starting(object sender, GestureEventArgs e)
		{
			var point = ScreenHelper.ScreenToWindowPoint(e.Position);
			// Only starts within 15 units of the bottom edge arm the gesture. For example, with
			// WPFHeight 1080, Y = 1070 leaves 10 and arms it.
			if (ScreenHelper.WPFHeight - point.Y > MaxTapHeight) return;
			_isStart = true;
			_startTime = e.TimeStamp;
			_startY = point.Y;
			_startX = point.X;
		}

		private void Gesture_Completed(object sender, GestureEventArgs e)
		{
			if (!_isStart)
			{
				return;
			}
			// Disarming first means each start is judged at most once.
			_isStart = false;
			var point = ScreenHelper.ScreenToWindowPoint(e.Position);
			var height = Math.Abs(point.Y - _startY);
			var deltaTime = e.TimeStamp - _startTime;
			// Only vertical distance counts. For example, 200 units in 1000 ms is a speed of 0.2,
			// above 0.15, so the apps open. A 100-unit swipe over the same time gives 0.1 and
			// fails both tests.
			if (height > MinHeightOpen || height / deltaTime.TotalMilliseconds > MinSpeedOpen)
			{
				OpenApplication();
			}
			else
			{
				Log.Info("不符合打开的条件，将不打开。");
			}
		}

		private void OpenApplication()
		{
			var apps = GetAppModels();
			Log.Info($"[OpenApplication]apps length is {apps.Count}");
			foreach (var app in apps)
			{
				RunApp(app);
			}
		}

		private List<AppModel> GetAppModels()
		{
			var list = new List<AppModel>();
			using var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine,
				Microsoft.Win32.RegistryView.Registry32);
			using var subKey = baseKey.OpenSubKey(RunsAppRegisterPath);
			// A missing key yields an empty list, so nothing runs.
			if (subKey == null)
			{
				return list;
			}
			var names = subKey.GetSubKeyNames();
			foreach (var name in names)
			{
				// Each subkey name becomes the app name; "shortcut" is optional.
				using var appKey = subKey.OpenSubKey(name);
				var exePath = (string)appKey.GetValue("exePath");
				var paramsValue = (string)appKey.GetValue("params");
				var shortCutValue = appKey.GetValue("shortcut");
				var appModel = new AppModel(name, exePath, paramsValue);
				if(shortCutValue != null)
                {
					appModel.Shortcut = (string) shortCutValue;
                }
				list.Add(appModel);
			}
			return list;
		}

		/// <summary>
		/// 启动
		/// </summary>
		/// <param name="app"></param>
		private void RunApp(AppModel app)
        {
			// A shortcut that sends successfully replaces starting the process, and a failed one
			// falls back to it.
			if (!string.IsNullOrEmpty(app.Shortcut))
			{
				if (CommonSetup.TrySendShortCut(app.Shortcut))
				{
					return;
				}
				else
				{
					Log.Info("------SendShortCut Failed-------");
				}
			}
			try
			{
				Log.Poll("-----RunApp-----");
				var startInfo = new ProcessStartInfo()
				{
					Arguments = app.Arguments,
					FileName = app.ExePath
				};
				Process.Start(startInfo);
			}
			catch (Exception ex)
			{
				Log.Error($"[RunApp]Error: {ex}");
			}
        }
	}
}
