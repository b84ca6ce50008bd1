using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Sytazo.IO;
using Sytazo.Windows.Native.Win32;

namespace ResidentSideBar.Util
{
    /// <summary>
    /// 启动其他程序
    /// </summary>
    public static class CommonSetup
    {
        /// <summary>
        /// 以参数启动指定路径的程序；文件不存在或启动失败时返回 false
        /// </summary>
        public static bool TryOpenProcessByPath(string path, string args)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return false;
            }

            try
            {
                Process.Start(new ProcessStartInfo(path, args ?? string.Empty) { WorkingDirectory = Path.GetDirectoryName(path) });
                return true;
            }
            catch (Exception e)
            {
                Log.Error($"启动 {path} 失败", e);
                return false;
            }
        }

        /// <summary>
        /// 启动 AppManager 里登记的应用：AppManager 给出它的注册名，SOFTWARE\SOLLEVO\&lt;注册名&gt; 给出路径
        /// </summary>
        public static bool TryToOpenProcess(string appName, string args)
        {
            var registryName = RegistryHelper.GetRegistryNameFromAppManager(appName);
            if (string.IsNullOrEmpty(registryName))
            {
                Log.Info($"AppManager 中没有 {appName}");
                return false;
            }

            return TryOpenProcessByPath(RegistryHelper.GetActualExePath(registryName), args);
        }

        /// <summary>
        /// 尝试使用快捷键启动
        /// </summary>
        /// <returns></returns>
        public static bool TrySendShortCut(string shortcut)
        {
            if (string.IsNullOrEmpty(shortcut))
            {
                return false;
            }

            Log.Info($"尝试通过快捷键{shortcut}启动");
            var keys = shortcut.Split('+');
            var keyDowns = new List<Input>();
            var keyUps = new List<Input>();
            foreach (var keyStr in keys)
            {
                // Parts that are not VirtualKey names are skipped; if none parse, the shortcut
                // counts as failed and the program is started instead.
                if (Enum.TryParse<VirtualKey>(keyStr, out var key))
                {
                    Log.Info($"获取到快捷键：{key}");
                    var keyDown = new Input();
                    var keyUp = new Input();
                    Input.InitKeyboardInput(ref keyDown, key, false);
                    Input.InitKeyboardInput(ref keyUp, key, true);
                    keyDowns.Add(keyDown);
                    keyUps.Add(keyUp);
                }
            }
            // All key-down events come before any key-up, so a shortcut like "Control+Alt+X" is
            // sent as a chord: presses in order, then releases in the same order.
            keyDowns.AddRange(keyUps);
            if (keyDowns.Count == 0)
            {
                return false;
            }
            var count = User32.SendInput((uint)keyDowns.Count, keyDowns.ToArray(), Marshal.SizeOf(typeof(Input)));
            // SendInput returns the number of events inserted; zero means input was blocked.
            if (count != 0)
            {
                Log.Info("快捷键发送成功");
                return true;
            }
            Log.Error("快捷键发送失败");
            return false;
        }
    }
}
