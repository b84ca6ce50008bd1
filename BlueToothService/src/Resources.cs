using System.Globalization;
using System.Resources;

namespace BlueToothService
{
    /// <summary>
    /// 程序内嵌的资源（Resources.resx）：打包进程序的库以名字中 "." 换成 "_" 存放，没有打包的库从程序目录加载
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// The base name must match this namespace plus the resx file name, or lookups will not
        /// find the resources.
        /// </summary>
        internal static ResourceManager ResourceManager { get; } = new ResourceManager("BlueToothService.Resources", typeof(Resources).Assembly);

        internal static CultureInfo Culture { get; set; }
    }
}
