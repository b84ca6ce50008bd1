/*
 * Hosts a camera preview in a XAML control and hands out single snapshots as OpenCvSharp Mat
 * objects. StartCapture queues a routine on the UI dispatcher that releases any previous camera,
 * picks a color video source by device name, sets the preview resolution, starts a BGRA frame
 * reader and begins previewing in PreviewControl. The frame reader is used only to raise
 * FirstVideoFrameCame once, while AcquireLatestFrame pulls the current preview frame when asked.
 * _mediaCapture, _frameReader and _isPreviewing are shared by the start, release and
 * device-availability handlers, and a preview that fails to start with FileLoadException is
 * retried when exclusive control of the device becomes available.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Graphics.Display;
using Windows.Graphics.Imaging;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.MediaProperties;
using Windows.Storage.Streams;
using Windows.System.Display;
using Windows.UI.Core;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media.Imaging;
using Sytazo.IO;
using OpenCvSharp;

namespace LuckyRandom.UWP
{
    /// <summary>
    /// 将媒体采集和渲染捕获抽象为一个内部类，以便于后续模块使用，一般情况下它将被放置在后台进行。
    /// </summary>
    public sealed partial class VideoCapture : UserControl, IDisposable
    {
        #region field variable
        /// <summary>
        /// The variable is the MediaCapture capature.
        /// </summary>
        private MediaCapture _mediaCapture;
        /// <summary>
        /// The variable is the DisplayRequest object.
        /// </summary>
        private DisplayRequest _displayRequest;
        /// <summary>
        /// The variable is the MediaFrameReader object.
        /// </summary>
        private MediaFrameReader _frameReader;
        /// <summary>
        /// The bool variable is for the whether capture device is preview , false is no.
        /// </summary>
        private bool _isPreviewing;
        /// <summary>
        /// 是否需要在首次捕获图像时有回调。 
        /// </summary>
        private bool _needNotifyFirstFrame;
        /// <summary>
        /// 是否需要读取数据，除明确指定要求读取图像数据时，才需要读取数据。
        /// </summary>
        private bool _needAcquire;

        /// <summary>
        /// 用来缓存最新的输出数据
        /// </summary>
        private SoftwareBitmap _currentBitmap;
        #endregion field variable
        #region constructor
        
        public VideoCapture()
        {
            this.InitializeComponent();
            // Each constructed control adds its own handler to the process-wide event, and the
            // release code does not remove it.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
        }

        private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Log.Info($"CurrentDomainOnUnhandledException, {e.IsTerminating}");
            // ExceptionObject is typed as object, so it is logged in detail only when it really is
            // an Exception.
            if (e.ExceptionObject is Exception ex)
            {
                Log.Error("CurrentDomainOnUnhandledException", ex);
            }
        }
        #endregion constructor
        /// <summary>
        /// 当对 <see cref="MediaCapture"/> 流媒体属性数据流进行切换后，将收到 <see cref="MediaCapture.CameraStreamStateChanged"/> 事件。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void MediaCaptureOnCameraStreamStateChanged(MediaCapture sender, object args)
        {
        }
        #region public method
        /// <summary>
        /// Observe FirstVideoFrameCame Event to know platform will not destroy object immediately after download page back.
        /// </summary>
        public event EventHandler FirstVideoFrameCame;

        /// <summary>
        /// Trigger StartPreviewFailed Event, then video calling be interrupt.
        /// </summary>
        public event EventHandler StartPreviewFailed;

        /// <summary>
        /// 尝试获取最新的帧数据
        /// </summary>
        public async Task<Mat> AcquireLatestFrame()
        {
            // The measured time covers the dispatcher hop, the preview frame request and the
            // conversion to Mat.
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            // The capture is used on the UI thread, so the snapshot is taken through the preview
            // control's dispatcher.
            var bitmap = await PreviewControl.Dispatcher.RunTaskAsync(async () =>
            {
                try
                {
                    Log.Info($"AcquireLatestFrame, ControlWidth: {PreviewControl.ActualWidth} ControlHeight: {PreviewControl.ActualHeight}"
                             + $"TransformerWidth: {LayoutTransformer.ActualWidth} TransformerHeight: {LayoutTransformer.ActualHeight}");
                    // The snapshot is the camera's current preview frame at the preview
                    // resolution: RenderTargetBitmap does not capture a CaptureElement's video.
                    var frame = await _mediaCapture.GetPreviewFrameAsync();
                    Log.Info("AcquireLatestFrame From Preview Succeed.");
                    return frame.SoftwareBitmap;
                }
                catch (Exception ex)
                {
                    Log.Error("AcquireLatestFrame Failed.", ex);
                }

                // A failed snapshot returns null, and the method then returns a null Mat instead of
                // throwing.
                return null;
            }, CoreDispatcherPriority.Normal);
            // A null bitmap from the dispatcher call gives a null Mat here, and the conversion is
            // skipped.
            var mat = bitmap?.SoftwareBitmap2Mat();
            stopwatch.Stop();
            Log.Info($"AcquireLatestFrame Succeed: {stopwatch.ElapsedMilliseconds}");
            return mat;
        }

        /// <summary>
        /// 开始视频预览
        /// </summary>
        /// <param name="deviceName">设备名称</param>
        public void StartCapture(string deviceName)
        {
            // Returns as soon as the start routine is queued, before the camera is open, so
            // callers learn the outcome only through FirstVideoFrameCame or StartPreviewFailed.
            StartPreviewAsync(deviceName);
        }

        /// <summary>
        /// 开启采集图像的工作
        /// </summary>
        /// <remarks>采集工作将以可能的最快速度进行工作，它将采集尽可能多的图像数据后交个模块使用，模块应当选择使用合适的时机</remarks>
        public void StartAcquireFrame()
        {
            // Only sets the flag; the capture itself keeps running either way.
            _needAcquire = true;
        }

        /// <summary>
        /// 关闭采集图像工作
        /// </summary>
        public void StopAcquireFrame()
        {
            _needAcquire = false;
        }

        public void Dispose()
        {
            // FreeResources is not awaited, so release finishes after its 100 ms delay, after
            // Dispose has returned.
            FreeResources();
        }
        #endregion public method

        /// <summary>
        /// 释放内部资源
        /// </summary> 
        private async Task FreeResources()
        {
            // Every release, including the one at the start of each preview start, waits 100 ms
            // before touching the capture objects.
            await Task.Delay(100);

            if (_mediaCapture != null)
            {
                try
                {
                    // Unhooked first so no stream state callback reaches a capture that is being
                    // torn down.
                    _mediaCapture.CameraStreamStateChanged -= MediaCaptureOnCameraStreamStateChanged;
                    if (_displayRequest != null)
                    {
                        _displayRequest = null;
                    }

                    if (_frameReader != null)
                    {
                        // The reader was created from _mediaCapture, so it is detached and
                        // disposed before the capture object itself.
                        _frameReader.FrameArrived -= FrameReaderOnFrameArrived;
                        _frameReader.Dispose();
                        _frameReader = null;
                    }

                    _mediaCapture.Dispose();
                    _mediaCapture = null;
                }
                catch (Exception ex)
                {
                    // If a step throws, the remaining steps are skipped and the fields after it
                    // keep their old values.
                    Log.Error("Release MediaCapture Failed.", ex);
                }
            }
        }
        #region private method
        /// <summary>
        /// Start preview the captureDevice, and initialize relative object,variable, setting before preview .
        /// </summary>
        private void StartPreviewAsync(string deviceName = null)
        {
            Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
            {
                try
                {
                    // Releasing first lets a repeated StartCapture replace the earlier camera
                    // instead of opening a second one.
                    await FreeResources();

                    _mediaCapture = new MediaCapture();
                    _displayRequest = new DisplayRequest();
                    _mediaCapture.CameraStreamStateChanged += MediaCaptureOnCameraStreamStateChanged;

                    // Set before the reader starts so that its first arriving frame raises
                    // FirstVideoFrameCame.
                    _needNotifyFirstFrame = true;
                    var allGroups = await MediaFrameSourceGroup.FindAllAsync();
                    // Keeps only source groups that contain a color source, pairing each with its
                    // first color source info.
                    var list = allGroups.Select(g => new
                    {
                        Group = g,
                        SourceInfo = g.SourceInfos.FirstOrDefault(info => info.SourceKind == MediaFrameSourceKind.Color)
                    }).Where(g => g.SourceInfo != null).ToList();
                    // With no color camera, the lambda ends here: no preview is started and
                    // StartPreviewFailed is not raised.
                    if (list.Count == 0)
                    {
                        return;
                    }

                    // Falls back to the first group when no name is given or no device matches it;
                    // for example, a name matching neither of two cameras selects the first one.
                    var selected = !string.IsNullOrEmpty(deviceName) ? list.FirstOrDefault(s => s.SourceInfo.DeviceInformation.Name == deviceName) : list.FirstOrDefault();
                    if (selected == null)
                    {
                        selected = list.FirstOrDefault();
                    }
                    Log.Info("选择摄像头：" + selected.SourceInfo.DeviceInformation.Name);

                    var settings = new MediaCaptureInitializationSettings
                    {
                        SharingMode = MediaCaptureSharingMode.ExclusiveControl,
                        StreamingCaptureMode = StreamingCaptureMode.Video,
                        MemoryPreference = MediaCaptureMemoryPreference.Cpu,
                        VideoDeviceId = selected.Group.Id
                    };

                    // Exclusive control with CPU memory preference; initialization fails if
                    // another user already holds the device exclusively.
                    await _mediaCapture.InitializeAsync(settings);

                    IEnumerable<StreamPropertiesHelper> groupProperties = _mediaCapture.VideoDeviceController.GetAvailableMediaStreamProperties(MediaStreamType.VideoPreview).Select(x => new StreamPropertiesHelper(x)).ToList();
                    // Takes the first preview format whose width is 3840 or 1920 in the order the
                    // device reports them, otherwise the last listed format; with widths 640, 1280
                    // and 1920 it picks 1920.
                    var bestProperty =
                        groupProperties.FirstOrDefault(p => p.Width == 3840 || p.Width == 1920) ??
                        groupProperties.Last();
                    Log.Info($"选择分辨率：{bestProperty.Width} * {bestProperty.Height}");

                    await _mediaCapture.VideoDeviceController.SetMediaStreamPropertiesAsync(MediaStreamType.VideoPreview, bestProperty.EncodingProperties);

                    // The indexer is keyed by the id of the color source chosen above, so the
                    // reader reads the same camera.
                    var frameSource = _mediaCapture.FrameSources[selected.SourceInfo.Id];
                    if (frameSource != null)
                    {
                        // The frame reader only drives the first-frame notification; snapshots
                        // come from the preview frame, not from these frames.
                        _frameReader = await _mediaCapture.CreateFrameReaderAsync(frameSource, MediaEncodingSubtypes.Bgra8);
                        _frameReader.FrameArrived += FrameReaderOnFrameArrived;
                        await _frameReader.StartAsync();
                    }
                    // Keeps the screen from turning off while the camera is in use.
                    _displayRequest.RequestActive();
                    DisplayInformation.AutoRotationPreferences = DisplayOrientations.Landscape;

                    Log.Info("准备开启摄像头预览！");
                }
                catch (UnauthorizedAccessException ex)     // 不具有摄像头相关权限
                {
                    Log.Error("MediaCapture Failed", ex);
                    // Missing camera permission ends the routine here, so the preview start below
                    // is never attempted.
                    return;
                }
                catch (Exception ex)
                {
                    // Other failures are only logged and the preview start below still runs; if it
                    // throws, StartPreviewFailed is raised.
                    Log.Error("MediaCapture Failed", ex);
                }

                try
                {
                    PreviewControl.Source = _mediaCapture;
                    await _mediaCapture.StartPreviewAsync();
                    // Set only after StartPreviewAsync succeeds; the exclusive-control handler
                    // relies on it to decide whether to restart.
                    _isPreviewing = true;

                    Log.Info("开启摄像头预览成功！");
                    // Resets the brightness to the device's default; TrySetValue returns false
                    // instead of throwing when the value cannot be set.
                    var reset = _mediaCapture.VideoDeviceController.Brightness.TrySetValue(_mediaCapture.VideoDeviceController.Brightness.Capabilities.Default);
                    Log.Info($"Reset Camera Brightness {reset}");
                }
                catch (FileLoadException ex)
                {
                    _isPreviewing = false;
                    // This path neither raises StartPreviewFailed nor retries now; it waits for
                    // the device's exclusive-control status to change.
                    _mediaCapture.CaptureDeviceExclusiveControlStatusChanged += MediaCapture_CaptureDeviceExclusiveControlStatusChanged;
                    Log.Error("StartPreviewAsync Failed.", ex);
                }
                catch (Exception ex)
                {
                    StartPreviewFailed?.Invoke(this, EventArgs.Empty);
                    Log.Error("StartPreviewAsync Failed.", ex);
                }
            });
        }

        /// <summary>
        /// FirstVideoFrameCame is raised on the thread that delivers FrameArrived, not through the
        /// dispatcher.
        /// </summary>
        private void FrameReaderOnFrameArrived(MediaFrameReader sender, MediaFrameArrivedEventArgs args)
        {
            // The flag is cleared before the event is raised, so later frames do nothing until the
            // next preview start sets it again.
            if (_needNotifyFirstFrame)
            {
                _needNotifyFirstFrame = false;
                FirstVideoFrameCame?.Invoke(this, EventArgs.Empty);
            }
        }

        private async void MediaCapture_CaptureDeviceExclusiveControlStatusChanged(MediaCapture sender, MediaCaptureDeviceExclusiveControlStatusChangedEventArgs args)
        {
            await Task.Delay(50);

            Log.Info($"MediaCapture_CaptureDeviceExclusiveControlStatusChanged {args.DeviceId} {args.Status}");
            // Only ExclusiveControlAvailable while not previewing triggers a restart;
            // SharedReadOnlyAvailable and every other status are only logged.
            if (args.Status != MediaCaptureDeviceExclusiveControlStatus.SharedReadOnlyAvailable)
            {
                if (args.Status == MediaCaptureDeviceExclusiveControlStatus.ExclusiveControlAvailable && !_isPreviewing)
                {
                    // The restart passes no device name, so it selects the first color source
                    // group rather than the device requested earlier.
                    await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => { StartPreviewAsync(); });
                }
            }
        }
        #endregion private method
    }
}
