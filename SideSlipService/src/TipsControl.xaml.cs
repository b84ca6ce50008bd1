/*
 * A user control exposing a TipsText dependency property whose default is null. It sets itself as
 * its own DataContext, so bindings without a source resolve against the control's properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace SideSlipService;
/// <summary>
/// TipsControl.xaml
/// </summary>
public partial class TipsControl : UserControl
{
    public static readonly DependencyProperty TipsTextProperty =
        DependencyProperty.Register(nameof(TipsText), typeof(string), typeof(TipsControl), new PropertyMetadata(null));

    public string TipsText
    {
        get { return (string)GetValue(TipsTextProperty); }
        set { SetValue(TipsTextProperty, value); }
    }

    public TipsControl()
    {
        InitializeComponent();
        DataContext = this;
    }
}
