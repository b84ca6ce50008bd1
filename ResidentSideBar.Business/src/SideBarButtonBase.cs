/*
 * Base sidebar button model holding an id, a type, normal and pressed images, and the command run
 * on activation, with change notifications for bindings. JSON serialization is opt-out, so every
 * public property is written unless marked to be skipped.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Sytazo.Windows.Input;
using Newtonsoft.Json;
using ResidentSideBar.Api.Interface;
using ResidentSideBar.Util;

namespace ResidentSideBar.Business
{
    /// <summary>
    /// 侧边栏按钮
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class SideBarButtonBase : PropertyChangeNotification, ISideBarButtonBase
    {
        //按钮Id
        public string ButtonId { get; set; }

        //按钮类型
        public ButtonType ButtonType { get; set; }

        //常规图标
        private ImageSource _normalImage;

        //按下时的图标
        private ImageSource _pressImage;

        public ImageSource NormalImage
        {
            get { return _normalImage; }
            // Unlike Executor, the image setters raise a change even when the same image is
            // assigned again.
            set
            {
                _normalImage = value;
                RaisePropertyChanged(nameof(NormalImage));
            }
        }

        public ImageSource PressImage
        {
            get { return _pressImage; }
            set
            {
                _pressImage = value;
                RaisePropertyChanged(nameof(PressImage));
            }
        }

        /// <summary>
        /// Starts as a command that does nothing, so a new button has a working command before one
        /// is assigned.
        /// </summary>
        private ICommand _executor = new DelegateCommand<FrameworkElement>(s => { });

        public ICommand Executor
        {
            get { return _executor; }
            set
            {
                if (Equals(_executor, value))
                {
                    return;
                }

                _executor = value;
                RaisePropertyChanged(nameof(Executor));
            }
        }
    }
}
