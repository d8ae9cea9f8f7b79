// Stand-in for the Alvotor.Win32.OpticalDrive.DiscID library (the drive software): tells a DVD from a Blu-ray by its folders.
using System.IO;

namespace Alvotor.Win32.OpticalDrive.DiscID
{
    public static class FusionIDv1
    {
        /// <summary>
        /// True when the drive holds a VIDEO_TS folder; false (never a throw) without a disc.
        /// </summary>
        public static bool IsDVD(string driveName)
        {
            return HasFolder(driveName, "VIDEO_TS");
        }

        /// <summary>
        /// True when the drive holds a BDMV folder; false (never a throw) without a disc.
        /// </summary>
        public static bool IsBD(string driveName)
        {
            return HasFolder(driveName, "BDMV");
        }

        private static bool HasFolder(string driveName, string folder)
        {
            try
            {
                return !string.IsNullOrEmpty(driveName) && Directory.Exists(Path.Combine(driveName, folder));
            }
            catch
            {
                return false;
            }
        }
    }
}
