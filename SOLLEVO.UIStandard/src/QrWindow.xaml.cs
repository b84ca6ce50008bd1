/*
 * Shows a QR image in a modal window as wide as the primary screen, which closes on mouse up,
 * stylus up or loss of activation. The static field holds the open window, so IsShowing reports
 * whether one is up.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace SOLLEVO.UIStandard
{
    /// <summary>
    /// QRWindow.xaml 的交互逻辑
    /// </summary>
    public partial class QrWindow
    {
        private static QrWindow _instance;

        public static bool IsShowing => _instance != null;

        public static void ShowWindow(ImageSource imageSource, Window owner)
        {
            _instance = new QrWindow(imageSource, owner);
            _instance.ShowDialog();
            // Reached only after ShowDialog returns, once the window has closed.
            _instance = null;
        }

        private QrWindow(ImageSource imageSource, Window owner = null)
        {
            InitializeComponent();
            if (owner != null)
            {
                Owner = owner;
            }

            QrImage.Source = imageSource;
            QrGrid.Width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            //触屏抬起事件
            StylusUp += OnStylusUp;
            //mouse up事件，点击窗口关闭
            MouseUp += QrWindow_MouseUp;
            Deactivated += OnDeactivated;
        }

        private void QrWindow_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Unhooked first so that a deactivation arriving during closing cannot call Close a
            // second time.
            Deactivated -= OnDeactivated;
            Close();
        }

        private void OnDeactivated(object sender, System.EventArgs eventArgs)
        {
            StylusUp -= OnStylusUp;
            // The input handlers are removed before closing for the same reason.
            MouseUp -= QrWindow_MouseUp;
            Close();
        }

        private void OnStylusUp(object sender, StylusEventArgs stylusEventArgs)
        {
            Deactivated -= OnDeactivated;
            Close();
        }
    }
}
