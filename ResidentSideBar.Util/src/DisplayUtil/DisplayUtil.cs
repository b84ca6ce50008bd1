using System;
using System.Runtime.InteropServices;

namespace ResidentSideBar.Util.DisplayUtil
{
    public static class DisplayEnumUtil
    {
        /// <summary>
        /// 显示拓扑：仅内屏、复制、扩展、仅外屏
        /// </summary>
        public enum DISPLAYCONFIG_TOPOLOGY_ID : uint
        {
            /// <summary>
            /// TypeNone is not a system topology. DisplayStatus returns it when either query fails.
            /// </summary>
            TypeNone = 0,
            TypeInternal = 0x1,
            TypeClone = 0x2,
            TypeExtend = 0x4,
            TypeExternal = 0x8
        }
    }

    /// <summary>
    /// 当前的显示拓扑（读：QueryDisplayConfig，写：SetDisplayConfig）
    /// </summary>
    public static class DisplayUtil
    {
        private const uint QdcDatabaseCurrent = 0x4;

        public static DisplayEnumUtil.DISPLAYCONFIG_TOPOLOGY_ID DisplayStatus
        {
            get
            {
                // A nonzero result means the buffer sizes could not be read.
                if (GetDisplayConfigBufferSizes(QdcDatabaseCurrent, out var pathCount, out var modeCount) != 0)
                {
                    return DisplayEnumUtil.DISPLAYCONFIG_TOPOLOGY_ID.TypeNone;
                }

                // DISPLAYCONFIG_PATH_INFO 72 字节，DISPLAYCONFIG_MODE_INFO 64 字节，只要拓扑，内容不解析
                var paths = Marshal.AllocHGlobal((int)pathCount * 72);
                // The buffers are sized from the reported counts. For example, 2 paths and 4 modes
                // give 144 and 256 bytes.
                var modes = Marshal.AllocHGlobal((int)modeCount * 64);
                try
                {
                    // The path and mode counts are passed by ref and may be updated. Any nonzero
                    // result also maps to TypeNone.
                    return QueryDisplayConfig(QdcDatabaseCurrent, ref pathCount, paths, ref modeCount, modes, out var topology) == 0
                        ? topology
                        : DisplayEnumUtil.DISPLAYCONFIG_TOPOLOGY_ID.TypeNone;
                }
                finally
                {
                    // The buffers are freed in finally, so a failed query does not leak them.
                    Marshal.FreeHGlobal(paths);
                    Marshal.FreeHGlobal(modes);
                }
            }
            // SDC_TOPOLOGY_* 与拓扑的取值相同，SDC_APPLY 立即生效
            set => SetDisplayConfig(0, IntPtr.Zero, 0, IntPtr.Zero, SdcApply | (uint)value);
        }

        private const uint SdcApply = 0x80;

        [DllImport("user32.dll")]
        private static extern int SetDisplayConfig(uint pathCount, IntPtr paths, uint modeCount, IntPtr modes, uint flags);

        [DllImport("user32.dll")]
        private static extern int GetDisplayConfigBufferSizes(uint flags, out uint pathCount, out uint modeCount);

        [DllImport("user32.dll")]
        private static extern int QueryDisplayConfig(uint flags, ref uint pathCount, IntPtr paths, ref uint modeCount, IntPtr modes,
            out DisplayEnumUtil.DISPLAYCONFIG_TOPOLOGY_ID topology);
    }
}
