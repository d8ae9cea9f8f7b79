// Stand-in for the TheMovieDB.org client library: the v3 TV show search answer (/search/tv).
using System.Collections.Generic;

namespace Alvotor.MetadataServices.TheMovieDB.org.JSON
{
    public class SearchTVShows
    {
        public int page { get; set; }
        public List<SearchTVShows_Entry> results { get; set; } = new List<SearchTVShows_Entry>();
        public int total_pages { get; set; }
        public int total_results { get; set; }
    }

    public class SearchTVShows_Entry
    {
        public long id { get; set; }
        public string name { get; set; }
        public string original_name { get; set; }
        public string first_air_date { get; set; }
        public string poster_path { get; set; }
        public List<string> origin_country { get; set; } = new List<string>();
        public string overview { get; set; }
    }
}
