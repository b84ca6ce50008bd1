namespace ResidentSideBar.Api.Interface
{
    /// <summary>
    /// 应用程序信息
    /// </summary>
    public interface IAppInfo
    {
    }
}
