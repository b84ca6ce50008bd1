using Windows.UI.Xaml.Controls;

namespace LuckyRandom.UWP
{
    /// <summary>
    /// 预览画面的容器：截图时渲染的是它在屏幕上显示的样子，而不是摄像头的原始帧
    /// </summary>
    public class LayoutTransformer : ContentControl
    {
    }
}
