using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ResidentSideBar.Util
{
    /// <summary>
    /// 属性变化通知的基类
    /// </summary>
    public abstract class PropertyChangeNotification : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in propertyName, so a setter can call RaisePropertyChanged() with
        /// no argument.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
