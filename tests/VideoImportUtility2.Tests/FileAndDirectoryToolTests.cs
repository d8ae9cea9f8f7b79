using System;
using System.Collections.Generic;
using System.IO;
using EltaTo.AMS.ClientTools.Agent.Video.Import;
using EltaTo.AMS.VideoImportUtility2.UI.Tools;
using EltaTo.Storage;
using Xunit;

namespace EltaTo.AMS.VideoImportUtility2.Tests
{
    /// <summary>
    /// Writes small files into a temp folder and checks how FileAndDirectoryTool.BuildFileList
    /// splits a list of paths. Paths that do not exist go to skippedMissing. Paths with a sibling
    /// of the same base name and the CYBEVAN_MEDIA_VIDEO extension go to skippedMetadata. The rest
    /// become SourceInformation entries whose title, year, season and episode are deduced from the
    /// file name.
    /// </summary>
    public class FileAndDirectoryToolTests : IDisposable
    {
        private readonly DirectoryInfo _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "vi2-files-" + Guid.NewGuid().ToString("N")));

        public void Dispose()
        {
            _folder.Delete(true);
        }

        /// <summary>
        /// Writes a short text body so the file exists and is not empty, and returns its full path
        /// for comparison with File.FullName.
        /// </summary>
        private string MakeFile(string name)
        {
            string path = Path.Combine(_folder.FullName, name);
            File.WriteAllText(path, "video");
            return path;
        }

        [Fact]
        public void BuildFileList_SkipsMissingAndIndexedFiles_DeducesTheOthers()
        {
            string episode = MakeFile("Show.Name.S01E02.mkv");
            string movie = MakeFile("Movie Title (1999).mkv");
            string releaseWord = MakeFile("Charlotte's Web (1973).mkv");
            string longExtension = MakeFile("Night Shift.hdmov");
            string indexed = MakeFile("Indexed Movie (2001).mkv");
            // This sibling, sharing the base name of indexed, is what puts indexed into
            // skippedMetadata.
            MakeFile("Indexed Movie (2001)" + FileExtensions.CYBEVAN_MEDIA_VIDEO);
            // Never written, so BuildFileList must report it as missing.
            string missing = Path.Combine(_folder.FullName, "Missing.mkv");

            List<string> skippedMissing;
            List<string> skippedMetadata;
            List<SourceInformation> sources = FileAndDirectoryTool.BuildFileList(new List<string>() { episode, missing, indexed, movie, releaseWord, longExtension }, out skippedMissing, out skippedMetadata);

            Assert.Equal(new[] { missing }, skippedMissing);
            Assert.Equal(new[] { indexed }, skippedMetadata);
            // Six paths in, minus one missing and one indexed, leaves four. These keep their input
            // order: episode, movie, releaseWord, longExtension.
            Assert.Equal(4, sources.Count);

            Assert.Equal(episode, sources[0].File.FullName);
            Assert.True(sources[0].DeducedIsTV);
            // Dots in Show.Name become spaces, and S01E02 gives season 1, first episode 2.
            Assert.Equal("Show Name", sources[0].DeducedTitle);
            Assert.Equal(1, sources[0].DeducedTVSeason);
            Assert.Equal(2, sources[0].DeducedTVEpisode_First);

            Assert.Equal(movie, sources[1].File.FullName);
            Assert.False(sources[1].DeducedIsTV);
            Assert.Equal("Movie Title", sources[1].DeducedTitle);
            Assert.Equal(1999, sources[1].DeducedMovieYear);

            // A release word ("web") ends a title only after it, and every media extension is dropped.
            Assert.Equal("Charlotte's Web", sources[2].DeducedTitle);
            Assert.Equal(1973, sources[2].DeducedMovieYear);
            Assert.Equal("Night Shift", sources[3].DeducedTitle);
        }
    }
}
