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
        /// 发送快捷键，如 "Control+Menu+X"：先依次按下，再依次抬起；没有可识别的键或发送失败时返回 false
        /// </summary>
        public static bool TrySendShortCut(string shortcut)
        {
            if (string.IsNullOrEmpty(shortcut))
            {
                return false;
            }

            var keyDowns = new List<Input>();
            var keyUps = new List<Input>();
            foreach (var keyStr in shortcut.Split('+'))
            {
                if (Enum.TryParse<VirtualKey>(keyStr.Trim(), out var key))
                {
                    var keyDown = new Input();
                    var keyUp = new Input();
                    Input.InitKeyboardInput(ref keyDown, key, false);
                    Input.InitKeyboardInput(ref keyUp, key, true);
                    keyDowns.Add(keyDown);
                    keyUps.Add(keyUp);
                }
            }

            keyDowns.AddRange(keyUps);
            return keyDowns.Count != 0 && User32.SendInput((uint)keyDowns.Count, keyDowns.ToArray(), Marshal.SizeOf(typeof(Input))) != 0;
        }
    }
}
