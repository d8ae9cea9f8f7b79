// Stand-in for the TheMovieDB.org client library: the v3 episode answer (/tv/{id}/season/{s}/episode/{e}).
using System.Collections.Generic;

namespace Alvotor.MetadataServices.TheMovieDB.org.JSON
{
    public class Episode
    {
        public long id { get; set; }
        public string name { get; set; }
        public string overview { get; set; }
        public string air_date { get; set; }
        public int season_number { get; set; }
        public int episode_number { get; set; }
        public string still_path { get; set; }
        public List<Crew> crew { get; set; } = new List<Crew>();
        public List<Cast> guest_stars { get; set; } = new List<Cast>();
    }
}
