// Stand-in for the EltaTo.AMS.ClientTools library: the local cache of cover art downloaded from AMS media servers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using EltaTo.Storage;

namespace EltaTo.AMS.ClientTools
{
    /// <summary>
    /// Cover art files under one folder: {folder}/{ip}_{port}/{md5}_{kind}_{height}x{width}.jpg. A
    /// miss starts one background download per key (a failed one is tried again on the next miss)
    /// and raises OnCoverArtAvailable (on a thread-pool thread) when the file is there.
    /// </summary>
    public class CoverArtCache
    {
        public delegate void CoverArtAvailableDelegate(object sender, string md5, MediaKind kind, int height, int width, FileInfo location);

        private readonly DirectoryInfo _location;
        private readonly Dictionary<string, Task<FileInfo>> _downloads = new Dictionary<string, Task<FileInfo>>();
        private readonly object _eventLocker = new object();
        private CoverArtAvailableDelegate _onCoverArtAvailable;

        public CoverArtCache(DirectoryInfo location)
        {
            _location = location;
        }

        public event CoverArtAvailableDelegate OnCoverArtAvailable
        {
            add { lock (_eventLocker) _onCoverArtAvailable += value; }
            // Removing null detaches every handler at once.
            remove { lock (_eventLocker) { if (value == null) _onCoverArtAvailable = null; else _onCoverArtAvailable -= value; } }
        }

        /// <summary>
        /// The cached file, or null. A miss starts the download; with fetchIfMissing the call waits
        /// for it and returns the file (null when it failed), without it returns null at once.
        /// </summary>
        public FileInfo GetFileInfo(AMSServerAddress server, string md5, MediaKind kind, int height, int width, bool fetchIfMissing = true)
        {
            if (server == null || string.IsNullOrEmpty(md5))
            {
                return null;
            }
            FileInfo file = new FileInfo(Path.Combine(_location.FullName, server.IPAddress.ToString().Replace(':', '-') + "_" + server.Port, md5 + "_" + kind + "_" + height + "x" + width + ".jpg"));
            if (file.Exists)
            {
                return file;
            }
            Task<FileInfo> download;
            lock (_downloads)
            {
                if (!_downloads.TryGetValue(file.FullName, out download))
                {
                    download = Task.Run(() => Download(server, md5, kind, height, width, file));
                    _downloads.Add(file.FullName, download);
                }
            }
            return fetchIfMissing ? download.GetAwaiter().GetResult() : null;
        }

        private FileInfo Download(AMSServerAddress server, string md5, MediaKind kind, int height, int width, FileInfo file)
        {
            try
            {
                byte[] art = AgentWorker.Send(server, HttpMethod.Get, "art/" + Uri.EscapeDataString(md5) + "?kind=" + kind + "&height=" + height + "&width=" + width, null, CancellationToken.None);
                file.Directory.Create();
                // Written beside it first, so no reader ever sees half a file.
                string temporary = file.FullName + ".part";
                File.WriteAllBytes(temporary, art);
                File.Move(temporary, file.FullName, true);
                file.Refresh();
            }
            catch (Exception)
            {
                // Unknown art or no server: the key stays a miss until it is asked for again.
                return null;
            }
            finally
            {
                lock (_downloads) _downloads.Remove(file.FullName);
            }
            CoverArtAvailableDelegate handler;
            lock (_eventLocker) handler = _onCoverArtAvailable;
            if (handler != null) handler(this, md5, kind, height, width, file);
            return file;
        }
    }
}
