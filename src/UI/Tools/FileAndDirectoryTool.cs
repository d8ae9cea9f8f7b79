/*
 * Turns user-selected paths into import candidates and supplies the list of video and disc-image
 * extensions the UI works with. BuildFileList sorts each fully qualified path into one of three
 * outcomes: missing files go to skippedMissing, files that already have a sibling metadata file go
 * to skippedMetadata, and the rest become SourceInformation entries. MediaFileExtensions is
 * independent of the filtering and builds its list fresh on each call.
 */
namespace EltaTo.AMS.VideoImportUtility2.UI.Tools
{
    using Alvotor.Utilities.Extensions;

    using EltaTo.AMS.ClientTools.Agent.Video.Import;
    using EltaTo.Storage;

    using System.Collections.Generic;
    using System.IO;

    /// <summary>The file and directory tool.</summary>
    public class FileAndDirectoryTool
    {
        /// <summary>The media file extensions.</summary>
        /// <param name="includeDot">The include dot.</param>
        /// <returns>The media file extension</returns>
        public static List<string> MediaFileExtensions(bool includeDot)
        {
            // A new list is built on every call, so a caller may change it without affecting other
            // callers.
            var extensions = new List<string>();

            // Each block adds the same name with or without the leading dot, so true gives ".iso"
            // where false gives "iso".
            if (includeDot)
            {
                extensions.Add(".iso");
            }
            else
            {
                extensions.Add("iso");
            }

            if (includeDot)
            {
                extensions.Add(".udf");
            }
            else
            {
                extensions.Add("udf");
            }

            if (includeDot)
            {
                extensions.Add(".mkv");
            }
            else
            {
                extensions.Add("mkv");
            }

            if (includeDot)
            {
                extensions.Add(".mp4");
            }
            else
            {
                extensions.Add("mp4");
            }

            if (includeDot)
            {
                extensions.Add(".avi");
            }
            else
            {
                extensions.Add("avi");
            }

            if (includeDot)
            {
                extensions.Add(".wmv");
            }
            else
            {
                extensions.Add("wmv");
            }

            if (includeDot)
            {
                extensions.Add(".mpeg");
            }
            else
            {
                extensions.Add("mpeg");
            }

            if (includeDot)
            {
                extensions.Add(".divx");
            }
            else
            {
                extensions.Add("divx");
            }

            if (includeDot)
            {
                extensions.Add(".mov");
            }
            else
            {
                extensions.Add("mov");
            }

            if (includeDot)
            {
                extensions.Add(".hdmov");
            }
            else
            {
                extensions.Add("hdmov");
            }

            // The list always holds ten entries in a fixed order: iso, udf, mkv, mp4, avi, wmv,
            // mpeg, divx, mov, hdmov.
            return extensions;
        }

        /// <summary>The build file list.</summary>
        /// <param name="fqFilenames">The fq filenames.</param>
        /// <param name="skippedMissing">The files that do not exist.</param>
        /// <param name="skippedMetadata">The ignored metadata.</param>
        /// <returns>The file list, may not be null.</returns>
        public static List<SourceInformation> BuildFileList(List<string> fqFilenames, out List<string> skippedMissing, out List<string> skippedMetadata)
        {
            // The result and both out lists exist before the loop, so all three are non-null even
            // when fqFilenames is empty.
            var result = new List<SourceInformation>();

            skippedMissing = new List<string>();
            skippedMetadata = new List<string>();

            // Each input path ends up in exactly one of the three lists. Duplicates are not
            // removed, so a path given twice appears twice.
            foreach (var fqFilename in fqFilenames)
            {
                var fileInfo = new FileInfo(fqFilename);

                // The existence check runs first, so a missing file never triggers a metadata
                // lookup.
                if (!fileInfo.ReallyExists())
                {
                    skippedMissing.Add(fqFilename);
                    continue;
                }

                // The metadata file is the one ReplaceExtension derives from this file with the
                // CYBEVAN_MEDIA_VIDEO extension. If it exists, the video is not returned for
                // import.
                var metadataFile = fileInfo.ReplaceExtension(FileExtensions.CYBEVAN_MEDIA_VIDEO);
                if (metadataFile.ReallyExists())
                {
                    // skip media files already containing metadata
                    skippedMetadata.Add(fqFilename);
                    continue;
                }
                else
                {
                    // Accepted files keep their input order in the result.
                    var si = new SourceInformation(fileInfo);
                    result.Add(si);
                }
            }

            return result;
        }
    }
}
