/*
 * State of one scene bar: the scene and session it belongs to, its list of function buttons, and
 * expand and lock flags that raise change notifications for bound views.
 */
using System;
using System.Collections.ObjectModel;
using ResidentSideBar.Api.Interface;
using ResidentSideBar.Util;

namespace ResidentSideBar.Business
{
    [Serializable]
    public class SceneBarMode : PropertyChangeNotification, ISceneBarMode
    {
        //场景栏功能栏列表
        public ObservableCollection<SideBarButtonBase> FunctionSideBarButtons { get; set; } = new ObservableCollection<SideBarButtonBase>();
        /// <summary>
        /// A new bar starts collapsed and unlocked.
        /// </summary>
        private bool _isExpand = false;
        private bool _isUnLocked = true;
        public string SceneId { get; set; }
        public string SessionId { get; set; }
        //是否处于展开状态
        public bool IsExpand
        {
            get { return _isExpand; }
            set
            {
                // Setting the same value returns early so no change notification is raised; the
                // IsUnLocked setter follows the same rule.
                if (_isExpand == value)
                {
                    return;
                }

                _isExpand = value;
                this.RaisePropertyChanged(nameof(IsExpand));
            }
        }

        public bool IsUnLocked
        {
            get { return _isUnLocked; }
            set
            {
                if (_isUnLocked == value)
                {
                    return;
                }

                _isUnLocked = value;
                this.RaisePropertyChanged(nameof(IsUnLocked));
            }
        }
    }
}
