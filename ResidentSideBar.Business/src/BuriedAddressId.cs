/*
 * Holds one static id copied from the collection init info; it stays null until InitVelsaTecId
 * runs, and every later call overwrites it.
 */
namespace ResidentSideBar.Business
{
    /// <summary>
    /// 埋点地址的Id
    /// </summary>
    public class BuriedAddressId
    {
        /// <summary>
        /// 预装应用入口Id
        /// </summary>
        public static string VelsaTecId { get; private set; }

        /// <summary>
        /// 初始化预装应用入口Id
        /// </summary>
        public static void InitVelsaTecId(SOLLEVO.InfoCollection.CollectionInitInfo initInfo)
        {
            VelsaTecId = initInfo.CollectionInfoId;
        }
    }
}
