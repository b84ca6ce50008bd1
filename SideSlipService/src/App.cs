using System;
using System.IO;
using System.Reflection;
using Sytazo.IO;
using ResidentSideBar.Util;
namespace SideSlipService
{
    public class App : System.Windows.Application
    {
        public App()
        {
            InitLog();
            LifeOrDeathService.LifeOrDeathByEnvironment();
        }

        private static void InitLog()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SideSlipService", "log");
            var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            var initInfo = new LogInitInfo()
            {
                LogFolder = folder,
                AppVersion = version
            };
            Log.Init(initInfo);
        }
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            this.StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);
        }

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main()
        {
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
