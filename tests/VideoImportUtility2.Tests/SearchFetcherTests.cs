/*
 * Checks the movie and TV show search fetchers against the fixture's server: matching that ignores
 * case, paging with the all-pages flag, narrowing by year, and failure when nothing answers at the
 * service address. SearchMovies and SearchTVShows start a fetcher and await its OnComplete through
 * MovieDbFixture.Run. Their optional tool replaces the shared one, which the last test uses to
 * point both searches at a dead port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Alvotor.MetadataServices.Generic;
using Alvotor.MetadataServices.TheMovieDB.org;
using EltaTo.AMS.VideoImportUtility2.Fetchers;
using Xunit;

namespace EltaTo.AMS.VideoImportUtility2.Tests
{
    [Collection("MovieDb")]
    public class SearchFetcherTests
    {
        private readonly MovieDbFixture _db;

        public SearchFetcherTests(MovieDbFixture db)
        {
            _db = db;
        }

        // Called as DlgSearchMetadata does: the query, the year (0 for any) and whether to fetch
        // every page.
        private Task<List<SearchMovies_Entry>> SearchMovies(string query, int year, bool all, TheMovieDBTool tool = null)
        {
            return MovieDbFixture.Run<List<SearchMovies_Entry>>(done =>
            {
                Fetcher_SearchMovies_TheMovieDBorg fetcher = new Fetcher_SearchMovies_TheMovieDBorg();
                fetcher.OnComplete += (sender, results, time, cancelled, error) => MovieDbFixture.Complete(done, results, cancelled, error);
                fetcher.Start(tool ?? _db.Tool, query, year, all);
            });
        }

        private Task<List<SearchTVShows_Entry>> SearchTVShows(string query, TheMovieDBTool tool = null)
        {
            return MovieDbFixture.Run<List<SearchTVShows_Entry>>(done =>
            {
                Fetcher_SearchTVShows_TheMovieDBorg fetcher = new Fetcher_SearchTVShows_TheMovieDBorg();
                fetcher.OnComplete += (sender, results, time, cancelled, error) => MovieDbFixture.Complete(done, results, cancelled, error);
                // Year 0 and false for all pages: the TV search is only ever tried on its first
                // page with no year.
                fetcher.Start(tool ?? _db.Tool, query, 0, false);
            });
        }

        [Fact]
        public async Task SearchMovies_FindsItsTitlesWithArt()
        {
            List<SearchMovies_Entry> found = await SearchMovies("HARBOUR", 0, false);

            // The server matches substrings ignoring case, so HARBOUR finds both Harbour titles.
            // They are sorted before comparing because result order is not part of the check.
            Assert.Equal(new[] { "Quiet Harbour", "Star Harbour" }, found.Select(m => m.Title).OrderBy(t => t));
            Assert.All(found, m => Assert.True(Uri.IsWellFormedUriString(m.ArtUrl, UriKind.Absolute), m.ArtUrl));
        }

        [Fact]
        public async Task SearchMovies_AllPages_ReturnsMoreThanTheFirstPage()
        {
            List<SearchMovies_Entry> firstPage = await SearchMovies("star", 0, false);
            List<SearchMovies_Entry> allPages = await SearchMovies("star", 0, true);

            // The server pages by 20, so a query with more hits fills the first page exactly. With
            // 25 hits, total_pages would be (25 + 19) / 20 = 2. Fetching all pages must then give
            // more than 20 entries, with no id counted twice.
            Assert.Equal(20, firstPage.Count);
            Assert.True(allPages.Count > 20, allPages.Count + " results");
            Assert.Equal(allPages.Count, allPages.Select(m => m.Id).Distinct().Count());
        }

        [Fact]
        public async Task SearchMovies_AYearNarrowsTheSearch()
        {
            // The catalogue holds two movies called The Matrix; the year keeps the one of 1999.
            List<SearchMovies_Entry> found = await SearchMovies("matrix", 1999, false);

            // The server keeps only items whose release_date starts with 1999-, so just id 1025
            // remains.
            Assert.Equal(1025, Assert.Single(found).Id);
        }

        [Fact]
        public async Task SearchTVShows_FindsTheShow()
        {
            List<SearchTVShows_Entry> found = await SearchTVShows("the show");

            SearchTVShows_Entry show = Assert.Single(found);
            Assert.Equal("The Show", show.Name);
        }
    
        [Fact]
        public async Task ASearchTheServiceCannotAnswerCompletesWithAnError()
        {
            // The tool points at a loopback port that was free when probed and has nothing
            // listening. OfflineTool restores the address variable once the tool is made.
            TheMovieDBTool offline = MovieDbFixture.OfflineTool();

            // Both searches complete with HttpRequestException, the movie search even when asked
            // for every page.
            await Assert.ThrowsAsync<HttpRequestException>(() => SearchMovies("star", 0, true, offline));
            await Assert.ThrowsAsync<HttpRequestException>(() => SearchTVShows("the show", offline));
        }
    }
}
