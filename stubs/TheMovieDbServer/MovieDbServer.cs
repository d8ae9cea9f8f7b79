// Stand-in for the TheMovieDB.org v3 web API: serves a small catalogue over HTTP on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace TheMovieDbServer
{
    /// <summary>
    /// Answers /3/configuration, /3/search/movie, /3/search/tv, /3/movie/{id}, /3/tv/{id},
    /// /3/tv/{id}/season/{s}/episode/{e}, /3/tv/{id}/content_ratings and /t/p/{size}/{file}.jpg
    /// from catalogue.json ({"movies":[movie with credits], "tv":[show with "episodes" and
    /// "content_ratings"]}). Anything else answers 404. Requests are handled one at a time.
    /// </summary>
    public class MovieDbServer : IDisposable
    {
        private const int PageSize = 20;
        private static readonly string[] PosterSizes = { "w92", "w154", "w185", "w342", "w500", "w780", "original" };

        private readonly int _port;
        private readonly JsonArray _movies;
        private readonly JsonArray _shows;
        private readonly byte[] _placeholder;
        private HttpListener _listener;
        private Thread _thread;

        /// <param name="cataloguePath">Defaults to catalogue.json beside this assembly.</param>
        public MovieDbServer(int port, string cataloguePath = null)
        {
            _port = port;
            JsonNode catalogue = JsonNode.Parse(File.ReadAllText(cataloguePath ?? Path.Combine(AppContext.BaseDirectory, "catalogue.json")));
            _movies = catalogue["movies"].AsArray();
            _shows = catalogue["tv"].AsArray();
            using (Stream s = typeof(MovieDbServer).Assembly.GetManifestResourceStream("placeholder.jpg"))
            using (MemoryStream ms = new MemoryStream())
            {
                s.CopyTo(ms);
                _placeholder = ms.ToArray();
            }
        }

        public void Start()
        {
            if (_listener != null) return;
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://127.0.0.1:" + _port + "/");
            // The client's default address names localhost, and HttpListener matches the Host header.
            _listener.Prefixes.Add("http://localhost:" + _port + "/");
            _listener.Start();
            HttpListener listener = _listener;
            _thread = new Thread(() => Serve(listener)) { IsBackground = true, Name = "TheMovieDbServer" };
            _thread.Start();
        }

        public void Stop()
        {
            if (_listener == null) return;
            _listener.Close();
            _listener = null;
            _thread.Join(2000);
        }

        public void Dispose()
        {
            Stop();
        }

        private void Serve(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; } // closed by Stop
                try
                {
                    Handle(ctx);
                }
                catch (Exception err)
                {
                    try { Answer(ctx, 500, Status(err.Message)); } catch { }
                }
            }
        }

        /// <summary>
        /// No api_key or language parameter is read, so nothing is refused for a missing key and no
        /// text is translated; TheMovieDB requires a key and localizes fields by language.
        /// </summary>
        private void Handle(HttpListenerContext ctx)
        {
            string[] p = ctx.Request.Url.AbsolutePath.Trim('/').Split('/');
            NameValueCollection q = ctx.Request.QueryString;
            long id = p.Length > 2 && long.TryParse(p[2], out long n) ? n : -1;

            // Every .jpg path under /t/p gets the same placeholder bytes whatever size or file it
            // names, whereas TheMovieDB's image server returns the picture the path names.
            if (p.Length == 4 && p[0] == "t" && p[1] == "p" && p[3].EndsWith(".jpg", StringComparison.OrdinalIgnoreCase))
            {
                ctx.Response.ContentType = "image/jpeg";
                Write(ctx, 200, _placeholder);
                return;
            }
            if (p.Length < 2 || p[0] != "3") { NotFound(ctx); return; }

            if (p.Length == 2 && p[1] == "configuration")
            {
                // secure_base_url here is the same plain http address, and only poster sizes are
                // listed; TheMovieDB gives an https address and also lists backdrop, logo, profile
                // and still sizes.
                string images = "http://127.0.0.1:" + _port + "/t/p/";
                Answer(ctx, 200, new JsonObject
                {
                    ["images"] = new JsonObject
                    {
                        ["base_url"] = images,
                        ["secure_base_url"] = images,
                        ["poster_sizes"] = new JsonArray(PosterSizes.Select(s => (JsonNode)s).ToArray())
                    }
                });
            }
            else if (p.Length == 3 && p[1] == "search" && p[2] == "movie")
            {
                bool adult = string.Equals(q["include_adult"], "true", StringComparison.OrdinalIgnoreCase);
                Answer(ctx, 200, Search(q, _movies, "title", "original_title", "release_date", q["year"],
                    m => adult || !(bool)m["adult"], "id", "title", "original_title", "release_date", "poster_path", "adult", "overview"));
            }
            else if (p.Length == 3 && p[1] == "search" && p[2] == "tv")
            {
                Answer(ctx, 200, Search(q, _shows, "name", "original_name", "first_air_date", q["first_air_date_year"],
                    s => true, "id", "name", "original_name", "first_air_date", "poster_path", "origin_country", "overview"));
            }
            else if (p.Length == 3 && p[1] == "movie" && Find(_movies, id) is JsonObject movie)
            {
                JsonObject answer = movie.DeepClone().AsObject();
                if (!(q["append_to_response"] ?? "").Split(',').Contains("credits")) answer.Remove("credits");
                Answer(ctx, 200, answer);
            }
            else if (p[1] == "tv" && Find(_shows, id) is JsonObject show)
            {
                if (p.Length == 3)
                {
                    JsonObject answer = show.DeepClone().AsObject();
                    answer.Remove("episodes");
                    answer.Remove("content_ratings");
                    Answer(ctx, 200, answer);
                }
                else if (p.Length == 4 && p[3] == "content_ratings")
                    Answer(ctx, 200, new JsonObject { ["id"] = id, ["results"] = show["content_ratings"].DeepClone() });
                else if (p.Length == 7 && p[3] == "season" && p[5] == "episode" && int.TryParse(p[4], out int sn) && int.TryParse(p[6], out int en)
                    && show["episodes"].AsArray().FirstOrDefault(e => (int)e["season_number"] == sn && (int)e["episode_number"] == en) is JsonNode episode)
                    Answer(ctx, 200, episode.DeepClone());
                else
                    NotFound(ctx);
            }
            else
                NotFound(ctx);
        }

        /// <summary>
        /// One page of the items whose title or original title holds the query (ignoring case),
        /// released in the given year when one is given, each cut down to the given fields.
        /// </summary>
        private static JsonObject Search(NameValueCollection q, JsonArray items, string title, string originalTitle, string date, string year,
            Func<JsonNode, bool> allowed, params string[] fields)
        {
            string query = (q["query"] ?? "").Trim();
            int page = int.TryParse(q["page"], out int pg) && pg > 1 ? pg : 1;
            List<JsonNode> hits = query.Length == 0 ? new List<JsonNode>() : items.Where(i =>
                (((string)i[title] ?? "").Contains(query, StringComparison.OrdinalIgnoreCase) || ((string)i[originalTitle] ?? "").Contains(query, StringComparison.OrdinalIgnoreCase))
                && (string.IsNullOrEmpty(year) || ((string)i[date] ?? "").StartsWith(year.Trim() + "-"))
                && allowed(i)).ToList();
            JsonArray results = new JsonArray();
            foreach (JsonNode hit in hits.Skip((page - 1) * PageSize).Take(PageSize))
            {
                JsonObject entry = new JsonObject();
                // Results keep only the listed fields; TheMovieDB's search results also carry
                // fields such as popularity and vote_average.
                foreach (string f in fields) entry[f] = hit[f]?.DeepClone();
                results.Add(entry);
            }
            return new JsonObject
            {
                ["page"] = page,
                ["results"] = results,
                ["total_pages"] = (hits.Count + PageSize - 1) / PageSize,
                ["total_results"] = hits.Count
            };
        }

        private static JsonNode Find(JsonArray items, long id)
        {
            return items.FirstOrDefault(i => (long)i["id"] == id);
        }

        private static JsonObject Status(string message)
        {
            return new JsonObject { ["success"] = false, ["status_message"] = message };
        }

        private static void NotFound(HttpListenerContext ctx)
        {
            Answer(ctx, 404, new JsonObject { ["success"] = false, ["status_code"] = 34, ["status_message"] = "The resource you requested could not be found." });
        }

        private static void Answer(HttpListenerContext ctx, int status, JsonNode body)
        {
            ctx.Response.ContentType = "application/json; charset=utf-8";
            Write(ctx, status, Encoding.UTF8.GetBytes(body.ToJsonString()));
        }

        private static void Write(HttpListenerContext ctx, int status, byte[] body)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }
    }
}
