namespace ResidentSideBar.UI.SideSlipBar
{
    /// <summary>
    /// 用于表示侧拉设置窗口中的页面。
    /// </summary>
    internal enum PageState:int
    {
        /// <summary>
        /// 第一个页面。
        /// </summary>
        PageOne=0,
        /// <summary>
        /// 第二个页面。
        /// </summary>
        PageTwo,
        /// <summary>
        /// 第三个页面。
        /// </summary>
        PageThree
    }
}
