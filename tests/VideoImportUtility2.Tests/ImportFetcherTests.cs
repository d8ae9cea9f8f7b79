using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EltaTo.AMS.ClientTools.Agent.Video.Import;
using EltaTo.AMS.VideoImportUtility2.Fetchers;
using EltaTo.Media.Video;
using Xunit;

namespace EltaTo.AMS.VideoImportUtility2.Tests
{
    /// <summary>
    /// Runs Fetcher_ImportInformation_TheMovieDBorg over files named like episodes, episode ranges,
    /// movies with a year and titles the catalogue lacks. It checks that each file comes back, in
    /// input order, with an identification: matched from the fixture's server, or else a
    /// placeholder built from the file's own title, year, season and episode. Source writes a small
    /// file into a per-instance temp folder and wraps it in SourceInformation. Each run's
    /// OnComplete is turned into an awaited task through MovieDbFixture.Run and Complete.
    /// </summary>
    [Collection("MovieDb")]
    public class ImportFetcherTests : IDisposable
    {
        private readonly MovieDbFixture _db;
        /// <summary>
        /// A GUID-named folder per test, since xUnit builds a new instance for each test; Dispose
        /// deletes it recursively.
        /// </summary>
        private readonly DirectoryInfo _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "vi2-import-" + Guid.NewGuid().ToString("N")));

        public ImportFetcherTests(MovieDbFixture db)
        {
            _db = db;
        }

        public void Dispose()
        {
            _folder.Delete(true);
        }

        private SourceInformation Source(string name)
        {
            FileInfo file = new FileInfo(Path.Combine(_folder.FullName, name));
            File.WriteAllText(file.FullName, "video");
            return new SourceInformation(file);
        }

        [Fact]
        public async Task FilesAreIdentifiedFromTheCatalogue_AnUnknownTitleGetsItsPlaceholder()
        {
            List<SourceInformation> sources = new List<SourceInformation>()
            {
                Source("The.Show.S01E02.mkv"),
                Source("The Matrix (1999).mkv"),
                Source("The Web of Nothing (2003).mkv"),
            };

            // Called as DlgImportFiles.AddFiles does, which shows the progress as a percentage.
            double progress = -1;
            List<ImportInformation> found = await MovieDbFixture.Run<List<ImportInformation>>(done =>
            {
                Fetcher_ImportInformation_TheMovieDBorg fetcher = new Fetcher_ImportInformation_TheMovieDBorg();
                // progress starts at -1, so a fetcher that never reports fails the check for 100.
                // Only the last reported value is kept.
                fetcher.OnProgress += (sender, p) => progress = p;
                fetcher.OnComplete += (sender, results, time, cancelled, error) => MovieDbFixture.Complete(done, results, cancelled, error);
                fetcher.Start(_db.Tool, sources);
            });

            // One result per source, in the order the sources were given.
            Assert.Equal(sources, found.Select(i => i.SourceInfo));
            Assert.Equal(100, progress);

            // The.Show.S01E02 yields one program, season 1 episode 2, whose Series guid resolves
            // through FindSeriesByGuid to the bundle's series titled The Show.
            VMediumBundle show = found[0].IdentificationInfo.MediumBundle;
            VProgram episode = Assert.Single(show.Programs);
            Assert.Equal(new[] { 1, 2 }, new[] { episode.Season, episode.Episode });
            Assert.Equal("Dress Rehearsal", episode.TitleDisplay);
            Assert.Equal("The Show", show.FindSeriesByGuid(episode.Series).TitleDisplay);

            // The catalogue holds two movies of that title; the year picks the one of 1999.
            VProgram movie = Assert.Single(found[1].IdentificationInfo.MediumBundle.Programs);
            Assert.Equal("The Matrix", movie.TitleDisplay);
            Assert.Equal(1999, movie.ReleaseDate.Year);
            // A matched movie gets cover art stored under its ArtMD5; the server answers every
            // .jpg path with image bytes.
            Assert.True(found[1].IdentificationInfo.HasCoverArt(movie.ArtMD5));
            // The medium's Title is the sort title, which names the destination file.
            Assert.Equal("Matrix, The", found[1].IdentificationInfo.MediumBundle.Medium.Title);

            VProgram placeholder = Assert.Single(found[2].IdentificationInfo.MediumBundle.Programs);
            Assert.Equal("The Web of Nothing", placeholder.TitleDisplay);
            // The placeholder follows the same sort-title rule: a leading The moves to the end
            // after a comma.
            Assert.Equal("Web of Nothing, The", found[2].IdentificationInfo.MediumBundle.Medium.Title);
            Assert.Equal(2003, placeholder.ReleaseDate.Year);
            // An unmatched file gets no art, so its ArtMD5 is null or empty.
            Assert.True(string.IsNullOrEmpty(placeholder.ArtMD5));
        }

        [Fact]
        public async Task AnEpisodeRangeIsOneMedium_AnEpisodeTheShowLacksIsSkipped()
        {
            List<SourceInformation> sources = new List<SourceInformation>()
            {
                Source("The.Show.S01E03-E04.mkv"),
                Source("The.Show.S01E04-E05.mkv"),
                Source("The.Show.S01E09.mkv"),
            };

            List<ImportInformation> found = await MovieDbFixture.Run<List<ImportInformation>>(done =>
            {
                Fetcher_ImportInformation_TheMovieDBorg fetcher = new Fetcher_ImportInformation_TheMovieDBorg();
                fetcher.OnComplete += (sender, results, time, cancelled, error) => MovieDbFixture.Complete(done, results, cancelled, error);
                fetcher.Start(_db.Tool, sources);
            });

            // A two-episode file gives one bundle holding both episodes under a single series, not
            // a medium per episode.
            Assert.Equal(new[] { 3, 4 }, found[0].IdentificationInfo.MediumBundle.Programs.Select(p => p.Episode));
            Assert.Single(found[0].IdentificationInfo.MediumBundle.Series);

            // The catalogue has no S01E05: E04 keeps its match.
            VProgram matched = Assert.Single(found[1].IdentificationInfo.MediumBundle.Programs);
            Assert.Equal(new[] { 1, 4 }, new[] { matched.Season, matched.Episode });
            Assert.Equal("Ratings Night", matched.TitleDisplay);

            // Nor has it S01E09: that file keeps its own numbers, as the placeholder.
            VProgram placeholder = Assert.Single(found[2].IdentificationInfo.MediumBundle.Programs);
            Assert.Equal(new[] { 1, 9 }, new[] { placeholder.Season, placeholder.Episode });
        }
    }
}
