/*
 * Side bar state: collapsed, or expanded on left or right.
 */
namespace ResidentSideBar.UI
{
    /// <summary>
    /// 侧边栏状态
    /// </summary>
    public enum SideState : int
    {
        Shrink = 0,
        LeftExpand = 1,
        RightExpand = 2
    }
}
