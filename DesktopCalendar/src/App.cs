/*
 * Defines the application class, which only passes a fixed key string to its base class
 * constructor.
 */
using System.Windows;

namespace DesktopCalendar
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Sytazo.Windows.SingleInstanceApp
    {
        public App() : base("DesktopCalendar_App_Startup")
        {
        }
    }
}
