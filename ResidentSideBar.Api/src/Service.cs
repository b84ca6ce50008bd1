using Sytazo;
using Sytazo.Composition;
using Sytazo.Windows;
using ResidentSideBar.Api.Interface;

namespace ResidentSideBar.Api
{
    public static class Service
    {
        /// <summary>
        /// Settable by the host; this class never assigns it, so it stays null until the host sets
        /// it.
        /// </summary>
        public static SingleInstanceApp SingleInstanceApp
        {
            get => (SingleInstanceApp)_singleInstanceApp;
            set => _singleInstanceApp = value;
        }

        /// <summary>
        /// Kept as object so that Service loads where WPF is absent (the console jobs under Mono);
        /// only code that reads SingleInstanceApp needs WPF.
        /// </summary>
        private static object _singleInstanceApp;
   
        /// <summary>
        /// 应用程序信息
        /// </summary>
        public static IAppInfo Info => Container.Current.Get<IAppInfo>();

        /// <summary>
        /// 应用程序路径信息
        /// </summary>
        public static IAppPath Path => Container.Current.Get<IAppPath>();

        /// <summary>
        /// 应用生命周期管理接口
        /// </summary>
        public static IAppLife AppLife => Container.Current.Get<IAppLife>();

        /// <summary>
        /// 局部效果
        /// </summary>
        public static ISessionManager SessionManager => Container.Current.Get<ISessionManager>();

        /// <summary>
        /// 全局效果
        /// </summary>
        public static IGlobalManager GlobalManager => Container.Current.Get<IGlobalManager>();

        /// <summary>
        /// 场景效果
        /// </summary>
        public static ISceneManager SceneManager => Container.Current.Get<ISceneManager>();

        /// <summary>
        /// Resolved the same way as the other managers.
        /// </summary>
        public static  IRegister RegisterOperation=> Container.Current.Get<IRegister>();

        /// <summary>
        /// Created once with the static class and never replaced, so every subscriber shares this
        /// single aggregator.
        /// </summary>
        public static EventAggregator EventAggregator { get; } = new EventAggregator();

    }
}
