/*
 * Starts the per-user single-instance side bar: sets up logging, clears the temp folder, and fills
 * the container with app life, paths and service managers. InitServices starts the server before
 * the UI and argument modules are initialised and the main window is created. Window and app
 * events drive AppLife, and on exit the server is stopped after the exit handlers run.
 */
using System;
using System.Reflection;
using System.Windows;
using Sytazo.Composition;
using Sytazo.IO;
using Sytazo.Windows;
using Sytazo.Windows.Localization;
using SOLLEVO.InfoCollection;
using SOLLEVO.WCF.Framework;
using ResidentSideBar.Api;
using ResidentSideBar.Api.Interface;
using ResidentSideBar.Business;
using ResidentSideBar.UI;
using ResidentSideBar.UI.Module;

namespace ResidentSideBar
{
    /// <summary>
    /// 侧边栏的启动：每个用户一个实例，再次启动时把命令行交给已运行的侧边栏
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// 侧边栏的服务名，客户端应用用它连接（ClientService.Start）
        /// </summary>
        public const string ServiceName = "com.sytazo.sollevo.sidebar";

        /// <summary>
        /// WPF windows require a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // 第二个实例在这里把命令行交给第一个实例后退出
            var app = new SingleInstanceApp("ResidentSideBar." + Environment.UserName);
            Service.SingleInstanceApp = app;

            var path = new AppPath();
            Log.Init(new LogInitInfo { LogFolder = path.LogFolder, AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString() });
            path.ClearTempFolder();
            var life = new AppLife();
            Container.Current.Set<IAppLife>(life);
            var server = InitServices(path);

            new UIModule().Initialize();
            new ArgsParsingModule().Initialize();

            var window = new MainWindow();
            // Ready is raised when the window has loaded, not when Run starts.
            window.Loaded += life.RaiseReady;
            window.Closing += life.RaiseClosing;
            app.Exit += (sender, e) =>
            {
                // Exit handlers run while the server still accepts calls; it is stopped right
                // after.
                life.RaiseExit(sender, e);
                server.Stop();
            };
            app.Run(window);
        }

        /// <summary>
        /// 把侧边栏的服务放进容器，并开始接受客户端应用的连接（不涉及界面）
        /// </summary>
        public static ServerService InitServices(IAppPath path)
        {
            Container.Current.Set(path);
            Container.Current.Set<IAppInfo>(new AppInfo());
            var server = new ServerService(ServiceName);
            var sessionManager = new SessionManager(server);
            Container.Current.Set<ISessionManager>(sessionManager);
            Container.Current.Set<IGlobalManager>(new GlobalManager(sessionManager));
            Container.Current.Set<ISceneManager>(new SceneManager());
            BuriedAddressId.InitVelsaTecId(CollectionInitInfoManager.GetInstance().GetDefaultCollectionInitInfo());
            Lang.Folder = path.LanguageFolder;
            // Start comes last, after every container entry and the language folder are set.
            server.Start();
            return server;
        }
    }
}
