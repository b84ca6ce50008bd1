/*
 * Holds one item's settings as plain settable properties with no logic of its own: identifiers and
 * display text, a WPF image and command, an executable path with parameters, a priority and
 * several flags.
 */
using System.Windows.Input;
using System.Windows.Media;

namespace ResidentSideBar.Business.Config
{
    public class ItemInfo
    {
        public string AppId { get; set; }
        public string AppName { get; set; }
        public string IconPath { get; set; }

        /// <summary>
        /// Image and Command are WPF types, so this class depends on the WPF assemblies.
        /// </summary>
        public ImageSource Image { get; set; }
        public ICommand Command { get; set; }

        public string ExePath { get; set; }
        public string Params { get; set; }

        /// <summary>
        /// 优先级，小的优先
        /// </summary>
        public byte Priority { get; set; }
        public string DisplayName { get; set; }
        public bool IsNeedPosition { get; set; }
        public bool IsNew { get; set; }
        public string EventId { get; set; }
        public string Shortcut { get; set; }
    }
}
