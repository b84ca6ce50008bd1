using SOLLEVO.InfoCollection.Environments;
using System.Collections;
using System.Collections.Generic;

namespace SOLLEVO.InfoCollection
{
	/// <summary>
	/// 埋点接口，区分开通道
	/// </summary>
	public interface IInfoCollection
	{
		/// <summary>
		/// 埋点开关
		/// </summary>
		bool IsEnable { get; set; }
		/// <summary>
		/// 立即上报事件
		/// </summary>
		/// <param name="initInfo">埋点初始化信息</param>
		void ReportDataImmediate(CollectionInitInfo initInfo);
		/// <summary>
		/// 上报事件
		/// </summary>
		/// <param name="report">事件</param>
		void ReportEvent(CollectionInitInfo initInfo, params EventReport[] report);
		/// <summary>
		/// 上报异常
		/// </summary>
		/// <param name="ex">异常信息</param>
		void ReportError(CollectionInitInfo initInfo, ExceptionReport ex);
		/// <summary>
		/// 数据缓存起来
		/// </summary>
		void CacheData(CollectionInitInfo initInfo);

		/// <summary>
		/// 批量上报缓存的数据，应当在网络连接的时候进行上报
		/// </summary>
		void FlushCacheData(CollectionInitInfo initInfo);

		/// <summary>
		/// 获取埋点数据的缓存数据目录
		/// </summary>
		IList<string> GetCacheFolder(CollectionInitInfo initInfo);
	}
}
