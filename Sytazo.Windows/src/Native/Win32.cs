using System;
using System.Runtime.InteropServices;

namespace Sytazo.Windows.Native.Win32
{
    /// <summary>
    /// 虚拟键码（名字即快捷键字符串里的写法，如 "Control+Menu+X"）
    /// </summary>
    public enum VirtualKey : ushort
    {
        None = 0,
        Back = 0x08,
        Tab = 0x09,
        Enter = 0x0D,
        Shift = 0x10,
        Control = 0x11,
        /// <summary>
        /// Menu and Alt share 0x12, so either name parses to the same key in a shortcut string.
        /// ToString on that value may return either name.
        /// </summary>
        Menu = 0x12,
        Alt = 0x12,
        Pause = 0x13,
        CapitalLock = 0x14,
        Escape = 0x1B,
        Space = 0x20,
        PageUp = 0x21,
        PageDown = 0x22,
        End = 0x23,
        Home = 0x24,
        Left = 0x25,
        Up = 0x26,
        Right = 0x27,
        Down = 0x28,
        Snapshot = 0x2C,
        Insert = 0x2D,
        Delete = 0x2E,
        /// <summary>
        /// Unassigned members count up from the one before: Number0 to Number9 are 0x30 to 0x39, A
        /// to Z are 0x41 to 0x5A, and F1 to F12 are 0x70 to 0x7B.
        /// </summary>
        Number0 = 0x30, Number1, Number2, Number3, Number4, Number5, Number6, Number7, Number8, Number9,
        A = 0x41, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftWindows = 0x5B,
        RightWindows = 0x5C,
        Application = 0x5D,
        NumberPad0 = 0x60, NumberPad1, NumberPad2, NumberPad3, NumberPad4, NumberPad5, NumberPad6, NumberPad7, NumberPad8, NumberPad9,
        Multiply = 0x6A,
        Add = 0x6B,
        Subtract = 0x6D,
        Decimal = 0x6E,
        Divide = 0x6F,
        F1 = 0x70, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift = 0xA0,
        RightShift = 0xA1,
        LeftControl = 0xA2,
        RightControl = 0xA3,
        LeftMenu = 0xA4,
        RightMenu = 0xA5
    }

    /// <summary>
    /// Win32 INPUT 结构（只用键盘部分；联合体按最大的 MOUSEINPUT 留足大小）
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Input
    {
        private const uint InputKeyboard = 1;
        private const uint KeyEventKeyUp = 0x0002;

        /// <summary>
        /// The field order and sizes mirror the Win32 INPUT structure; the Keyboard field stands in
        /// for the union.
        /// </summary>
        public uint Type;
        public KeyboardInput Keyboard;

        public static void InitKeyboardInput(ref Input input, VirtualKey key, bool keyUp)
        {
            input.Type = InputKeyboard;
            // The scan code stays 0 and only the key-up flag may be set, so the key is identified
            // by its virtual key code alone.
            input.Keyboard = new KeyboardInput { VirtualKey = (ushort)key, Flags = keyUp ? KeyEventKeyUp : 0 };
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct KeyboardInput
    {
        public ushort VirtualKey;
        public ushort ScanCode;
        public uint Flags;
        public uint Time;
        public IntPtr ExtraInfo;

        // MOUSEINPUT 比 KEYBDINPUT 多 8 个字节
        private uint _padding1;
        private uint _padding2;
    }

    public static class User32
    {
        /// <summary>
        /// Returns how many inputs were inserted. When that is fewer than inputCount,
        /// Marshal.GetLastWin32Error gives the reason.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint SendInput(uint inputCount, Input[] inputs, int size);
    }
}
