using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace ResidentSideBar.Business
{
    /// <summary>
    /// 进程操作类
    /// </summary>
    public class ProcessHelper
    {
        /// <summary>
        /// 判断指定ID对应进程是否存在
        /// </summary>
        /// <param name="pid">进程Id</param>
        /// <returns>true：存在，false：不存在</returns>
        public static bool IsProcessExist(int pid)
        {
            try
            {
                using (var process = Process.GetProcessById(pid))
                {
                    // Any failure, such as an unknown pid or denied access, counts as not existing.
                    return !process.HasExited;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 进程结束后进行的操作
        /// </summary>
        /// <param name="pid">进程Id</param>
        /// <param name="action">进程结束时执行的操作</param>
        public static void ExecuteWhenProcessExit(int pid, System.Action action)
        {
            Process p = null;
            var hasExited = true;

            try
            {
                p = Process.GetProcessById(pid);
                hasExited = p.HasExited;
            }
            catch (Exception)
            {
            }

            // 进程不存在
            if (hasExited)
            {
                // An already exited or unknown process, or one whose state may not be read (as in
                // IsProcessExist), runs the action at once on the calling thread.
                p?.Dispose();
                action?.Invoke();
                return;
            }

            // The continuation runs on a thread-pool thread, so the action must not assume the UI
            // thread.
            Task.Run(() => { p.WaitForExit(); }).ContinueWith(t =>
            {
                p.Dispose();
                action.Invoke();
            });
        }
    }
}
