/*
 * Lets the user drag the window with the left mouse button and close it by clicking the close
 * button or by a left press that lands inside it.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace DesktopCalendar
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // DragMove needs the left button held down, so moves without it are ignored.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var position = e.GetPosition(this.CloseButton);

            var target = this.CloseButton.InputHitTest(position) as UIElement;

            // Walks up the visual parents from the hit element, so a press on the close button or
            // any child inside it closes the window.
            while (target!=null)
            {
                if (target== this.CloseButton)
                {
                    Close();
                }
                target = VisualTreeHelper.GetParent(target) as UIElement;
            }
        }
    }
}
