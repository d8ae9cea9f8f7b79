// Stand-in for the Alvotor.MetadataServices.Generic library: one movie search hit as a list row.
using JSON = Alvotor.MetadataServices.TheMovieDB.org.JSON;

namespace Alvotor.MetadataServices.Generic
{
    public class SearchMovies_Entry
    {
        public long Id { get; private set; }
        public string Title { get; private set; }
        /// <summary>The release date as the service gives it ("yyyy-mm-dd").</summary>
        public string Date_Released { get; private set; }
        public bool Adult { get; private set; }
        public string Source_AsString { get { return "TheMovieDB.org"; } }
        /// <summary>Poster address, set by whoever knows the image server.</summary>
        public string ArtUrl { get; set; }

        public SearchMovies_Entry(JSON.SearchMovies_Entry entry)
        {
            Id = entry.id;
            Title = entry.title;
            Date_Released = entry.release_date;
            Adult = entry.adult;
        }
    }
}
