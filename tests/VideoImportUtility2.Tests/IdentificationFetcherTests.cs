using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using EltaTo.AMS.ClientTools.Agent.Video.Import;
using EltaTo.AMS.VideoImportUtility2.Fetchers;
using Xunit;

namespace EltaTo.AMS.VideoImportUtility2.Tests
{
    /// <summary>
    /// Checks Fetcher_IdentificationInformation_TheMovieDBorg against the server and tool of the
    /// MovieDb collection fixture, which this class shares with the other classes in that
    /// collection; xUnit runs those classes one at a time. Identify wires the fetcher's OnComplete
    /// to a task through MovieDbFixture.Run and Complete. So a result becomes the awaited value,
    /// and an error reported in OnComplete is thrown by the await.
    /// </summary>
    [Collection("MovieDb")]
    public class IdentificationFetcherTests
    {
        /// <summary>
        /// These ids must match entries in the catalogue that the fixture's server loads.
        /// </summary>
        private const long MovieId = 1025;
        private const string MovieTitle = "The Matrix";
        private const long ShowId = 2001;

        private readonly MovieDbFixture _db;

        public IdentificationFetcherTests(MovieDbFixture db)
        {
            _db = db;
        }

        // Called as DlgSearchMetadata and DlgSelectVideoDisc do, with a movie id or a show id,
        // season and episode range.
        private Task<IdentificationInformation> Identify(Action<Fetcher_IdentificationInformation_TheMovieDBorg> start)
        {
            // Run gives up after MovieDbFixture.Timeout, 30 seconds, if OnComplete never fires.
            return MovieDbFixture.Run<IdentificationInformation>(done =>
            {
                Fetcher_IdentificationInformation_TheMovieDBorg fetcher = new Fetcher_IdentificationInformation_TheMovieDBorg();
                fetcher.OnComplete += (sender, result, time, cancelled, error) => MovieDbFixture.Complete(done, result, cancelled, error);
                start(fetcher);
            });
        }

        [Fact]
        public async Task AMovieIdGivesTheMovie()
        {
            IdentificationInformation info = await Identify(f => f.Start(_db.Tool, MovieId));

            Assert.Equal(MovieTitle, Assert.Single(info.MediumBundle.Programs).TitleDisplay);
        }

        [Fact]
        public async Task AnEpisodeRangeGivesOneProgramPerEpisode()
        {
            // Season 1 with first episode 2 and last 4 includes both ends: three programs, 2, 3
            // and 4, in that order.
            IdentificationInformation info = await Identify(f => f.Start(_db.Tool, ShowId, 1, 2, 4));

            Assert.Equal(new[] { 2, 3, 4 }, info.MediumBundle.Programs.Select(p => p.Episode));
            Assert.All(info.MediumBundle.Programs, p => Assert.Equal(1, p.Season));
        }

        [Fact]
        public async Task AReversedRangeGivesItsFirstEpisode()
        {
            // First 3 after last 1 does not give an empty or swapped range; only the first
            // episode, 3, comes back.
            IdentificationInformation info = await Identify(f => f.Start(_db.Tool, ShowId, 1, 3, 1));

            Assert.Equal(3, Assert.Single(info.MediumBundle.Programs).Episode);
        }

        [Fact]
        public async Task AnIdOrFirstEpisodeTheServiceDoesNotKnowCompletesWithAnError()
        {
            // The server answers an unknown movie or show id with 404, and both calls complete
            // with HttpRequestException. A known show whose season 1 lacks episode 9 completes
            // with KeyNotFoundException instead.
            await Assert.ThrowsAsync<HttpRequestException>(() => Identify(f => f.Start(_db.Tool, 987654321)));
            await Assert.ThrowsAsync<HttpRequestException>(() => Identify(f => f.Start(_db.Tool, 987654321, 1, 1, 1)));
            await Assert.ThrowsAsync<KeyNotFoundException>(() => Identify(f => f.Start(_db.Tool, ShowId, 1, 9, 9)));
        }
    }
}
