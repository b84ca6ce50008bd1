/*
 * Gives the machine-wide application data folder and the service's log folder beneath it.
 */
using System;
using System.IO;

namespace NetworkService
{
    public static class PathUtil
    {
        public static string ProgramDataFolder => Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        public static string LogPath => Path.Combine(ProgramDataFolder, "NetworkService", "Log");
    }
}
