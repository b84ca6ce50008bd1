/*
 * Modal message box: the constructor shows the given text in InfoText, and pressing the mouse on
 * the OK element closes the window so that ShowDialog returns.
 */
using System.Windows;
using System.Windows.Input;

namespace DesktopHalfScreen
{
    /// <summary>
    /// TipsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TipsWindow : Window
    {
        public TipsWindow(string info)
        {
            InitializeComponent();
            InfoText.Text = info;
        }

        private void OkButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
    }
}
