using System;
using System.Collections.Generic;
using Sytazo.IO;
using ResidentSideBar.Api;

namespace ResidentSideBar.Business
{
    /// <summary>
    /// 注册/注销常驻栏小工具的指令（--register / --unregister），交给 IRegister
    /// </summary>
    public class RegisterAction : IArgAction
    {
        /// <summary>
        /// The caller's list is changed in place, and its first entry is removed.
        /// </summary>
        public bool Execute(List<string> args)
        {
            // Same list handling as OperateAction: the program path is removed in place.
            if (args.Count == 0)
            {
                return false;
            }
            // Entry 0 is the program path, so an empty list is not handled by this action.
            args.RemoveAt(0);

            if (!args.Contains("--register") && !args.Contains("--unregister"))
            {
                return false;
            }

            // A true return means the arguments were meant for this action, even when nothing was
            // registered.
            var cmd = new CommandLineArgs(args, true, "ResidentSideBar 5.1");
            if (Service.RegisterOperation == null)
            {
                Log.Info("没有 IRegister，不能注册小工具");
                return true;
            }

            if (cmd.IsRegister)
            {
                Service.RegisterOperation.CreateRegisterItem(new CreateRegisterMode
                {
                    Id = cmd.Id,
                    Title = cmd.Title,
                    Iconpath = cmd.IconPath,
                    Exepath = cmd.ExePath,
                    Params = string.Join(" ", cmd.Params),
                    IsNeedPosition = "TRUE".Equals(cmd.IsNeedPosition, StringComparison.OrdinalIgnoreCase),
                    IsNew = "TRUE".Equals(cmd.IsNew, StringComparison.OrdinalIgnoreCase)
                });
            }
            else if (cmd.IsUnRegister)
            {
                Service.RegisterOperation.DestroyRegisterItem(cmd.Id);
            }
            return true;
        }
    }
}
