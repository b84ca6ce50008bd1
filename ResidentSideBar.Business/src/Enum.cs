namespace ResidentSideBar.Business
{
    public enum ButtonState
    {
        /// <summary>
        /// Checked and UnChecked apply to switch buttons; Normal and Highlight to trigger buttons.
        /// </summary>
        Normal,
        Highlight,
        Checked,
        UnChecked
    }

    public enum Location
    {
        Left,
        Right
    }

    /// <summary>
    /// A trigger button fires Click once, while a switch button toggles between Check and Uncheck.
    /// </summary>
    public enum ButtonType
    {
        TriggerButton,
        SwitchButton
    }

    public enum Action
    {
        Click,
        Check,
        Uncheck
    }

    /// <summary>
    /// 投屏时，侧边栏操作类型
    /// </summary>
    public enum SideBarActionType
    {
        /// <summary>
        /// 创建场景
        /// </summary>
        CreatScene = 1,

        /// <summary>
        /// 销毁场景
        /// </summary>
        DestroyScene = 2,

        /// <summary>
        /// 锁定侧边栏
        /// </summary>
        LockSideBar = 3,

        /// <summary>
        /// 解锁侧边栏
        /// </summary>
        UnLockSideBar = 4,

        /// <summary>
        /// 添加外部全局按键
        /// </summary>
        AddGlobalButton = 5,

        /// <summary>
        /// 移除外部全局按键
        /// </summary>
        RemoveGlobalButton = 6,

        /// <summary>
        /// 隐藏侧边栏
        /// </summary>
        HideSideBarWindow = 7,

        /// <summary>
        /// 展示侧边栏
        /// </summary>
        ShowSideBarWindow = 8
    }
}
