// Stand-in for the EltaTo.AMS.ClientTools library: the address of an AMS media server.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using EltaTo.Storage;

namespace EltaTo.AMS.ClientTools
{
    /// <summary>
    /// Where an AMS media server listens (HTTP on IPAddress:Port), as announced on SNEBS.
    /// </summary>
    public class AMSServerAddress
    {
        public AMSServerAddress(IPAddress ipAddress, int port)
        {
            IPAddress = ipAddress;
            Port = port;
        }

        public IPAddress IPAddress { get; private set; }

        public int Port { get; private set; }

        /// <summary>
        /// The location's folder as a path this program can write to, ending with a separator.
        /// </summary>
        public string UNCPath(StorageLocation location)
        {
            string address = location.Address ?? "";
            string folder = (location.Folder ?? "").Trim('\\', '/').Replace('/', '\\');
            if (location.Kind == LocationKind.Network)
            {
                // A network location is a share: \\host\share\path (the server's host when none is given).
                return @"\\" + (address.Length > 0 ? address : IPAddress.ToString()) + @"\" + folder + @"\";
            }
            if (IsThisMachine())
            {
                // The server's own folder, joined as StorageLocation(path) splits it: at the volume separator.
                string path = address.Length == 0 && Path.VolumeSeparatorChar != '/' ? location.Folder : address + Path.VolumeSeparatorChar + location.Folder;
                return Path.TrimEndingDirectorySeparator(path) + Path.DirectorySeparatorChar;
            }
            // A remote server's storage is reached through its network share: a drive through its
            // administrative share (\\ip\D$\Media\), else \\ip\folder\.
            return @"\\" + IPAddress + @"\" + (address.Length > 0 ? address + @"$\" : "") + folder + @"\";
        }

        // Loopback or one of this host's own addresses.
        private bool IsThisMachine()
        {
            if (IPAddress.IsLoopback(IPAddress))
            {
                return true;
            }
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses).Any(a => a.Address.Equals(IPAddress));
            }
            catch (NetworkInformationException)
            {
                return false;
            }
        }
    }
}
