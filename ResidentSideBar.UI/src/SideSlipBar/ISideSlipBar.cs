namespace ResidentSideBar.UI.SideSlipBar
{
    public interface ISideSlipBar
    {

        /// <summary>
        /// 判断是否可以进行拖动
        /// </summary>
        /// <param name="sender">调用者</param>
        /// <returns>是则返回true，否则返回false</returns>
        bool CanMove(object sender);
    }
}
