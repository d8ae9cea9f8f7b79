// Stand-in for the Alvotor.MetadataServices.Generic library: the id of a chosen search hit.
using JSON = Alvotor.MetadataServices.TheMovieDB.org.JSON;

namespace Alvotor.MetadataServices.Generic
{
    public class SearchResult
    {
        public long Id { get; private set; }

        public SearchResult(JSON.SearchMovies_Entry entry)
        {
            Id = entry.id;
        }

        public SearchResult(JSON.SearchTVShows_Entry entry)
        {
            Id = entry.id;
        }
    }
}
