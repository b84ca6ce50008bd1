/*
 * Turns raw touch input from RawInputWrapper into Starting, Moving and Completed events for one
 * touch at a time, with points moved onto the virtual desktop when there is more than one screen.
 * The raw handlers run on the input thread and update the capture state there. Each handler then
 * appends a continuation to the _events chain, so events are raised in arrival order away from
 * that thread. A touch down is ignored while another touch is captured. Otherwise its device id
 * becomes the captured id and, inside the queued task, the tracked id that later Moving and
 * Completed events are filtered by.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ResidentSideBar.Util.ScreenInput;

namespace SideSlipService
{
    public class GestureHelper
    {
        public static GestureHelper Instance = new GestureHelper();

        /// <summary>
        /// Both ids start at -1 and only TouchDown changes them: _captureId on the input thread,
        /// _touchId inside the queued task.
        /// </summary>
        int _touchId = -1;
        int _captureId = -1;
        bool _isCapture;
        Task _events = Task.CompletedTask;

        public event EventHandler<GestureEventArgs> Starting;
        public event EventHandler<GestureEventArgs> Moving;
        public event EventHandler<GestureEventArgs> Completed;

        public void StartMonitor()
        {
            RawInputWrapper.StartRawInputMonitor();

            // Removing before adding keeps one subscription per handler when StartMonitor is
            // called again, since removing a handler that was never added has no effect.
            RawInputWrapper.TouchDown -= RawInputWrapper_TouchDown;
            RawInputWrapper.TouchMoving -= RawInputWrapper_TouchMoving;
            RawInputWrapper.TouchUp -= RawInputWrapper_TouchUp;

            RawInputWrapper.TouchDown += RawInputWrapper_TouchDown;
            RawInputWrapper.TouchMoving += RawInputWrapper_TouchMoving;
            RawInputWrapper.TouchUp += RawInputWrapper_TouchUp;
        }

        /// <summary>
        /// Capture is cleared on the raw input thread right away when the captured touch goes up, so
        /// the next touch down can start a new gesture even before the queued event runs.
        /// </summary>
        void RawInputWrapper_TouchUp(object sender, RawInputTouchEventArgs e)
        {
            if (e.DeviceId == _captureId) _isCapture = false;

            // Events are raised on thread-pool tasks, one after another in the order they came in,
            // so subscribers run off the input thread and must marshal to the UI themselves.
            _events = _events.ContinueWith(t =>
            {
                if (e.DeviceId == _touchId)
                {
                    Completed?.Invoke(sender, GenerateGestureEventArgs(e));
                }
            });
        }

        void RawInputWrapper_TouchMoving(object sender, RawInputTouchEventArgs e)
        {
            if (e.DeviceId == _captureId) _isCapture = true;

            _events = _events.ContinueWith(t =>
            {
                if (e.DeviceId == _touchId)
                {
                    Moving?.Invoke(sender, GenerateGestureEventArgs(e));
                }
            });
        }

        void RawInputWrapper_TouchDown(object sender, RawInputTouchEventArgs e)
        {
            // Capture turns on only once the captured touch moves, so a second touch down that
            // comes before any move replaces the first touch as both the captured and the tracked
            // touch.
            if (_isCapture) return;
            _captureId = e.DeviceId;

            _events = _events.ContinueWith(t =>
            {
                // The tracked id is set inside the task, before the tasks of the events that
                // follow run.
                _touchId = e.DeviceId;
                Starting?.Invoke(sender, GenerateGestureEventArgs(e));
            });
        }

        public void StopMonitor()
        {
            Sytazo.IO.Log.Poll("StopMonitor...");

            RawInputWrapper.StopRawInputMonitor();
            RawInputWrapper.TouchDown -= RawInputWrapper_TouchDown;
            RawInputWrapper.TouchMoving -= RawInputWrapper_TouchMoving;
            RawInputWrapper.TouchUp -= RawInputWrapper_TouchUp;
        }

        GestureEventArgs GenerateGestureEventArgs(RawInputTouchEventArgs e)
        {
            // With one logical screen the raw point is passed through unchanged. That includes a
            // secondary screen placed at the primary's origin. Otherwise the point goes through
            // ConvertScreenPoint.
            return new GestureEventArgs(ScreenHelper.LogicScreenCount < 2 ? e.TouchPoint : ConvertScreenPoint(e), e.TimeStamp);
        }

        static Point ConvertScreenPoint(RawInputTouchEventArgs arg)
        {
            string monitorInstanceId = Screen.GetMonitorInstanceIdByHid(arg.HidDevice);
            // If no monitor can be matched to the touch device, the point is left as reported.
            if (string.IsNullOrEmpty(monitorInstanceId)) return arg.TouchPoint;
            if (System.Windows.Forms.Screen.AllScreens.Count() < 2 || Screen.IsPrimaryMonitor(monitorInstanceId))
            {
                return arg.TouchPoint;
            }
            var primaryDisplayerAdapterName = Screen.GetPrimaryDisplayerAdapterName();
            var botScreen =
                System.Windows.Forms.Screen.AllScreens.FirstOrDefault(
                    s => !s.DeviceName.Equals(primaryDisplayerAdapterName));
            if (botScreen == null)
            {
                return arg.TouchPoint;
            }
            // The point is shifted by the origin of the first screen whose device name differs
            // from the primary adapter name; for example, a screen at X=1920, Y=0 turns (100, 50)
            // into (2020, 50).
            return new Point(arg.TouchPoint.X + botScreen.Bounds.X,arg.TouchPoint.Y + botScreen.Bounds.Y);
        }
    }

    public class GestureEventArgs : EventArgs
    {
        public Point Position { get; set; }
        public DateTime TimeStamp { get; set; }

        public GestureEventArgs(Point point, DateTime time)
        {
            Position = point;
            TimeStamp = time;
        }
    }
}
