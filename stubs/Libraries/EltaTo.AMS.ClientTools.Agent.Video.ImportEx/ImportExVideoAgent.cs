// Stand-in for the EltaTo.AMS.ClientTools library: the agent that transfers an import job to its destination and registers it with the AMS media server.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using Alvotor.Logging;
using EltaTo.AMS.ClientTools.Agent.Video.Import;

namespace EltaTo.AMS.ClientTools.Agent.Video.ImportEx
{
    /// <summary>
    /// For each item of a job, in order: copies (or moves) the file, or the disc's folders, to the
    /// destination names in blocks, leaves an index-only file where it is, writes the metadata
    /// sidecar and, when a server is known, registers the medium with it (POST video/import).
    /// Events come on the thread that called Start.
    /// </summary>
    public class ImportExVideoAgent
    {
        public delegate void JobProgressDelegate(object sender, int index, int count, ImportInformation info);
        public delegate void ProgressDelegate(object sender, double progress);
        public delegate void CompleteDelegate(object sender, TimeSpan time, bool cancelled, Exception error);

        private const int BlockSize = 1 << 20;
        private static readonly JsonSerializerOptions Indented = new JsonSerializerOptions { WriteIndented = true };
        private readonly AMSServerAddress _server;
        private readonly AgentWorker _worker;
        private readonly object _eventLocker = new object();
        private JobProgressDelegate _onJobProgress;
        private ProgressDelegate _onProgress;
        private CompleteDelegate _onComplete;

        /// <summary>
        /// Without a server (null) the media are transferred but not registered.
        /// </summary>
        public ImportExVideoAgent(AMSServerAddress server)
        {
            _server = server;
            _worker = new AgentWorker(server);
        }

        public LogLevel LogFilter { get; set; } = LogLevel.Warning;

        public LogMessageSource LogSource { get; set; } = new LogMessageSource("AMS", "Import Video Agent");

        #region Events
        // Removing null detaches every handler at once.
        public event JobProgressDelegate OnJobProgress
        {
            add { lock (_eventLocker) _onJobProgress += value; }
            remove { lock (_eventLocker) { if (value == null) _onJobProgress = null; else _onJobProgress -= value; } }
        }

        /// <summary>
        /// Progress of the current item by bytes, 0..10000.
        /// </summary>
        public event ProgressDelegate OnProgress
        {
            add { lock (_eventLocker) _onProgress += value; }
            remove { lock (_eventLocker) { if (value == null) _onProgress = null; else _onProgress -= value; } }
        }

        public event CompleteDelegate OnComplete
        {
            add { lock (_eventLocker) _onComplete += value; }
            remove { lock (_eventLocker) { if (value == null) _onComplete = null; else _onComplete -= value; } }
        }

        private void NotifyOnJobProgress(int index, int count, ImportInformation info)
        {
            JobProgressDelegate handler; lock (_eventLocker) handler = _onJobProgress;
            if (handler != null) handler(this, index, count, info);
        }

        private void NotifyOnProgress(double progress)
        {
            ProgressDelegate handler; lock (_eventLocker) handler = _onProgress;
            if (handler != null) handler(this, progress);
        }
        #endregion

        /// <summary>
        /// OnJobProgress(index, count, item) before each item (1-based), OnJobProgress(count, count,
        /// null) after the last, then OnComplete with the elapsed time.
        /// </summary>
        public void Start(ImportJob job)
        {
            List<ImportInformation> items = new List<ImportInformation>(job.Files);
            Stopwatch watch = Stopwatch.StartNew();
            _worker.Start(() =>
            {
                for (int i = 0; i < items.Count; i++)
                {
                    _worker.Token.ThrowIfCancellationRequested();
                    int index = i + 1;
                    _worker.Raise(() => NotifyOnJobProgress(index, items.Count, items[index - 1]));
                    Transfer(items[i]);
                }
                _worker.Raise(() => NotifyOnJobProgress(items.Count, items.Count, null));
            }, (cancelled, error) =>
            {
                Log(cancelled ? "Import cancelled." : error != null ? "Import failed: " + error.Message : "Import of " + items.Count + " item(s) completed.", error != null ? LogLevel.Error : LogLevel.Informational);
                CompleteDelegate handler; lock (_eventLocker) handler = _onComplete;
                if (handler != null) handler(this, watch.Elapsed, cancelled, error);
            });
        }

        /// <summary>
        /// Stops between blocks; the transfer ends with OnComplete(cancelled: true).
        /// </summary>
        public void Cancel()
        {
            _worker.Cancel();
        }

        private void Transfer(ImportInformation info)
        {
            SourceInformation source = info.SourceInfo;
            DestinationInformation destination = info.DestinationInfo;
            destination.RebuildFilenames();
            // What to copy: the file, or every file of the disc's folders. Index-only (the
            // destination is the source itself) copies nothing.
            List<KeyValuePair<FileInfo, FileInfo>> files = new List<KeyValuePair<FileInfo, FileInfo>>();
            if (source.Folder != null)
            {
                EnumerationOptions all = new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true };
                foreach (DirectoryInfo folder in source.Folder.EnumerateDirectories("*", all))
                {
                    Directory.CreateDirectory(Path.Combine(destination.Folder.FullName, Path.GetRelativePath(source.Folder.FullName, folder.FullName)));
                }
                foreach (FileInfo file in source.Folder.EnumerateFiles("*", all))
                {
                    files.Add(new KeyValuePair<FileInfo, FileInfo>(file, new FileInfo(Path.Combine(destination.Folder.FullName, Path.GetRelativePath(source.Folder.FullName, file.FullName)))));
                }
            }
            else if (!string.Equals(source.File.FullName, destination.File.FullName, OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
            {
                files.Add(new KeyValuePair<FileInfo, FileInfo>(source.File, destination.File));
            }
            Log("Importing " + (source.Folder ?? (FileSystemInfo)source.File).FullName + " to " + (destination.Folder ?? (FileSystemInfo)destination.File).FullName, LogLevel.Informational);

            long total = 0, done = 0;
            files.ForEach(pair => total += pair.Key.Length);
            _worker.Raise(() => NotifyOnProgress(0));
            foreach (KeyValuePair<FileInfo, FileInfo> pair in files)
            {
                done = Copy(pair.Key, pair.Value, done, total);
            }
            _worker.Raise(() => NotifyOnProgress(10000));

            // The metadata sidecar: the medium's bundle as JSON.
            destination.MetadataFile.Directory.Create();
            File.WriteAllText(destination.MetadataFile.FullName, JsonSerializer.Serialize(info.IdentificationInfo.MediumBundle, Indented));

            if (_server != null)
            {
                Register(info);
            }

            if (destination.DeleteSourceAfterTransfer && files.Count > 0)
            {
                files.ForEach(pair => pair.Key.Delete());
                if (source.Folder != null)
                {
                    Array.ForEach(source.Folder.GetDirectories(), folder => folder.Delete(true));
                }
            }
        }

        /// <summary>
        /// Copies one file in blocks, raising OnProgress; a cancelled or failed copy is deleted.
        /// </summary>
        private long Copy(FileInfo from, FileInfo to, long done, long total)
        {
            to.Directory.Create();
            bool complete = false;
            try
            {
                using (FileStream input = from.OpenRead())
                using (FileStream output = new FileStream(to.FullName, FileMode.Create, FileAccess.Write))
                {
                    byte[] block = new byte[BlockSize];
                    int read;
                    while ((read = input.Read(block, 0, block.Length)) > 0)
                    {
                        _worker.Token.ThrowIfCancellationRequested();
                        output.Write(block, 0, read);
                        done += read;
                        double progress = total == 0 ? 10000 : 10000.0 * done / total;
                        _worker.Raise(() => NotifyOnProgress(progress));
                    }
                }
                complete = true;
            }
            finally
            {
                if (!complete)
                {
                    File.Delete(to.FullName);
                }
            }
            return done;
        }

        /// <summary>
        /// Registers the medium: bundle, cover art (base64 by MD5), location and the media path
        /// (relative to a server location's folder; full for a folder of the user's or an
        /// index-only file, whose location is Guid.Empty).
        /// </summary>
        private void Register(ImportInformation info)
        {
            DestinationInformation destination = info.DestinationInfo;
            Dictionary<string, string> art = new Dictionary<string, string>();
            foreach (KeyValuePair<string, MemoryStream> pair in info.IdentificationInfo.CopyOfCoverArts)
            {
                art[pair.Key] = Convert.ToBase64String(pair.Value.ToArray());
            }
            string target = destination.File != null ? destination.File.FullName : destination.Folder.FullName;
            Guid location = destination.Location == null ? Guid.Empty : destination.Location.Guid;
            string path = location == Guid.Empty ? target : Path.GetRelativePath(destination.Path, target);
            if (path.StartsWith(".."))
            {
                path = target;
            }
            _worker.Post("video/import", new { Bundle = info.IdentificationInfo.MediumBundle, Art = art, Location = location.ToString(), Path = path });
            Log("Registered " + path + " with the media server.", LogLevel.Informational);
        }

        private void Log(string message, LogLevel level)
        {
            if (level >= LogFilter)
            {
                Logger.GetInstance().Log(new LogMessage(LogSource, message, level));
            }
        }
    }
}
