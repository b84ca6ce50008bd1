/*
 * A zero-size window that is never shown receives WM_INPUT messages, wraps each report in
 * RawInputData and raises Input with it. RawInputWrapper registers the touchscreen against this
 * window's handle.
 */
using Sytazo.IO;
using System;
using System.Windows.Forms;
using Linearstar.Windows.RawInput;
using Linearstar.Windows.RawInput.Native;
#pragma warning disable CS8604 // 引用类型参数可能为 null。

namespace ResidentSideBar.Util.ScreenInput
{
    internal sealed class RawInputReceiverWindow : NativeWindow
    {
        private const int WS_BORDER = 0x00800000;
        private const int WM_INPUT = 0x00FF;

        public event EventHandler<RawInputEventArgs>? Input;

        public RawInputReceiverWindow()
        {
            CreateHandle(new CreateParams
            {
                X = 0,
                Y = 0,
                Width = 0,
                Height = 0,
                Style = WS_BORDER
            });
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_INPUT)
            {
                try
                {
                    // LParam carries the raw input handle. A read failure or a handler failure is
                    // logged here, so it never escapes the window procedure.
                    RawInputData data = RawInputData.FromHandle(m.LParam);
                    Input?.Invoke(this, new RawInputEventArgs(data));
                }
                catch (Exception e)
                {
                    Log.Error($"[WndProc]Exception:{e}");
                }
            }
            // This runs for every message, WM_INPUT included, so default processing still takes
            // place.
            base.WndProc(ref m);
        }
    }

    internal class RawInputEventArgs : EventArgs
    {
        public RawInputEventArgs(RawInputData data)
        {
            Data = data;
        }

        public RawInputData Data { get; }
    }
}
