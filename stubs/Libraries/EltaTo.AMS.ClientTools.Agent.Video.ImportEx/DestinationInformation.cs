// Stand-in for the EltaTo.AMS.ClientTools.Agent.Video.ImportEx library: where an imported medium and its metadata go.
using System.IO;
using System.Linq;
using Alvotor.Utilities.Extensions;
using EltaTo.Media.Generic;
using EltaTo.Storage;

namespace EltaTo.AMS.ClientTools.Agent.Video.ImportEx
{
    public class DestinationInformation
    {
        private static readonly char[] InvalidChars = System.IO.Path.GetInvalidFileNameChars().Union("\"<>|:*?\\/").ToArray();
        // What the last BuildFilenames(nameBase, kind, source) was given; null for index only.
        private string _nameBase;
        private MediumKind _kind;
        private FileInfo _source;

        public DestinationInformation(StorageLocation location, string path)
        {
            Location = location;
            Path = path;
        }

        /// <summary>
        /// Null when the files stay where they are (index only) or the user typed a folder.
        /// </summary>
        public StorageLocation Location { get; set; }
        /// <summary>
        /// The destination folder.
        /// </summary>
        public string Path { get; set; }
        public bool DeleteSourceAfterTransfer { get; set; }
        /// <summary>
        /// The destination media file; null for a disc.
        /// </summary>
        public FileInfo File { get; private set; }
        /// <summary>
        /// The destination folder of a disc; null for a file.
        /// </summary>
        public DirectoryInfo Folder { get; private set; }
        /// <summary>
        /// The metadata sidecar (FileExtensions.CYBEVAN_MEDIA_VIDEO).
        /// </summary>
        public FileInfo MetadataFile { get; private set; }

        /// <summary>
        /// Index only: the source file stays in place under its own name.
        /// </summary>
        public void BuildFilenames(FileInfo source)
        {
            File = source;
            Folder = null;
            MetadataFile = source.ReplaceExtension(FileExtensions.CYBEVAN_MEDIA_VIDEO);
        }

        /// <summary>
        /// A file named after nameBase with the source's extension, or for a disc (no source, kind
        /// DVD or BluRay) a folder of that name; a name already taken gets " (2)", " (3)"...
        /// </summary>
        public void BuildFilenames(string nameBase, MediumKind kind, FileInfo source)
        {
            _nameBase = nameBase ?? "";
            _kind = kind;
            _source = source;
            string name = new string((nameBase ?? "").Select(c => InvalidChars.Contains(c) || char.IsControl(c) ? '_' : c).ToArray()).Trim().TrimEnd('.').Trim();
            if (name.Length == 0)
            {
                name = "Untitled";
            }
            bool disc = source == null || kind == MediumKind.DVD || kind == MediumKind.BluRay;
            string ext = disc ? "" : source.Extension;
            string candidate = name;
            for (int n = 2; Taken(candidate, ext); n++)
            {
                candidate = name + " (" + n + ")";
            }

            string full = System.IO.Path.Combine(Path ?? "", candidate);
            if (disc)
            {
                File = null;
                Folder = new DirectoryInfo(full);
                MetadataFile = new FileInfo(System.IO.Path.Combine(full, candidate + FileExtensions.CYBEVAN_MEDIA_VIDEO));
            }
            else
            {
                File = new FileInfo(full + ext);
                Folder = null;
                MetadataFile = File.ReplaceExtension(FileExtensions.CYBEVAN_MEDIA_VIDEO);
            }
        }

        /// <summary>
        /// Builds the names again, so a name that an earlier item of the same job has taken since
        /// moves on to the next free one.
        /// </summary>
        internal void RebuildFilenames()
        {
            if (_nameBase != null)
            {
                BuildFilenames(_nameBase, _kind, _source);
            }
        }

        private bool Taken(string name, string ext)
        {
            FileInfo f = new FileInfo(System.IO.Path.Combine(Path ?? "", name) + ext);
            return f.Exists || Directory.Exists(f.FullName) || f.ReplaceExtension(FileExtensions.CYBEVAN_MEDIA_VIDEO).Exists;
        }
    }
}
