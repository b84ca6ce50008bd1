/*
 * A switch-type sidebar button that keeps an on/off checked state and tells listeners when that
 * state changes.
 */
using System;
using ResidentSideBar.Util;

namespace ResidentSideBar.Business
{
    public class DisplaySwitchBtnItem : SideBarButtonBase
    {
        public event EventHandler<bool> CheckedStateChanged;
        private bool _isChecked = false;

        public DisplaySwitchBtnItem()
        {
            ButtonType = ButtonType.SwitchButton;
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Assigning the current value returns early, so neither notification fires; a real
                // change raises PropertyChanged first, then CheckedStateChanged with the new
                // value.
                if (Equals(_isChecked, value))
                {
                    return;
                }

                _isChecked = value;
                RaisePropertyChanged(nameof(IsChecked));
                CheckedStateChanged?.Invoke(this, value);
            }
        }
    }
}
