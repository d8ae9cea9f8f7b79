// Stand-in for the Alvotor.Utilities.Extensions library: DirectoryInfo and FileInfo helpers.
using System.IO;

namespace Alvotor.Utilities.Extensions
{
    public static class DirectoryInfoExtensions
    {
        /// <summary>
        /// Asks the file system now instead of trusting the cached Exists.
        /// </summary>
        public static bool ReallyExists(this DirectoryInfo dir)
        {
            if (dir == null)
            {
                return false;
            }
            dir.Refresh();
            return dir.Exists;
        }

        /// <summary>
        /// The sub-folder name of dir; a leading path separator in name still means inside dir.
        /// </summary>
        public static DirectoryInfo GetDirectoryInfo(this DirectoryInfo dir, string name)
        {
            return new DirectoryInfo(Inside(dir, name));
        }

        /// <summary>
        /// The file name inside dir; "\\Config.xml" is dir's Config.xml too.
        /// </summary>
        public static FileInfo GetFileInfo(this DirectoryInfo dir, string name)
        {
            return new FileInfo(Inside(dir, name));
        }

        public static string FullNameIncludingTrailingPathDelimiter(this DirectoryInfo dir)
        {
            string s = dir.FullName;
            return Path.EndsInDirectorySeparator(s) ? s : s + Path.DirectorySeparatorChar;
        }

        private static string Inside(DirectoryInfo dir, string name)
        {
            return Path.Combine(dir.FullName, name.TrimStart('\\', '/').Replace('\\', Path.DirectorySeparatorChar));
        }
    }

    public static class FileInfoExtensions
    {
        public static bool ReallyExists(this FileInfo file)
        {
            if (file == null)
            {
                return false;
            }
            file.Refresh();
            return file.Exists;
        }

        /// <summary>
        /// The same file name with another extension, given with or without the dot.
        /// </summary>
        public static FileInfo ReplaceExtension(this FileInfo file, string newExtension)
        {
            return new FileInfo(Path.ChangeExtension(file.FullName, newExtension));
        }
    }
}
