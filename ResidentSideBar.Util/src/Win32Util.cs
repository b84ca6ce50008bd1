using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ResidentSideBar.Util
{
    /// <summary>
    /// user32 的窗口消息、按键和热键函数
    /// </summary>
    public static class Win32Util
    {
        /// <summary>
        /// These are virtual-key codes and the key-up flag for keybd_event.
        /// </summary>
        public const byte VK_TAB = 0x09;
        public const byte VK_D = 0x44;
        public const byte VK_LWIN = 0x5B;
        public const uint KEYEVENTF_KEYUP = 0x0002;

        public enum ChangeFilterAction : uint
        {
            MsgfltReset = 0,
            MsgfltAllow = 1,
            MsgfltDisallow = 2
        }

        /// <summary>
        /// CbSize must be set to the struct size (8 bytes) before it is passed to
        /// ChangeWindowMessageFilterEx.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ChangeFilterStruct
        {
            public uint CbSize;
            public uint ExtStatus;
        }

        /// <summary>
        /// These values match the MOD_* flags RegisterHotKey expects, and they can be combined.
        /// </summary>
        [Flags]
        public enum ModifierKeys : uint
        {
            None = 0,
            Alt = 1,
            Control = 2,
            Shift = 4,
            Windows = 8
        }

        /// <summary>
        /// The same string yields the same message id in every process, which lets processes agree
        /// on a message.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern uint RegisterWindowMessage(string message);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool ChangeWindowMessageFilterEx(IntPtr hWnd, uint message, ChangeFilterAction action, ref ChangeFilterStruct changeFilter);

        [DllImport("user32.dll")]
        public static extern void keybd_event(byte virtualKey, byte scanCode, uint flags, uint extraInfo);

        /// <summary>
        /// The high bit set means the key is down. The low bit is the toggle state, as for Caps
        /// Lock.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern short GetKeyState(Keys key);

        /// <summary>
        /// Registration fails if the combination is already taken. SetLastError lets
        /// Marshal.GetLastWin32Error give the reason.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, ModifierKeys modifiers, Keys key);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);
    }

    /// <summary>
    /// 系统界面的快捷操作
    /// </summary>
    public static class WindowsUtils
    {
        /// <summary>
        /// 任务视图（Win+Tab）
        /// </summary>
        public static void ShowWindowSwitcher() => SendWinKey(Win32Util.VK_TAB);

        /// <summary>
        /// 显示桌面（Win+D）
        /// </summary>
        public static void ShowWindowDesktop() => SendWinKey(Win32Util.VK_D);

        /// <summary>
        /// Both keys are down before Win is released, so the system sees a Win+key chord. Every
        /// down has a matching up, so no key stays held.
        /// </summary>
        private static void SendWinKey(byte key)
        {
            Win32Util.keybd_event(Win32Util.VK_LWIN, 0, 0, 0);
            Win32Util.keybd_event(key, 0, 0, 0);
            Win32Util.keybd_event(Win32Util.VK_LWIN, 0, Win32Util.KEYEVENTF_KEYUP, 0);
            Win32Util.keybd_event(key, 0, Win32Util.KEYEVENTF_KEYUP, 0);
        }
    }
}
