namespace ResidentSideBar.UI.SideSlipBar
{
    /// <summary>
    /// 小工具按钮
    /// </summary>
    internal class ToolButton : DisplayButtonInfo
    {
    }
}
