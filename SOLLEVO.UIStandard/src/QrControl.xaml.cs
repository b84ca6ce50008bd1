/*
 * Shows a QR code for Url and turns clicks into events for its host. Setting Url regenerates the
 * image through a QR library, passes the resulting GDI+ bitmap through a GDI handle into a WPF
 * ImageSource, and assigns it to LoginQrImage. Clicking the image or the zoom button opens the
 * same image in the modal QrWindow, raising a start event before the window opens and an over
 * event after it closes. The retry and network buttons only forward their clicks to subscribers.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SytazoQrCode = Sytazo.QrCode;

namespace SOLLEVO.UIStandard
{
    /// <summary>
    /// QRcontrol.xaml 的交互逻辑
    /// </summary>
    public partial class QrControl
    {
        public static readonly DependencyProperty QrJobStateProperty =
            DependencyProperty.Register("QrJobState", typeof(JobState), typeof(QrControl),
                new PropertyMetadata(JobState.Loading));

        /// <summary>
        /// The callback runs only when the value changes, so the empty default produces no image
        /// until Url is first set to another value.
        /// </summary>
        public static readonly DependencyProperty UrlProperty =
            DependencyProperty.Register("Url", typeof(string), typeof(QrControl), new PropertyMetadata("", OnUrlChanged));

        public static readonly DependencyProperty QrTipsProperty =
            DependencyProperty.Register("QrTips", typeof(string), typeof(QrControl), new PropertyMetadata(""));


        public static readonly DependencyProperty NetSetTipsProperty =
            DependencyProperty.Register("NetSetTips", typeof(string), typeof(QrControl), new PropertyMetadata(""));

        public static readonly DependencyProperty RetryTipsProperty =
            DependencyProperty.Register("RetryTips", typeof(string), typeof(QrControl), new PropertyMetadata(""));


        /// <summary>
        /// True only while the zoom window is open: it is set before ShowWindow, which blocks until
        /// the dialog closes, and cleared after that.
        /// </summary>
        public bool IsLoginZoomQrCodeWindowShowing;

        public QrControl()
        {
            InitializeComponent();
            // Set on the inner grid rather than on the control, so the grid's bindings resolve to
            // this control's properties while the control keeps the DataContext it inherits.
            QrMainGrid.DataContext = this;
        }

        public JobState QrJobState
        {
            get { return (JobState)GetValue(QrJobStateProperty); }
            set { SetValue(QrJobStateProperty, value); }
        }

        public string Url
        {
            get => (string)GetValue(UrlProperty);

            set
            {
                SetValue(UrlProperty, value);
            }
        }

        private static void OnUrlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Every way of setting Url (this setter, a binding, a style) regenerates the image.
            var control = (QrControl)d;
            // The image is replaced synchronously, on the thread that changed Url.
            control.LoginQrImage.Source = control.GenerateQrImageSource((string)e.NewValue);
        }

        public string QrTips
        {
            get { return (string)GetValue(QrTipsProperty); }
            set { SetValue(QrTipsProperty, value); }
        }
        
        public string NetSetTips
        {
            get { return (string)GetValue(NetSetTipsProperty); }
            set { SetValue(NetSetTipsProperty, value); }
        }

        public string RetryTips
        {
            get { return (string)GetValue(RetryTipsProperty); }
            set { SetValue(RetryTipsProperty, value); }
        }

        #region 点击事件

        #region 放大二维码事件

        // 放大二维码
        public event EventHandler ZoomButtonStartClickEvent;

        // 放大二维码 窗口关闭
        public event EventHandler ZoomButtonOverClickEvent;

        /// <summary>
        /// 二维码点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoginQrImage_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            IsLoginZoomQrCodeWindowShowing = true;
            // Handlers run in this order: the start event, then the modal window until it closes,
            // then the over event.
            ZoomButtonStartClickEvent?.Invoke(sender, e);
            QrWindow.ShowWindow(LoginQrImage.Source, Application.Current.MainWindow);
            ZoomButtonOverClickEvent?.Invoke(sender, e);
            IsLoginZoomQrCodeWindowShowing = false;
        }

        private void ZoomButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Same sequence as clicking the image.
            IsLoginZoomQrCodeWindowShowing = true;
            ZoomButtonStartClickEvent?.Invoke(sender, e);
            QrWindow.ShowWindow(LoginQrImage.Source, Application.Current.MainWindow);
            ZoomButtonOverClickEvent?.Invoke(sender, e);
            IsLoginZoomQrCodeWindowShowing = false;
        }

        #endregion 放大二维码事件

        public ImageSource GenerateQrImageSource(string url)
        {
            System.Drawing.Bitmap bitmap;
            // Encodes with error correction level M and renders black on white with size argument
            // 20. The generator, QR data and renderer are disposed once the bitmap exists, and the
            // bitmap is disposed after conversion.
            using (var qrGenerator = new SytazoQrCode.QrCodeGenerator())
            using (var qrCode = qrGenerator.CreateQrCode(url, SytazoQrCode.QrCodeGenerator.ECCLevel.M))
            using (var qrGraphic = new SytazoQrCode.QrCode(qrCode))
                bitmap = qrGraphic.GetGraphic(20, System.Drawing.Color.Black, System.Drawing.Color.White);
            using (bitmap)
                return ChangeBitmapToImageSource(bitmap);
        }

        private ImageSource ChangeBitmapToImageSource(System.Drawing.Bitmap bitmap)
        {
            // GetHbitmap makes a GDI handle that the garbage collector does not free.
            // CreateBitmapSourceFromHBitmap copies its pixels, so the handle is deleted right
            // away.
            var hBitmap = bitmap.GetHbitmap();

            var wpfBitmap = Imaging.CreateBitmapSourceFromHBitmap(
                hBitmap, IntPtr.Zero, Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());

            if (!DeleteObject(hBitmap))
            {
                // The parameterless Win32Exception reads the last Win32 error, which SetLastError
                // on the import records.
                throw new System.ComponentModel.Win32Exception();
            }

            return wpfBitmap;
        }

        #endregion 点击事件

        #region 重试 设置网络

        // 重试按钮 点击
        public event EventHandler RetryBtnClicked;

        private void RetryBtn_OnClick(object sender, RoutedEventArgs e)
        {
            // Forwards the button as sender, together with the routed arguments.
            RetryBtnClicked?.Invoke(sender, e);
        }

        // 设置网络
        public event EventHandler SetNetBtnClicked;

        private void SetNetBtn_OnClick(object sender, RoutedEventArgs e)
        {
            SetNetBtnClicked?.Invoke(sender, e);
        }

        #endregion 重试 设置网络

        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern bool DeleteObject(IntPtr hObject);
    }
}
