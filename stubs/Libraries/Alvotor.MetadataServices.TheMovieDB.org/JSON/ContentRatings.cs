// Stand-in for the TheMovieDB.org client library: the v3 content ratings answer (/tv/{id}/content_ratings).
using System.Collections.Generic;

namespace Alvotor.MetadataServices.TheMovieDB.org.JSON
{
    public class ContentRatings
    {
        public long id { get; set; }
        public List<ContentRating> results { get; set; } = new List<ContentRating>();
    }

    public class ContentRating
    {
        /// <summary>Country code, e.g. "US".</summary>
        public string iso_3166_1 { get; set; }
        /// <summary>E.g. "TV-14".</summary>
        public string rating { get; set; }
    }
}
