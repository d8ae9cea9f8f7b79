// Stand-in for the EltaTo.AMS.ClientTools.Agent.Video.Import library: where an import comes from (a video file or a disc).
// The disc IDs are a stand-in for the drive software's ID algorithms: a hash of the disc's file names and sizes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Alvotor.Utilities.MediaIDServices.DeductionTools;
using Alvotor.Win32.OpticalDrive.DiscID;
using EltaTo.Media.Generic;
using EltaTo.Media.Video;

namespace EltaTo.AMS.ClientTools.Agent.Video.Import
{
    public class SourceInformation
    {
        /// <summary>
        /// A video file: its kind from the extension, title, year, season and episodes deduced
        /// from its name.
        /// </summary>
        public SourceInformation(FileInfo file)
        {
            File = file;
            string ext = file.Extension.ToLowerInvariant();
            Kind = ext == ".iso" ? MediumKind.DVDImage : ext == ".udf" ? MediumKind.BluRayImage : MediumKind.VideoFile;
            Length = file.Exists ? file.Length : 0;

            string title;
            bool isTV;
            int year, season, first, last;
            DeductionTool_ForFiles.Deduce_FromFileName(file.Name, out title, out isTV, out year, out season, out first, out last);
            DeducedTitle = title;
            DeducedIsTV = isTV;
            DeducedMovieYear = year;
            DeducedTVSeason = season;
            DeducedTVEpisode_First = first;
            DeducedTVEpisode_Last = last;
        }

        /// <summary>
        /// The disc in the drive: its root, kind, size and IDs (one per DiscIDKind).
        /// </summary>
        public SourceInformation(DriveInfo drive)
        {
            Folder = drive.RootDirectory;
            Kind = FusionIDv1.IsDVD(Folder.FullName) ? MediumKind.DVD : FusionIDv1.IsBD(Folder.FullName) ? MediumKind.BluRay : MediumKind.Generic;

            var options = new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true };
            var files = Folder.EnumerateFiles("*", options)
                .Select(f => new { Name = Path.GetRelativePath(Folder.FullName, f.FullName).Replace('\\', '/'), f.Length })
                .OrderBy(f => f.Name, StringComparer.Ordinal).ToList();
            Length = files.Sum(f => f.Length);
            string listing = string.Concat(files.Select(f => f.Name + "|" + f.Length + "\n"));
            foreach (DiscIDKind kind in Enum.GetValues(typeof(DiscIDKind)))
            {
                byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(kind + "\n" + listing));
                IDs.Add(new DiscIdentifier(kind, Convert.ToHexString(hash).Substring(0, 16)));
            }
        }

        /// <summary>
        /// The video file; null for a disc.
        /// </summary>
        public FileInfo File { get; private set; }
        /// <summary>
        /// The disc's root; null for a file.
        /// </summary>
        public DirectoryInfo Folder { get; private set; }
        public MediumKind Kind { get; private set; }
        /// <summary>
        /// Bytes of the file, or of all the disc's files.
        /// </summary>
        public long Length { get; private set; }
        public List<DiscIdentifier> IDs { get; } = new List<DiscIdentifier>();

        public string DeducedTitle { get; set; } = "";
        public bool DeducedIsTV { get; set; }
        public int DeducedMovieYear { get; set; }
        public int DeducedTVSeason { get; set; }
        public int DeducedTVEpisode_First { get; set; }
        public int DeducedTVEpisode_Last { get; set; }
    }
}
