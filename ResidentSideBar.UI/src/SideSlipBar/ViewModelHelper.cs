/*
 * Builds ItemInfo entries for side-bar apps from registry keys and supplies their icons.
 * GetQuickItemInfos walks the subkeys of a registry path, GetStrictItemInfo and GetLooseItemInfo
 * check the ItemInfo that GetItemInfo reads from one key, and GetImageSource or SvgToImageSource
 * turn an icon file into an ImageSource by way of a copy in the temp folder, falling back to the
 * IconDefault resource. GetSpecialQuickItemsInfo adds two locally built entries, recent tasks and
 * more apps, when the launcher entry is among the given items, and GetShowItemInfos removes items
 * by AppId.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Sytazo.IO;
using Sytazo.Mathematics;
using Sytazo.Windows.Input;
using Sytazo.Windows.Localization;
using Microsoft.Win32;
using ResidentSideBar.Api;
using ResidentSideBar.Business.Config;
using ResidentSideBar.Util;
using SharpVectors.Converters;
using SharpVectors.Renderers.Wpf;
using Path = System.IO.Path;

namespace ResidentSideBar.UI.SideSlipBar
{
    internal class ViewModelHelper
    {
        static ViewModelHelper()
        {
            // One shared reader, built once here with the neutral culture, converts every SVG
            // icon.
            var settings = new WpfDrawingSettings { CultureInfo = new WpfDrawingSettings().NeutralCultureInfo };
            FileSvgReader = new FileSvgReader(settings);
        }

        private static readonly FileSvgReader FileSvgReader;

        /// <summary>
        /// Fixed app id of the launcher entry that GetSpecialQuickItemsInfo looks for; the ids and
        /// priorities below are given to the two locally built items.
        /// </summary>
        private const string VelsatecDesktopAppId = "529d0828-86f5-4d50-b1f1-03f49230e299";
        private const string RecentTasksId = "4B5E6F69-13D5-4816-969B-2BC76FFA2A46";
        private const int RecentTasksPriority = 80;
        private const string MoreAppsId = "68A29B49-8009-437C-AE12-012A3D2BE773";
        private const int MoreAppsPriority = 0;

        #region 通用获取ItemInfo

        public static List<ItemInfo> GetQuickItemInfos(string regPath,
            RegistryHive registryHive = RegistryHive.LocalMachine)
        {
            var result = new List<ItemInfo>();
            if (string.IsNullOrEmpty(regPath))
            {
                return result;
            }
            var subKeyNames = RegistryHelper.GetSubKeyNames(regPath, registryHive);
            if (subKeyNames == null)
            {
                return result;
            }
            Sytazo.IO.Log.Info($"GetQuickItemInfos----{registryHive}----{subKeyNames.Length}");
            foreach (var appId in subKeyNames)
            {
                // Each subkey is read as its own entry, and keys that fail the strict check are
                // left out, so the list can be shorter than the subkey count.
                var itemInfo = GetStrictItemInfo(regPath + "\\" + appId, registryHive);
                if (itemInfo != null)
                {
                    result.Add(itemInfo);
                }
            }
            return result;
        }

        public static IEnumerable<ItemInfo> GetSpecialQuickItemsInfo(IEnumerable<ItemInfo> dependencies)
        {
            // The launcher's path and params are reused for the more-apps item; with no launcher
            // or an empty ExePath, no extra items are returned.
            var launcher = dependencies.FirstOrDefault(info => info.AppId == VelsatecDesktopAppId);
            var launcherPath = launcher?.ExePath;
            // A fixed suffix is appended to the launcher's Params; a null Params leaves just the
            // suffix.
            var launcherParam = launcher?.Params + " %7B%22showMoreAppsModal%22%3Atrue%7D";
            if (string.IsNullOrEmpty(launcherPath))
            {
                return new ItemInfo[] { };
            }
            return new[] { CreateRecentTasksItem(), CreateMoreAppsItem(launcherPath, launcherParam) };
        }

        public static List<ItemInfo> GetShowItemInfos(List<ItemInfo> itemInfos, List<string> filterIds)
        {
            if (itemInfos == null)
            {
                throw new ArgumentNullException("itemInfos");
            }
            var result = new List<ItemInfo>();
            foreach (var itemInfo in itemInfos)
            {
                // Order is kept and every item whose AppId appears in filterIds is dropped, so an
                // empty filter list returns all items.
                if (!filterIds.Contains(itemInfo.AppId))
                {
                    result.Add(itemInfo);
                }
            }
            return result;
        }

        public static ItemInfo GetStrictItemInfo(string regPath,
            RegistryHive registryHive = RegistryHive.LocalMachine)
        {
            if (string.IsNullOrEmpty(regPath))
            {
                return null;
            }
            // GetItemInfo never returns null, so only the fields are checked: appid, appName and
            // exePath must be set, and the exe must exist on disk.
            var itemInfo = GetItemInfo(regPath, registryHive);
            if (string.IsNullOrEmpty(itemInfo.AppId)
                || string.IsNullOrEmpty(itemInfo.AppName)
                || string.IsNullOrEmpty(itemInfo.ExePath)
                || !File.Exists(itemInfo.ExePath))
            {
                Log.Info("协议要求必须的字段不符合条件 appId | appName | exePath");
                return null;
            }
            return itemInfo;
        }

        public static ItemInfo GetLooseItemInfo(string regPath)
        {
            if (string.IsNullOrEmpty(regPath))
            {
                return null;
            }
            // Only the exe path is required, and the key is always read from LocalMachine.
            var itemInfo = GetItemInfo(regPath);
            if (string.IsNullOrEmpty(itemInfo.ExePath)
                || !File.Exists(itemInfo.ExePath))
            {
                Log.Info("协议要求必须的字段不符合条件 exePath");
                return null;
            }
            return itemInfo;
        }

        /// <summary>
        /// MachineRoot路径 设值默认INI/application/qucik/UI配置项
        /// </summary>
        public static ItemInfo GetItemInfo(string specificRegPath,
            RegistryHive registryHive = RegistryHive.LocalMachine)
        {
            // Reads every field of one key into a new ItemInfo; values are kept as Read returns
            // them, except eventId, which becomes empty instead of null, and the flags and
            // priority, which default to false and 0.
            var itemInfo = new ItemInfo();
            var appId = RegistryHelper.Read("appid", specificRegPath, registryHive);
            var appName = RegistryHelper.Read("appName", specificRegPath, registryHive);
            var exePath = RegistryHelper.Read("exePath", specificRegPath, registryHive);
            // The display name comes from a value named after the parent UI culture, e.g. "en" for
            // en-US; when the parent is zh-CHT the full culture name is used instead, and with no
            // such value default_lan is read.
            var culture = CultureInfo.CurrentUICulture.Parent.Name;
            if (culture.Equals("zh-CHT"))
            {
                culture = CultureInfo.CurrentUICulture.Name;
            }
            var displayName = RegistryHelper.Read(culture, specificRegPath, registryHive);
            if (string.IsNullOrEmpty(displayName))
            {
                displayName = RegistryHelper.Read("default_lan", specificRegPath, registryHive);
            }
            var eventId = RegistryHelper.Read("eventId", specificRegPath, registryHive) ?? string.Empty;
            var priorityText = RegistryHelper.Read("priority", specificRegPath, registryHive);
            byte priority;
            // Case-insensitive: "true" or "True" sets the flag, and any other or missing value
            // leaves it false.
            var isNeedPosition = ("TRUE".Equals(RegistryHelper.Read("isNeedPosition", specificRegPath, registryHive)?.ToUpper()));
            var isNew = ("TRUE".Equals(RegistryHelper.Read("isNew", specificRegPath, registryHive)?.ToUpper()));
            itemInfo.AppId = appId;
            itemInfo.AppName = appName;
            itemInfo.ExePath = exePath;
            itemInfo.Shortcut = RegistryHelper.Read("shortcut", specificRegPath, registryHive);
            itemInfo.Image = GetImageSource(specificRegPath, registryHive);
            itemInfo.Params = RegistryHelper.Read("params", specificRegPath, registryHive);
            // Text that is missing or not a whole number from 0 to 255 gives priority 0.
            itemInfo.Priority = byte.TryParse(priorityText, out priority) ? priority : (byte)0;
            itemInfo.DisplayName = displayName;
            itemInfo.IsNeedPosition = isNeedPosition;
            itemInfo.IsNew = isNew;
            itemInfo.EventId = eventId;
            return itemInfo;
        }

        /// <summary>
        /// Looks up the tool name for the current language, then under default_lan, and finally the
        /// text Lang holds under "widget".
        /// </summary>
        private string GetToolName(string key)
        {
            // 设置语言的工具名称
            var toolName = RegistryHelper.GetAppWidgetInfo(Lang.Current.Name, key);
            if (string.IsNullOrEmpty(toolName))
            {
                toolName = RegistryHelper.GetAppWidgetInfo("default_lan", key);
                if (string.IsNullOrEmpty(toolName))
                {
                    Lang.TryGet("widget", out toolName);
                }
            }
            return toolName;
        }

        /// <summary>
        /// GetSvgPath returns a temp copy, which SvgToImageSource copies again before converting;
        /// an empty path gives IconDefault.
        /// </summary>
        private ImageSource GetToolImage(string appManagerKey, string appName)
        {
            return SvgToImageSource(GetSvgPath(appManagerKey, appName));
        }

        /// <summary>
        /// Failures here fall back to the IconDefault resource.
        /// </summary>
        private static ImageSource GetImageSource(string specificRegPath, RegistryHive registryHive = RegistryHive.LocalMachine)
        {
            if (string.IsNullOrEmpty(specificRegPath))
            {
                return Application.Current.TryFindResource("IconDefault") as ImageSource;
            }
            var appName = RegistryHelper.Read("appName", specificRegPath, registryHive);
            var iconDir = RegistryHelper.Read("iconPath", specificRegPath, registryHive);
            if (string.IsNullOrEmpty(appName) || string.IsNullOrEmpty(iconDir))
            {
                Sytazo.IO.Log.Info("协议要求的 iconPath | appName 不合法, 采用默认图标");
                return Application.Current.TryFindResource("IconDefault") as ImageSource;
            }
            // The icon file name is appName plus a fixed suffix inside iconPath, and a PNG with
            // that name is preferred over the SVG.
            var pngFileName = Path.Combine(iconDir, appName + "_sideslipbar_normal.png"); //注册表写死的路径
            var svgFileName = Path.Combine(iconDir, appName + "_sideslipbar_normal.svg"); //注册表写死的路径
            ImageSource imageSource;
            if (!string.IsNullOrEmpty(pngFileName) && File.Exists(pngFileName))
            {
                //png直接拷贝
                var copyFile = Path.Combine(Service.Path.TempFolder, $"{ Guid.NewGuid():d}.png");
                try
                {
                    // The PNG is loaded from a uniquely named copy in the temp folder; a failed
                    // copy gives IconDefault.
                    File.Copy(pngFileName, copyFile);
                    imageSource = new BitmapImage(new Uri(copyFile, UriKind.RelativeOrAbsolute));
                }
                catch (Exception ex)
                {
                    Sytazo.IO.Log.Info("获取 png 格式图标出现异常 : " + ex.Message);
                    return Application.Current.TryFindResource("IconDefault") as ImageSource;
                }
            }
            else
            {
                // With no PNG present, the SVG goes through SvgToImageSource, which also handles a
                // missing file.
                return SvgToImageSource(svgFileName);
            }
            return imageSource;
        }

        private static ImageSource SvgToImageSource(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return Application.Current.TryFindResource("IconDefault") as ImageSource;
            }
            // Converted from a uniquely named temp copy; any error during copy or conversion is
            // logged and gives IconDefault.
            var copyFile = Path.Combine(Service.Path.TempFolder, $"{ Guid.NewGuid():d}.svg");
            try
            {
                File.Copy(filePath, copyFile);
                return SvgToDrawingImage(copyFile);
            }
            catch (Exception ex)
            {
                Log.Error($"添加小工具资源文件时出现异常:{ex}");
                return Application.Current.TryFindResource("IconDefault") as ImageSource;
            }
        }

        /// <summary>
        /// Returns the path of a temp copy of appName's SVG icon from the directory registered
        /// under IconPath, or an empty string when the directory or file is missing or the copy
        /// fails.
        /// </summary>
        private string GetSvgPath(string appManagerKey, string appName)
        {
            // 所有资源都是从appManager注册表中获取
            var path = RegistryHelper.GetAppWidgetInfo("IconPath", appManagerKey);
            if (Directory.Exists(path))
            {
                var fileName = appName + "_sideslipbar_normal.svg";
                var svgFullName = Path.Combine(path, fileName);
                if (File.Exists(svgFullName))
                {
                    var copyFile = Path.Combine(Service.Path.TempFolder, $"{ Guid.NewGuid():d}.svg");
                    try
                    {
                        File.Copy(svgFullName, copyFile);
                        return copyFile;
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"添加小工具复制资源文件时出现异常:{ex}");
                        return string.Empty;
                    }
                }
            }
            Log.Info(appManagerKey + "小工具资源文件不存在");
            return string.Empty;
        }

        /// <summary>
        /// Returns null when the file is missing or has no extension.
        /// </summary>
        private static DrawingImage SvgToDrawingImage(string filePath)
        {
            if (File.Exists(filePath) && !string.IsNullOrEmpty(Path.GetExtension(filePath)))
            {
                var drawingGroup = FileSvgReader.GetDrawingGroup(filePath);
                // While a group has exactly one child that is itself a DrawingGroup, it descends
                // into that child, so Group > Group > Group(3 drawings) yields the innermost
                // group; a single non-group child stops the loop.
                while (drawingGroup.Children.Count == 1)
                {
                    var childGroup = drawingGroup.Children[0] as DrawingGroup;
                    if (childGroup == null)
                    {
                        break;
                    }
                    drawingGroup = childGroup;
                }
                return new DrawingImage(drawingGroup);
            }
            Sytazo.IO.Log.Info(filePath + "图标资源不存在");
            return null;
        }

        #endregion

        #region 本地构建内置应用

        /// <summary>
        /// AppName doubles as the Lang key and as the resource key for the icon, and the direct
        /// cast gives null when the resource is missing; the command opens the window switcher.
        /// </summary>
        private static ItemInfo CreateRecentTasksItem()
        {
            const string appName = "AppRecent";
            return new ItemInfo
            {
                AppId = RecentTasksId,
                AppName = appName,
                DisplayName = Lang.Get(appName),
                Image = (ImageSource)Application.Current.TryFindResource(appName),
                Priority = RecentTasksPriority,
                Command = new DelegateCommand(WindowsUtils.ShowWindowSwitcher),
            };
        }

        /// <summary>
        /// Command shows the desktop only when launcherPath is empty; otherwise the item carries
        /// the launcher's ExePath and Params and no command.
        /// </summary>
        private static ItemInfo CreateMoreAppsItem(string launcherPath, string @params)
        {
            const string appName = "AppMore";
            return new ItemInfo
            {
                AppId = MoreAppsId,
                AppName = appName,
                DisplayName = Lang.Get(appName),
                Image = (ImageSource)Application.Current.TryFindResource(appName),
                ExePath = launcherPath,
                Command = string.IsNullOrEmpty(launcherPath) ? new DelegateCommand(WindowsUtils.ShowWindowDesktop) : null,
                Params = @params,
                Priority = MoreAppsPriority,
            };
        }

        #endregion
    }
}
