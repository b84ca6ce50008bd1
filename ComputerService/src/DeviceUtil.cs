/*
 * Renames the local computer through the kernel32 call declared in Win32Util, setting the physical
 * DNS host name, and turns the outcome into a bool. A false return with a zero last error counts
 * as success. Any other false return, or any exception thrown by the call, yields false.
 */
using Sytazo.IO;
using System;
using System.Runtime.InteropServices;

namespace ComputerService
{
    public class DeviceUtil
    {
        /// <summary>
        /// 调用api设置名称，如果是在工作组中，可以立即生效
        /// 如果是在域环境中，只有设置系统设置中的工作组为其他，才会生效
        /// </summary>
        /// <param name="newName"></param>
        /// <returns></returns>
        public static bool SetComputerName(string newName)
        {
            // A blank or whitespace-only name throws here, outside the try, so the caller gets the
            // exception rather than false.
            if (string.IsNullOrWhiteSpace(newName))
                throw new ArgumentNullException("newName");

            try
            {
                var result = Win32Util.SetComputerNameEx(Win32Util.COMPUTER_NAME_FORMAT.ComputerNamePhysicalDnsHostname, newName);

                //sysprep后，这个方法会执行成功但返回false，ErrorCode返回为0
                //这个逻辑我们认为是正常的，所以需要判外
                if (!result)
                {
                    // The error the call itself set, saved by the runtime (SetLastError).
                    var error = Marshal.GetLastWin32Error();
                    if (error == 0)
                    {
                        Log.Info("虽然API接口返回了false，但是ErrorCode返回的是0，所以认为是正确的");

                        return true;
                    }

                    Log.Info(string.Format("Set Computer name \"{0}\" failed. The errorCode is {1}", newName, error));
                }

                return result;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
