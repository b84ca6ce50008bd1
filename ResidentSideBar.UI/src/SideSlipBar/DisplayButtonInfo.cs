using System.Windows.Input;
using System.Windows.Media;
using ResidentSideBar.Util;

namespace ResidentSideBar.UI.SideSlipBar
{
    /// <summary>
    /// 侧滑栏上显示的按钮信息：文字、图标和点击时执行的命令
    /// </summary>
    public class DisplayButtonInfo : PropertyChangeNotification
    {
        private string _text;
        private ImageSource _image;
        private bool _isNew;
        /// <summary>
        /// Buttons start enabled.
        /// </summary>
        private bool _isEnabled = true;

        /// <summary>
        /// Id, Priority and Executor do not raise PropertyChanged, so changing them after binding
        /// does not update the UI.
        /// </summary>
        public string Id { get; set; }

        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                // The notification fires even when the value is unchanged.
                RaisePropertyChanged();
            }
        }

        public ImageSource Image
        {
            get => _image;
            set
            {
                _image = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 是否新添加
        /// </summary>
        public bool IsNew
        {
            get => _isNew;
            set
            {
                _isNew = value;
                RaisePropertyChanged();
            }
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 优先级，越大越靠前
        /// </summary>
        public int Priority { get; set; }

        public ICommand Executor { get; set; }
    }
}
