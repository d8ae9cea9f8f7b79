// Stand-in for the EltaTo.AMS.ClientTools.Agent.Video.Import library: what an import is (media bundle, metadata source, cover art).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EltaTo.Media.Video;

namespace EltaTo.AMS.ClientTools.Agent.Video.Import
{
    public class IdentificationInformation
    {
        // Cover art bytes keyed by lower-case MD5; locked, as fetchers fill it on worker threads.
        private readonly Dictionary<string, byte[]> _coverArts = new Dictionary<string, byte[]>();

        public IdentificationInformation(VMediumBundle mediumBundle, Dictionary<string, MemoryStream> coverArts, string levelDescription)
        {
            MediumBundle = mediumBundle;
            LevelDescription = levelDescription;
            if (coverArts != null)
            {
                foreach (var art in coverArts)
                {
                    AddCoverArt(art.Key, art.Value);
                }
            }
        }

        public VMediumBundle MediumBundle { get; private set; }
        /// <summary>
        /// Where the metadata came from, e.g. "TheMovieDB.org".
        /// </summary>
        public string LevelDescription { get; private set; }

        /// <summary>
        /// New streams holding a copy of each cover art, keyed by lower-case MD5.
        /// </summary>
        public Dictionary<string, MemoryStream> CopyOfCoverArts
        {
            get { lock (_coverArts) return _coverArts.ToDictionary(a => a.Key, a => new MemoryStream(a.Value)); }
        }

        public bool HasCoverArt(string md5)
        {
            lock (_coverArts) return md5 != null && _coverArts.ContainsKey(md5.ToLowerInvariant());
        }

        /// <summary>
        /// Stores the whole stream, whatever its position.
        /// </summary>
        public void AddCoverArt(string md5, MemoryStream art)
        {
            if (md5 != null && art != null)
            {
                lock (_coverArts) _coverArts[md5.ToLowerInvariant()] = art.ToArray();
            }
        }

        /// <summary>
        /// A null or missing file is ignored.
        /// </summary>
        public void AddCoverArt(string md5, FileInfo art)
        {
            if (md5 != null && art != null && System.IO.File.Exists(art.FullName))
            {
                byte[] bytes = System.IO.File.ReadAllBytes(art.FullName);
                lock (_coverArts) _coverArts[md5.ToLowerInvariant()] = bytes;
            }
        }

        public void ClearCoverArt()
        {
            lock (_coverArts) _coverArts.Clear();
        }

        /// <summary>
        /// Keeps only the art that the medium, a program or a series points at.
        /// </summary>
        public void ClearUnusedCoverArt()
        {
            var used = new HashSet<string>();
            if (MediumBundle != null)
            {
                var items = new List<EltaTo.Media.Generic.MediaItemWithArt> { MediumBundle.Medium };
                items.AddRange(MediumBundle.Programs);
                items.AddRange(MediumBundle.Series);
                used.UnionWith(items.Where(i => i != null && !string.IsNullOrEmpty(i.ArtMD5)).Select(i => i.ArtMD5.ToLowerInvariant()));
            }
            lock (_coverArts)
            {
                foreach (string md5 in _coverArts.Keys.Where(k => !used.Contains(k)).ToList())
                {
                    _coverArts.Remove(md5);
                }
            }
        }

        /// <summary>
        /// The decoded (frozen) image; null when absent or undecodable.
        /// </summary>
        public ImageSource GetCoverArt(string md5)
        {
            byte[] bytes = null;
            lock (_coverArts)
            {
                if (md5 == null || !_coverArts.TryGetValue(md5.ToLowerInvariant(), out bytes))
                {
                    return null;
                }
            }
            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(bytes);
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch
            {
                return null;
            }
        }
    }
}
