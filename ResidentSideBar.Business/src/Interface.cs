/*
 * Declares IArgAction, which handles a list of string arguments and reports success as a bool, and
 * IControlHardware, which pairs async getters and setters for four on/off states and raises
 * Notify.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ResidentSideBar.Business
{
    public interface IArgAction
    {
        bool Execute(List<string> args);
    }

    public interface IControlHardware
    {
        Task<bool> GetEnergySaveState();
        Task SetEnergySaveState(bool state);

        Task<bool> GetReadingState();
        Task SetReadingState(bool state);

        Task<bool> GetEyeCareState();
        Task SetEyeCareState(bool state);

        Task<bool> GetAutoLightState();
        Task SetAutoLightState(bool state);

        event System.EventHandler<NotifyInfo> Notify;
    }
}
