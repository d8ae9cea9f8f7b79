// Stand-in for the Alvotor.MetadataServices.Generic library: one TV show search hit as a list row.
using JSON = Alvotor.MetadataServices.TheMovieDB.org.JSON;

namespace Alvotor.MetadataServices.Generic
{
    public class SearchTVShows_Entry
    {
        public long Id { get; private set; }
        public string Name { get; private set; }
        /// <summary>The first air date as the service gives it ("yyyy-mm-dd").</summary>
        public string Date_FirstAired { get; private set; }
        /// <summary>The countries of origin, comma separated (e.g. "US, GB").</summary>
        public string CountryOfOrigin { get; private set; }
        public string Source_AsString { get { return "TheMovieDB.org"; } }
        /// <summary>Poster address, set by whoever knows the image server.</summary>
        public string ArtUrl { get; set; }

        public SearchTVShows_Entry(JSON.SearchTVShows_Entry entry)
        {
            Id = entry.id;
            Name = entry.name;
            Date_FirstAired = entry.first_air_date;
            CountryOfOrigin = entry.origin_country == null ? "" : string.Join(", ", entry.origin_country);
        }
    }
}
