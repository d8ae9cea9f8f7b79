// Stand-in for the EltaTo.AMS.ClientTools library: the folders where AMS client programs keep their data.
using System;
using System.IO;

namespace EltaTo.AMS.ClientTools
{
    public static class DataLocations
    {
        /// <summary>
        /// Folder name of the video import utility.
        /// </summary>
        public const string IMPORT_UTILITY = "VideoImportUtility2";

        /// <summary>
        /// The application's folder for all users (CommonApplicationData/AMS/application), created if missing.
        /// </summary>
        public static DirectoryInfo Common(string application)
        {
            return Folder(Environment.SpecialFolder.CommonApplicationData, application);
        }

        /// <summary>
        /// The application's folder for this user (ApplicationData/AMS/application), created if missing.
        /// </summary>
        public static DirectoryInfo UserSpecific(string application)
        {
            return Folder(Environment.SpecialFolder.ApplicationData, application);
        }

        private static DirectoryInfo Folder(Environment.SpecialFolder root, string application)
        {
            return Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(root, Environment.SpecialFolderOption.Create), "AMS", application));
        }
    }
}
