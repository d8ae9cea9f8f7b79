// Stand-in for the TheMovieDB.org client library: a synchronous HTTP JSON client of the v3 web API.
using Alvotor.MetadataServices.TheMovieDB.org.JSON;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Alvotor.MetadataServices.TheMovieDB.org
{
    /// <summary>
    /// Calls the v3 API at THEMOVIEDB_API_URL (default http://localhost:47802/3), sending
    /// THEMOVIEDB_API_KEY as api_key when it is set. Both are read at construction. Calls block;
    /// a non-success status throws HttpRequestException. Safe to use from several threads.
    /// </summary>
    public class TheMovieDBTool
    {
        private readonly HttpClient _http = new HttpClient();
        // The service sends null for some numbers ("runtime": null); they read as 0.
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Converters = { new NullAsZero<int>(), new NullAsZero<long>() } };
        private readonly string _apiBase;
        private readonly string _apiKey;

        // Image server settings; replaced together by FetchConfiguration.
        private readonly object _configLock = new object();
        private string _imageBase;
        private List<string> _posterSizes = new List<string> { "w92", "w154", "w185", "w342", "w500", "w780", "original" };

        public string PreferredLanguage { get; set; }
        public bool IncludeAdult { get; set; }

        public TheMovieDBTool()
        {
            string url = Environment.GetEnvironmentVariable("THEMOVIEDB_API_URL");
            _apiBase = (string.IsNullOrWhiteSpace(url) ? "http://localhost:47802/3" : url.Trim()).TrimEnd('/');
            string key = Environment.GetEnvironmentVariable("THEMOVIEDB_API_KEY");
            _apiKey = string.IsNullOrEmpty(key) ? null : key;
            // Until the configuration arrives, images are assumed beside the API on the same host.
            _imageBase = new Uri(_apiBase).GetLeftPart(UriPartial.Authority) + "/t/p/";
        }

        /// <summary>Reads the image server's base address and poster sizes.</summary>
        public void FetchConfiguration()
        {
            JsonElement images = Get<JsonElement>("/configuration").GetProperty("images");
            string imageBase = null;
            if (images.TryGetProperty("secure_base_url", out JsonElement secure) && secure.ValueKind == JsonValueKind.String) imageBase = secure.GetString();
            if (imageBase == null && images.TryGetProperty("base_url", out JsonElement plain) && plain.ValueKind == JsonValueKind.String) imageBase = plain.GetString();
            List<string> sizes = null;
            if (images.TryGetProperty("poster_sizes", out JsonElement ps) && ps.ValueKind == JsonValueKind.Array)
                sizes = ps.EnumerateArray().Select(s => s.GetString()).Where(s => !string.IsNullOrEmpty(s)).ToList();
            lock (_configLock)
            {
                if (!string.IsNullOrEmpty(imageBase)) _imageBase = imageBase.EndsWith("/") ? imageBase : imageBase + "/";
                if (sizes != null && sizes.Count > 0) _posterSizes = sizes;
            }
        }

        /// <summary>
        /// The poster's address at the smallest poster size at least <paramref name="size"/> pixels
        /// wide (else "original"); null when there is no poster path.
        /// </summary>
        public string PosterUrl(int size, string posterPath)
        {
            if (string.IsNullOrEmpty(posterPath)) return null;
            string imageBase; List<string> sizes;
            lock (_configLock) { imageBase = _imageBase; sizes = _posterSizes; }
            string pick = null; int best = int.MaxValue;
            foreach (string s in sizes)
            {
                if (s.Length > 1 && s[0] == 'w' && int.TryParse(s.Substring(1), out int w) && w >= size && w < best) { best = w; pick = s; }
            }
            if (pick == null) pick = sizes.Contains("original") ? "original" : sizes[sizes.Count - 1];
            return imageBase + pick + "/" + posterPath.TrimStart('/');
        }

        public SearchMovies SearchMovies(string query, string language, bool includeAdult, int year, int page)
        {
            return Get<SearchMovies>("/search/movie", "query", query, "page", page.ToString(), "year", year > 0 ? year.ToString() : null,
                "language", language, "include_adult", includeAdult ? "true" : "false");
        }

        public SearchTVShows SearchTVShows(string query, string language, int year, int page)
        {
            return Get<SearchTVShows>("/search/tv", "query", query, "page", page.ToString(), "first_air_date_year", year > 0 ? year.ToString() : null,
                "language", language);
        }

        /// <summary>The movie with its credits.</summary>
        public Movie FetchMovie(long movieId, string language = null)
        {
            return Get<Movie>("/movie/" + movieId, "append_to_response", "credits", "language", language);
        }

        public TVShow FetchTVShow(long tvShowId, string language = null)
        {
            return Get<TVShow>("/tv/" + tvShowId, "language", language);
        }

        /// <summary>One episode, in the preferred language when one is set; null when the service has no such episode.</summary>
        public Episode FetchTVEpisode(long tvShowId, int season, int episode)
        {
            try
            {
                return Get<Episode>("/tv/" + tvShowId + "/season/" + season + "/episode/" + episode, "language", PreferredLanguage);
            }
            catch (HttpRequestException e) when (e.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }

        public ContentRatings FetchTVContentRating(long tvShowId, string language)
        {
            return Get<ContentRatings>("/tv/" + tvShowId + "/content_ratings", "language", language);
        }

        /// <summary>GETs the API path with the given name/value pairs (null or empty values left out).</summary>
        private T Get<T>(string path, params string[] parameters)
        {
            StringBuilder url = new StringBuilder(_apiBase).Append(path);
            List<string> pairs = new List<string>();
            if (_apiKey != null) pairs.Add("api_key=" + Uri.EscapeDataString(_apiKey));
            for (int i = 0; i + 1 < parameters.Length; i += 2)
            {
                if (!string.IsNullOrEmpty(parameters[i + 1])) pairs.Add(parameters[i] + "=" + Uri.EscapeDataString(parameters[i + 1]));
            }
            if (pairs.Count > 0) url.Append('?').Append(string.Join("&", pairs));

            using (HttpResponseMessage response = _http.Send(new HttpRequestMessage(HttpMethod.Get, url.ToString())))
            {
                response.EnsureSuccessStatusCode();
                using (Stream body = response.Content.ReadAsStream())
                {
                    return JsonSerializer.Deserialize<T>(body, JsonOptions);
                }
            }
        }

        private class NullAsZero<T> : JsonConverter<T> where T : struct
        {
            public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                return reader.TokenType == JsonTokenType.Null ? default(T) : JsonSerializer.Deserialize<T>(ref reader);
            }

            public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
            {
                JsonSerializer.Serialize(writer, value);
            }
        }
    }
}
