namespace ResidentSideBar.Business
{
    /// <summary>
    /// Action-type names sent with --operate; the strings must match what other tools pass.
    /// </summary>
    public class Command
    {
        /// <summary>
        /// 小白板弹出快捷访问工具弹框
        /// </summary>
        public const string HideMark = "HideMark";

        /// <summary>
        /// 小白板收起快捷访问工具弹框
        /// </summary>
        public const string ShowMark = "ShowMark";

        /// <summary>
        /// 隐藏侧的边栏
        /// </summary>
        public const string HideSideBar = "HideSideBar";

        /// <summary>
        /// 显示侧边栏
        /// </summary>
        public const string ShowSideBar = "ShowSideBar";

        /// <summary>
        /// 侧边栏收起
        /// </summary>
        public const string CollapseSideBar = "CollapseSideBar";

        /// <summary>
        /// 侧边栏展开
        /// </summary>
        public const string ExpandSideBar = "ExpandSideBar";

        /// <summary>
        /// 展示快捷访问工具页签
        /// </summary>
        public const string ShowQuickAppTab = "ShowQuickAppTab";

        /// <summary>
        /// 隐藏快捷访问工具页签
        /// </summary>
        public const string HideQuickAppTab = "HideQuickAppTab";
    }
}
