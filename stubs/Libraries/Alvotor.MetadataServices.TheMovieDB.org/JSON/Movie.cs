// Stand-in for the TheMovieDB.org client library: the v3 movie answer (/movie/{id}?append_to_response=credits).
using System.Collections.Generic;

namespace Alvotor.MetadataServices.TheMovieDB.org.JSON
{
    public class Movie
    {
        public long id { get; set; }
        public string title { get; set; }
        public string original_title { get; set; }
        public string overview { get; set; }
        /// <summary>"yyyy-mm-dd", or empty when unknown.</summary>
        public string release_date { get; set; }
        /// <summary>Minutes.</summary>
        public int runtime { get; set; }
        public string poster_path { get; set; }
        public bool adult { get; set; }
        public List<Genre> genres { get; set; } = new List<Genre>();
        public Credits credits { get; set; } = new Credits();
    }

    public class Genre
    {
        public long id { get; set; }
        public string name { get; set; }
    }

    public class Credits
    {
        public List<Cast> cast { get; set; } = new List<Cast>();
        public List<Crew> crew { get; set; } = new List<Crew>();
    }

    public class Cast
    {
        public string name { get; set; }
        public string character { get; set; }
        public int order { get; set; }
    }

    public class Crew
    {
        public string name { get; set; }
        public string job { get; set; }
    }
}
