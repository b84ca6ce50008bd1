/*
 * A window holding a slip button and a tips control whose visibility callers switch: ShowTips and
 * CloseTips act on both, and the other pair acts on the button alone. Collapsed removes an element
 * from layout rather than only hiding it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SideSlipService;
/// <summary>
/// TipsWindow.xaml
/// </summary>
public partial class TipsWindow : Window
{
    public TipsWindow()
    {
        InitializeComponent();
        Loaded += TipsWindow_Loaded;
    }

    private void TipsWindow_Loaded(object sender, RoutedEventArgs e)
    {
        // This is deferred to Loaded, after the window's handle exists.
        this.HideInTaskView();
    }

    public void ShowTips()
    {
        SlipButton.Visibility = Visibility.Visible;
        TipsControl.Visibility = Visibility.Visible;
    }

    public void CloseTips()
    {
        SlipButton.Visibility = Visibility.Collapsed;
        TipsControl.Visibility = Visibility.Collapsed;
    }

    public void ShowSlipButton()
    {
        SlipButton.Visibility = Visibility.Visible;
    }

    public void CloseSlipButton()
    {
        SlipButton.Visibility = Visibility.Collapsed;
    }
}
