namespace ResidentSideBar.Api.Interface
{
    /// <summary>
    /// 一个场景栏
    /// </summary>
    public interface ISceneBarMode
    {
    }

    /// <summary>
    /// 侧边栏上的一个按钮
    /// </summary>
    public interface ISideBarButtonBase
    {
    }
}
