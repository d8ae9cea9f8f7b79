// Stand-in for the EltaTo.Media.Video library: one video program (movie or episode) and its metadata.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using EltaTo.Media.Generic;

namespace EltaTo.Media.Video
{
    public class VProgram : MediaItemWithArt
    {
        public Guid Guid { get; set; } = Guid.NewGuid();
        /// <summary>
        /// Guid of the program's VSeries.
        /// </summary>
        public Guid Series { get; set; }
        public string TitleDisplay { get; set; } = "";
        public string TitleSort { get; set; } = "";
        public string TitleCutName { get; set; } = "";
        public int Season { get; set; }
        public int Episode { get; set; }
        public AspectRatio VideoAspectRatio { get; set; }
        public AspectRatio DiscAspectRatio { get; set; }
        public AudienceRating AudienceRating { get; set; }
        public AudienceRating AudienceRatingUser { get; set; }
        public ReleaseDate ReleaseDate { get; set; } = new ReleaseDate(0, 0, 0);
        /// <summary>
        /// Minutes.
        /// </summary>
        public int RunningTime { get; set; }
        public string PlotSummary { get; set; } = "";
        public DateTime Created { get; set; } = DateTime.Now;
        public List<CategoryInSomething> Categories { get; set; } = new List<CategoryInSomething>();
        public List<GenreInSomething> Genres { get; set; } = new List<GenreInSomething>();
        public List<ParticipantInSomething> Participants { get; set; } = new List<ParticipantInSomething>();

        [JsonIgnore]
        public string SeasonAsString
        {
            get { return Season.ToString("00"); }
        }

        [JsonIgnore]
        public string EpisodeAsString
        {
            get { return Episode.ToString("00"); }
        }

        public VProgram DeepClone()
        {
            VProgram c = (VProgram)MemberwiseClone();
            c.ReleaseDate = ReleaseDate == null ? null : new ReleaseDate(ReleaseDate);
            c.Categories = Categories.Select(x => new CategoryInSomething(x.Rank, x.Name)).ToList();
            c.Genres = Genres.Select(x => new GenreInSomething(x.Rank, x.Name)).ToList();
            c.Participants = Participants.Select(x => new ParticipantInSomething(x.Rank, x.Kind, x.Part.Name)).ToList();
            return c;
        }

        public void CategoryAdd(string name, int rank)
        {
            Categories.Add(new CategoryInSomething(rank, name));
        }

        public void GenreAdd(string name, int rank)
        {
            Genres.Add(new GenreInSomething(rank, name));
        }

        public void ParticipantAdd(Participant participant, ParticipantKind kind, int rank)
        {
            Participants.Add(new ParticipantInSomething(rank, kind, participant.Name));
        }

        /// <summary>
        /// Sorts by rank (rank 0, "appended", after the ranked ones), drops repeated names and
        /// renumbers 1..n.
        /// </summary>
        public void GenresRectify()
        {
            Genres = Rectify(Genres, x => x.Rank, x => x.Name);
            for (int i = 0; i < Genres.Count; i++)
            {
                Genres[i].Rank = i + 1;
            }
        }

        /// <summary>
        /// As GenresRectify; a duplicate is the same participant in the same kind.
        /// </summary>
        public void ParticipantsRectify()
        {
            Participants = Rectify(Participants, x => x.Rank, x => x.Kind + "|" + x.Part.Name);
            for (int i = 0; i < Participants.Count; i++)
            {
                Participants[i].Rank = i + 1;
            }
        }

        private static List<T> Rectify<T>(List<T> list, Func<T, int> rank, Func<T, string> key)
        {
            return list.OrderBy(x => rank(x) > 0 ? rank(x) : int.MaxValue).GroupBy(key).Select(g => g.First()).ToList();
        }
    }
}
