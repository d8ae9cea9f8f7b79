// Stand-in for the EltaTo.AMS.ClientTools.Agent.Video.ImportEx library: maps TheMovieDB.org answers onto the media model.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Alvotor.MetadataServices.TheMovieDB.org.JSON;
using Alvotor.Utilities.Cryptography;
using Alvotor.Utilities.Extensions;
using EltaTo.AMS.ClientTools.Agent.Video.Import;
using EltaTo.Media.Generic;
using EltaTo.Media.Video;

namespace EltaTo.AMS.ClientTools.Agent.Video.ImportEx
{
    public static class MetadataMigrationTool
    {
        private const string SOURCE_THEMOVIEDB = "TheMovieDB.org";
        private const string SOURCE_FILENAME = "File name";
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// A movie: a medium with one program.
        /// </summary>
        public static IdentificationInformation NewIdentificationInformation(Movie movie, Uri poster)
        {
            VProgram program = NewProgram(movie.title, movie.release_date, movie.overview, movie.runtime, movie.genres);
            var cast = movie.credits == null ? new List<Cast>() : movie.credits.cast;
            var crew = movie.credits == null ? new List<Crew>() : movie.credits.crew;
            AddParticipants(program, null, crew, cast);
            return NewInfo(movie.title, null, new List<VProgram> { program }, poster, SOURCE_THEMOVIEDB);
        }

        /// <summary>
        /// A TV episode: a series, one program and a medium titled after the show.
        /// </summary>
        public static IdentificationInformation NewIdentificationInformation(TVShow show, Episode episode, Uri poster, ContentRatings ratings)
        {
            var series = new VSeries(TitlingTool.StrU_ForSortingPurposes(show.name ?? ""), show.name) { Description = show.overview ?? "" };
            VProgram program = NewProgram(episode == null ? "" : episode.name, episode == null ? null : episode.air_date, episode == null ? null : episode.overview,
                show.episode_run_time != null && show.episode_run_time.Count > 0 ? show.episode_run_time[0] : 0, show.genres);
            SetEpisode(program, episode, ratings);
            AddParticipants(program, show.created_by == null ? null : show.created_by.Select(c => c.name), episode == null ? null : episode.crew, episode == null ? null : episode.guest_stars);
            return NewInfo(show.name, series, new List<VProgram> { program }, poster, SOURCE_THEMOVIEDB);
        }

        /// <summary>
        /// Appends the episode as one more program of the same series (genres, creators, running
        /// time and art as the first program's); returns info.
        /// </summary>
        public static IdentificationInformation AddIdentificationInformation(IdentificationInformation info, Episode episode, ContentRatings ratings)
        {
            if (info == null || episode == null || info.MediumBundle == null)
            {
                return info;
            }
            VProgram model = info.MediumBundle.Programs.FirstOrDefault() ?? new VProgram();
            VProgram program = NewProgram(episode.name, episode.air_date, episode.overview, model.RunningTime, null);
            program.Series = model.Series;
            program.ArtMD5 = model.ArtMD5;
            program.Genres = model.Genres.Select(g => new GenreInSomething(g.Rank, g.Name)).ToList();
            SetEpisode(program, episode, ratings);
            AddParticipants(program, model.Participants.Where(p => p.Kind == ParticipantKind.Creator).Select(p => p.Part.Name), episode.crew, episode.guest_stars, true);
            info.MediumBundle.Programs.Add(program);
            info.MediumBundle.GenerateAggregate();
            return info;
        }

        /// <summary>
        /// Placeholder for a TV file: a series titled title and one program per episode first..last
        /// (one when last is below first), with empty metadata.
        /// </summary>
        public static IdentificationInformation NewIdentificationInformation(string title, int season, int episodeFirst, int episodeLast)
        {
            var series = new VSeries(TitlingTool.StrU_ForSortingPurposes(title ?? ""), title);
            var programs = new List<VProgram>();
            for (int e = episodeFirst; e <= Math.Max(episodeFirst, episodeLast); e++)
            {
                programs.Add(new VProgram { Season = season, Episode = e });
            }
            return NewInfo(title, series, programs, null, SOURCE_FILENAME);
        }

        /// <summary>
        /// Placeholder for a movie file: a medium and one program titled title, released in year.
        /// </summary>
        public static IdentificationInformation NewIdentificationInformation(string title, int year)
        {
            VProgram program = NewProgram(title, null, null, 0, null);
            program.ReleaseDate.Year = year;
            return NewInfo(title, null, new List<VProgram> { program }, null, SOURCE_FILENAME);
        }

        #region Helpers
        /// <summary>
        /// Bundles medium (titled titleDisplay, its sort title the Title), series and programs; the
        /// poster (if it downloads) becomes everyone's art.
        /// </summary>
        private static IdentificationInformation NewInfo(string titleDisplay, VSeries series, List<VProgram> programs, Uri poster, string source)
        {
            var bundle = new VMediumBundle { Medium = new VMedium(TitlingTool.StrU_ForSortingPurposes(titleDisplay ?? ""), titleDisplay ?? "") };
            bundle.Programs.AddRange(programs);
            if (series != null)
            {
                bundle.Series.Add(series);
                programs.ForEach(p => p.Series = series.Guid);
            }
            bundle.GenerateAggregate();
            var info = new IdentificationInformation(bundle, null, source);

            byte[] art = Download(poster);
            if (art != null && art.Length > 0)
            {
                using (var stream = new MemoryStream(art))
                {
                    string md5 = HashMD5.Sum(stream);
                    info.AddCoverArt(md5, stream);
                    var items = new List<MediaItemWithArt> { bundle.Medium };
                    items.AddRange(bundle.Programs);
                    items.AddRange(bundle.Series);
                    items.ForEach(i => i.ArtMD5 = md5);
                }
            }
            return info;
        }

        private static byte[] Download(Uri uri)
        {
            try
            {
                return uri == null ? null : Http.GetByteArrayAsync(uri).GetAwaiter().GetResult();
            }
            catch
            {
                return null;
            }
        }

        private static VProgram NewProgram(string title, string date, string plot, int runningTime, List<Genre> genres)
        {
            var program = new VProgram
            {
                TitleDisplay = title ?? "",
                TitleSort = TitlingTool.StrU_ForSortingPurposes(title ?? ""),
                PlotSummary = plot ?? "",
                RunningTime = runningTime,
                AudienceRating = AudienceRating.NotRated,
                AudienceRatingUser = AudienceRating.NotRated,
            };
            // "yyyy-mm-dd"
            int[] parts = (date ?? "").Split('-').Select(s => s.ToIntDef(0)).Concat(new[] { 0, 0, 0 }).ToArray();
            program.ReleaseDate = new ReleaseDate(parts[0], parts[1], parts[2]);
            if (genres != null)
            {
                for (int i = 0; i < genres.Count; i++)
                {
                    program.GenreAdd(genres[i].name, i + 1);
                }
                program.GenresRectify();
            }
            return program;
        }

        private static void SetEpisode(VProgram program, Episode episode, ContentRatings ratings)
        {
            if (episode != null)
            {
                program.Season = episode.season_number;
                program.Episode = episode.episode_number;
            }
            program.AudienceRating = program.AudienceRatingUser = UsRating(ratings);
        }

        /// <summary>
        /// The US rating: "TV-14" -> TV14, "TV-PG" -> PG, "PG-13" -> PG13; anything else NotRated.
        /// </summary>
        private static AudienceRating UsRating(ContentRatings ratings)
        {
            var us = ratings == null || ratings.results == null ? null : ratings.results.FirstOrDefault(r => r.iso_3166_1 == "US");
            string code = us == null || us.rating == null ? "" : us.rating.Replace("-", "").Replace(" ", "").ToUpperInvariant();
            foreach (string name in new[] { code, code.StartsWith("TV") ? code.Substring(2) : "" })
            {
                AudienceRating rating;
                if (name.Length > 0 && !char.IsDigit(name[0]) && Enum.TryParse(name, true, out rating))
                {
                    return rating;
                }
            }
            return AudienceRating.NotRated;
        }

        /// <summary>
        /// Creators, crew (Director, Producer, Executive Producer, Writer) and cast as actors, ranked in order.
        /// </summary>
        private static void AddParticipants(VProgram program, IEnumerable<string> creators, List<Crew> crew, List<Cast> cast, bool encoded = false)
        {
            int rank = 1;
            foreach (string name in creators ?? new string[0])
            {
                program.ParticipantAdd(new Participant(encoded ? name : Encode(name)), ParticipantKind.Creator, rank++);
            }
            foreach (Crew c in crew ?? new List<Crew>())
            {
                ParticipantKind kind = ParticipantKindHelper.Parse(c.job);
                if (kind == ParticipantKind.Director || kind == ParticipantKind.Producer || kind == ParticipantKind.ExecutiveProducer || kind == ParticipantKind.Writer)
                {
                    program.ParticipantAdd(new Participant(Encode(c.name)), kind, rank++);
                }
            }
            foreach (Cast c in (cast ?? new List<Cast>()).OrderBy(c => c.order))
            {
                program.ParticipantAdd(new Participant(Encode(c.name)), ParticipantKind.Actor, rank++);
            }
            program.ParticipantsRectify();
        }

        /// <summary>
        /// "Samuel L. Jackson" -> "Jackson;;Samuel L.;" (the last word is the last name).
        /// </summary>
        private static string Encode(string name)
        {
            string[] words = (name ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return words.Length == 0 ? ";;;" : words[words.Length - 1] + ";;" + string.Join(" ", words.Take(words.Length - 1)) + ";";
        }
        #endregion
    }
}
