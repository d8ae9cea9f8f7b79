// Stand-in for the TheMovieDB.org client library: the v3 movie search answer (/search/movie).
using System.Collections.Generic;

namespace Alvotor.MetadataServices.TheMovieDB.org.JSON
{
    public class SearchMovies
    {
        public int page { get; set; }
        public List<SearchMovies_Entry> results { get; set; } = new List<SearchMovies_Entry>();
        public int total_pages { get; set; }
        public int total_results { get; set; }
    }

    public class SearchMovies_Entry
    {
        public long id { get; set; }
        public string title { get; set; }
        public string original_title { get; set; }
        public string release_date { get; set; }
        public string poster_path { get; set; }
        public bool adult { get; set; }
        public string overview { get; set; }
    }
}
