// Stand-in for the EltaTo.Storage library: a place where media are stored (a local folder or a network share).
using System;
using System.IO;

namespace EltaTo.Storage
{
    public enum LocationKind
    {
        Local,
        Network,
    }

    public class StorageLocation
    {
        public Guid Guid { get; set; } = Guid.NewGuid();
        public LocationKind Kind { get; set; }
        /// <summary>
        /// Drive (Local, "D" of "D:\Media") or host (Network).
        /// </summary>
        public string Address { get; set; } = "";
        /// <summary>
        /// Path after the volume separator (Local) or share and path (Network).
        /// </summary>
        public string Folder { get; set; } = "";
        /// <summary>
        /// Bytes; filled from a server's report.
        /// </summary>
        public long FreeSpace { get; set; }
        public long Capacity { get; set; }

        public StorageLocation()
        {
        }

        /// <summary>
        /// A local location; "D:\Media\" gives Address "D" and Folder "\Media\" (on Unix Address
        /// is "" and Folder the path after the leading "/").
        /// </summary>
        public StorageLocation(string path)
        {
            int i = path.IndexOf(Path.VolumeSeparatorChar);
            Kind = LocationKind.Local;
            Address = i < 0 ? "" : path.Substring(0, i);
            Folder = i < 0 ? path : path.Substring(i + 1);
        }

        /// <summary>
        /// Local folders need no credentials; the directory only has to exist.
        /// </summary>
        public static void Authenticate(StorageLocation location, DirectoryInfo directory)
        {
            if (!directory.Exists)
            {
                throw new DirectoryNotFoundException("Storage location not found: " + directory.FullName);
            }
        }
    }
}
