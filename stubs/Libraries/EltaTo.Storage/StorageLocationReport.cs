// Stand-in for the EltaTo.Storage library: a server's storage locations and their free space.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EltaTo.Storage
{
    public class StorageLocationReport
    {
        public List<StorageLocation> Locations { get; set; } = new List<StorageLocation>();

        /// <summary>
        /// "2 locations, 1.2 TB free"; verbose adds one line per location with its free space.
        /// </summary>
        public string DescribeVideo(bool verbose)
        {
            List<StorageLocation> list = Locations ?? new List<StorageLocation>();
            string s = list.Count + (list.Count == 1 ? " location, " : " locations, ") + Bytes(list.Sum(l => l.FreeSpace)) + " free";
            if (verbose)
            {
                foreach (StorageLocation l in list)
                {
                    string where = l.Kind == LocationKind.Network ? @"\\" + l.Address + @"\" + l.Folder : l.Address + Path.VolumeSeparatorChar + l.Folder;
                    s += "\n" + where + ": " + Bytes(l.FreeSpace) + " free of " + Bytes(l.Capacity);
                }
            }
            return s;
        }

        private static string Bytes(long n)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB", "PB" };
            double v = n;
            int u = 0;
            while (v >= 1024 && u < units.Length - 1)
            {
                v /= 1024;
                u++;
            }
            return v.ToString(u == 0 ? "0" : "0.#", System.Globalization.CultureInfo.InvariantCulture) + " " + units[u];
        }
    }
}
