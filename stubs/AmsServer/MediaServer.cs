// Stand-in for the AMS media server: its HTTP JSON API over a db.json state, and its SNEBS datagrams.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace AmsServer
{
    /// <summary>
    /// Serves http://127.0.0.1:{port}/ from {data}/db.json (seeded from seed.json beside the
    /// assembly), one local storage location {data}/storage and the art files {data}/art/{md5}.jpg.
    /// Announces itself on SNEBS (join, update every 10 s, leave) and sends a message for every
    /// list entry an import adds.
    /// </summary>
    public class MediaServer : IDisposable
    {
        // A blank 8x12 JPEG: the seeded series' cover art.
        private const string BlankJpeg = "/9j/4AAQSkZJRgABAQAAAQABAAD/2wBDABALDA4MChAODQ4SERATGCgaGBYWGDEjJR0oOjM9PDkzODdASFxOQERXRTc4UG1RV19iZ2hnPk1xeXBkeFxlZ2P/wAALCAAMAAgBAREA/8QAFQABAQAAAAAAAAAAAAAAAAAAAAf/xAAUEAEAAAAAAAAAAAAAAAAAAAAA/9oACAEBAAA/AKAP/9k=";

        private readonly int _port;
        private readonly object _locker = new object();
        private readonly UdpClient _udp = new UdpClient();
        private HttpListener _listener;
        private Timer _timer;
        private Database _db;

        public MediaServer(string dataFolder, int port)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            _port = port;
        }

        public string DataFolder { get; private set; }

        private string StorageFolder
        {
            get { return Path.Combine(DataFolder, "storage"); }
        }

        private string DbFile
        {
            get { return Path.Combine(DataFolder, "db.json"); }
        }

        public static int SnebsPort
        {
            get
            {
                int port;
                return int.TryParse(Environment.GetEnvironmentVariable("SNEBS_PORT"), out port) ? port : 47800;
            }
        }

        public void Start()
        {
            Directory.CreateDirectory(StorageFolder);
            Directory.CreateDirectory(Path.Combine(DataFolder, "art"));
            if (File.Exists(DbFile))
            {
                _db = JsonSerializer.Deserialize<Database>(File.ReadAllText(DbFile));
            }
            else
            {
                _db = JsonSerializer.Deserialize<Database>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
                byte[] art = Convert.FromBase64String(BlankJpeg);
                string md5 = Convert.ToHexStringLower(MD5.HashData(art));
                File.WriteAllBytes(ArtFile(md5), art);
                foreach (SeriesEntry series in _db.Series.Where(s => string.IsNullOrEmpty(s.ArtMD5)))
                {
                    series.ArtMD5 = md5;
                }
                Save();
            }
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://127.0.0.1:" + _port + "/");
            _listener.Start();
            HttpListener listener = _listener;
            Thread thread = new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch
                    {
                        return;
                    }
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
            });
            thread.IsBackground = true;
            thread.Start();
            Announce("join");
            _timer = new Timer(_ => Announce("update"), null, 10000, 10000);
        }

        /// <summary>
        /// Says leave and stops listening. Safe to call more than once.
        /// </summary>
        public void Stop()
        {
            lock (_locker)
            {
                if (_listener == null)
                {
                    return;
                }
                _timer.Dispose();
                Announce("leave");
                _listener.Close();
                _listener = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.Trim('/');
            int status = 200;
            byte[] answer;
            string type = "application/json";
            try
            {
                lock (_locker)
                {
                    answer = Answer(request, path, ref status, ref type);
                }
            }
            catch (Exception e)
            {
                bool bad = e is JsonException || e is FormatException || e is InvalidDataException || e is InvalidOperationException;
                status = bad ? 400 : 500;
                answer = Json(new { Error = e.Message });
            }
            Console.WriteLine(request.HttpMethod + " " + request.Url.PathAndQuery + " -> " + status);
            try
            {
                context.Response.StatusCode = status;
                context.Response.ContentType = type;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
            catch
            {
                // The client has gone.
            }
        }

        private byte[] Answer(HttpListenerRequest request, string path, ref int status, ref string type)
        {
            NameValueCollection q = request.QueryString;
            if (request.HttpMethod == "POST" && path == "video/import")
            {
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    Import(JsonNode.Parse(reader.ReadToEnd()));
                }
                return Json(new { Ok = true });
            }
            if (request.HttpMethod == "GET")
            {
                switch (path)
                {
                    case "storage/report": return Json(new { Locations = Locations(0) });
                    case "storage/select": return Json(new { Locations = Locations(long.Parse(q["bytes"] ?? "0")) });
                    case "video/categories": return Page(_db.Categories, q);
                    case "video/genres": return Page(_db.Genres, q);
                    case "video/participants": return Page(_db.Participants, q);
                    case "video/series": return Page(_db.Series, q);
                }
                string md5 = path.StartsWith("art/") ? path.Substring(4).ToLowerInvariant() : null;
                if (IsMd5(md5) && File.Exists(ArtFile(md5)))
                {
                    // The stand-in keeps one size of each image, whatever height and width are asked for.
                    type = "image/jpeg";
                    return File.ReadAllBytes(ArtFile(md5));
                }
            }
            status = 404;
            return Json(new { Error = "Not found: " + request.HttpMethod + " /" + path });
        }

        /// <summary>
        /// The storage location (as StorageLocation JSON, Kind 0 = Local) when it has at least
        /// the given free bytes. Address and Folder split the path at the volume separator, as
        /// StorageLocation(path) does: "D:\Media" gives "D" and "\Media", "/srv/media" "" and "srv/media".
        /// </summary>
        private List<object> Locations(long bytes)
        {
            DriveInfo drive = new DriveInfo(StorageFolder);
            int i = StorageFolder.IndexOf(Path.VolumeSeparatorChar);
            List<object> list = new List<object>();
            if (drive.AvailableFreeSpace >= bytes)
            {
                list.Add(new { Guid = _db.StorageGuid, Kind = 0, Address = StorageFolder.Substring(0, i), Folder = StorageFolder.Substring(i + 1), FreeSpace = drive.AvailableFreeSpace, Capacity = drive.TotalSize });
            }
            return list;
        }

        private static byte[] Page<T>(List<T> items, NameValueCollection q)
        {
            int first = int.Parse(q["first"] ?? "0");
            int count = int.Parse(q["count"] ?? "-1");
            return Json(new { Items = items.Skip(first).Take(count < 0 ? int.MaxValue : count), Total = items.Count });
        }

        /// <summary>
        /// Registers an imported medium: adds its new series, genres, participants and categories,
        /// stores its art, records the medium, saves, then sends a SNEBS message per addition.
        /// </summary>
        private void Import(JsonNode request)
        {
            JsonNode bundle = request["Bundle"] ?? throw new InvalidDataException("Bundle missing");
            Guid location = Guid.Parse((string)request["Location"] ?? "");
            // Guid.Empty: a medium outside the server's storage (a folder of the user's, or
            // indexed where it is), recorded with its full path.
            if (location != _db.StorageGuid && location != Guid.Empty)
            {
                throw new InvalidDataException("Unknown storage location " + location);
            }
            List<string[]> added = new List<string[]>();
            foreach (JsonNode series in Nodes(bundle["Series"]))
            {
                Guid guid = Guid.Parse((string)series["Guid"]);
                if (!_db.Series.Any(s => s.Guid == guid))
                {
                    _db.Series.Add(new SeriesEntry { Guid = guid, Title = (string)series["Title"], TitleDisplay = (string)series["TitleDisplay"], Description = (string)series["Description"], ArtMD5 = (string)series["ArtMD5"] });
                    added.Add(new[] { "VIDEO_SERIES_ADDED", guid.ToString() });
                }
            }
            foreach (JsonNode program in Nodes(bundle["Programs"]))
            {
                AddNames(_db.Genres, Nodes(program["Genres"]).Select(g => (string)g["Name"]), "GENRE_ADDED", added);
                AddNames(_db.Participants, Nodes(program["Participants"]).Select(p => (string)p["Part"]?["Name"]), "PARTICIPANT_ADDED", added);
                AddNames(_db.Categories, Nodes(program["Categories"]).Select(c => (string)c["Name"]), "CATEGORY_ADDED", added);
            }
            foreach (KeyValuePair<string, JsonNode> art in (request["Art"] as JsonObject) ?? new JsonObject())
            {
                if (IsMd5(art.Key.ToLowerInvariant()))
                {
                    File.WriteAllBytes(ArtFile(art.Key.ToLowerInvariant()), Convert.FromBase64String((string)art.Value));
                }
            }
            JsonNode medium = bundle["Medium"];
            Guid mediumGuid = Guid.Parse((string)medium?["Guid"] ?? Guid.Empty.ToString());
            _db.Media.RemoveAll(m => m.Guid == mediumGuid && mediumGuid != Guid.Empty);
            _db.Media.Add(new MediumEntry { Guid = mediumGuid, Title = (string)medium?["Title"], Location = location, Path = (string)request["Path"] });
            Save();
            foreach (string[] message in added)
            {
                Announce("message", message[0], message[1]);
            }
        }

        private static IEnumerable<JsonNode> Nodes(JsonNode array)
        {
            return array == null ? Enumerable.Empty<JsonNode>() : array.AsArray().Where(n => n != null);
        }

        private static void AddNames(List<string> list, IEnumerable<string> names, string uri, List<string[]> added)
        {
            foreach (string name in names.Where(n => !string.IsNullOrWhiteSpace(n)))
            {
                if (!list.Contains(name, StringComparer.OrdinalIgnoreCase))
                {
                    list.Add(name);
                    added.Add(new[] { uri, name });
                }
            }
        }

        private void Save()
        {
            File.WriteAllText(DbFile, JsonSerializer.Serialize(_db, new JsonSerializerOptions { WriteIndented = true }));
        }

        private string ArtFile(string md5)
        {
            return Path.Combine(DataFolder, "art", md5 + ".jpg");
        }

        private static bool IsMd5(string text)
        {
            return text != null && text.Length == 32 && text.All(Uri.IsHexDigit);
        }

        private static byte[] Json(object value)
        {
            return JsonSerializer.SerializeToUtf8Bytes(value);
        }

        /// <summary>
        /// Sends one SNEBS datagram about this server to 127.0.0.1:SNEBS_PORT.
        /// </summary>
        private void Announce(string kind, string uri = null, string body = null)
        {
            JsonObject o = new JsonObject { ["kind"] = kind, ["svcClass"] = "MediaServer", ["svcId"] = "AkemiServer", ["niceName"] = "AMS Server (stand-in)", ["ip"] = "127.0.0.1", ["port"] = _port };
            if (uri != null)
            {
                o["uri"] = uri;
                o["body"] = body;
            }
            byte[] data = Encoding.UTF8.GetBytes(o.ToJsonString());
            try
            {
                _udp.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, SnebsPort));
            }
            catch (Exception e)
            {
                Console.WriteLine("SNEBS " + kind + " not sent: " + e.Message);
            }
        }

        /// <summary>
        /// The state kept in db.json (and the shape of seed.json).
        /// </summary>
        private class Database
        {
            public Guid StorageGuid { get; set; }
            public List<string> Categories { get; set; } = new List<string>();
            public List<string> Genres { get; set; } = new List<string>();
            public List<string> Participants { get; set; } = new List<string>();
            public List<SeriesEntry> Series { get; set; } = new List<SeriesEntry>();
            public List<MediumEntry> Media { get; set; } = new List<MediumEntry>();
        }

        /// <summary>
        /// A series as the VSeries JSON of the contract.
        /// </summary>
        private class SeriesEntry
        {
            public Guid Guid { get; set; }
            public string Title { get; set; }
            public string TitleDisplay { get; set; }
            public string Description { get; set; }
            public string ArtMD5 { get; set; }
        }

        private class MediumEntry
        {
            public Guid Guid { get; set; }
            public string Title { get; set; }
            public Guid Location { get; set; }
            public string Path { get; set; }
        }
    }
}
