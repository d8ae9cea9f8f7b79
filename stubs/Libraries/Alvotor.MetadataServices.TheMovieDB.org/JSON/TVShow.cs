// Stand-in for the TheMovieDB.org client library: the v3 TV show answer (/tv/{id}).
using System.Collections.Generic;

namespace Alvotor.MetadataServices.TheMovieDB.org.JSON
{
    public class TVShow
    {
        public long id { get; set; }
        public string name { get; set; }
        public string original_name { get; set; }
        public string overview { get; set; }
        public string first_air_date { get; set; }
        public string poster_path { get; set; }
        public List<Genre> genres { get; set; } = new List<Genre>();
        public List<Creator> created_by { get; set; } = new List<Creator>();
        /// <summary>Minutes.</summary>
        public List<int> episode_run_time { get; set; } = new List<int>();
        public List<string> origin_country { get; set; } = new List<string>();
    }

    public class Creator
    {
        public string name { get; set; }
    }
}
