// Stand-in for the Alvotor.Utilities.MediaIDServices.DeductionTools library: deduces title, year, season and episodes from a file name.
using System.Linq;
using System.Text.RegularExpressions;

namespace Alvotor.Utilities.MediaIDServices.DeductionTools
{
    public static class DeductionTool_ForFiles
    {
        // S01E02, S01 E02, S02E03-E05, S02E03-05, S02E03E04E05
        private static readonly Regex SxxExx = new Regex(@"\bS(?<s>\d{1,2})[ ]?E(?<e>\d{1,3})(?:(?:-?E|-)(?<e>\d{1,3})(?!\d))*(?![A-Za-z0-9])", RegexOptions.IgnoreCase);
        // 1x02, 1x02-03, 1x02-1x03
        private static readonly Regex NxNN = new Regex(@"\b(?<s>\d{1,2})x(?<e>\d{1,3})(?:-(?:\d{1,2}x)?(?<e>\d{1,3}))*\b", RegexOptions.IgnoreCase);
        // A year, bare or in brackets, not part of a longer number.
        private static readonly Regex Year = new Regex(@"[\(\[]?(?<!\d)(?<y>19\d\d|20\d\d)(?!\d)[\)\]]?");
        // Release tags: in a title that no year or episode marker ends, everything from the first
        // one on is not part of the title, unless that would leave no title.
        private static readonly Regex Tag = new Regex(@"(?<![A-Za-z0-9])(2160p|1080p|1080i|720p|576p|480p|4k|uhd|x ?26[45]|h ?26[45]|hevc|avc|xvid|divx|blu-?ray|bd-?rip|br-?rip|bdremux|remux|dvd-?rip|dvd|web-?dl|web-?rip|web|hdtv|hd-?rip|hdr|10bit|aac|ac3|dts|proper|repack|extended|unrated|internal|limited)(?![A-Za-z0-9])", RegexOptions.IgnoreCase);

        /// <summary>
        /// Unknown values are 0 (title ""); a single episode has last == first.
        /// </summary>
        public static void Deduce_FromFileName(string fileName, out string title, out bool isTV, out int year, out int season, out int episodeFirst, out int episodeLast)
        {
            isTV = false;
            year = season = episodeFirst = episodeLast = 0;

            // Drop any folder part and an extension (2-5 characters, not all digits).
            string name = fileName ?? "";
            name = name.Substring(name.LastIndexOfAny(new[] { '/', '\\' }) + 1);
            Match ext = Regex.Match(name, @"\.([A-Za-z0-9]{2,5})$");
            if (ext.Success && !ext.Groups[1].Value.All(char.IsDigit))
            {
                name = name.Substring(0, ext.Index);
            }
            name = Regex.Replace(name.Replace('.', ' ').Replace('_', ' '), @"\s+", " ").Trim();

            Match tv = SxxExx.Match(name);
            if (!tv.Success)
            {
                tv = NxNN.Match(name);
            }
            if (tv.Success)
            {
                isTV = true;
                season = int.Parse(tv.Groups["s"].Value);
                var episodes = tv.Groups["e"].Captures.Select(c => int.Parse(c.Value)).ToList();
                episodeFirst = episodes[0];
                episodeLast = episodes.Max();
                name = name.Substring(0, tv.Index);
            }

            // The last year with something before it ends the title ("2001 A Space Odyssey 1968").
            Match y = Year.Matches(name).LastOrDefault(m => Clean(name.Substring(0, m.Index)).Length > 0);
            if (y != null)
            {
                year = int.Parse(y.Groups["y"].Value);
                name = name.Substring(0, y.Index);
            }

            Match tag = Tag.Match(name);
            if (!isTV && y == null && tag.Success && Clean(name.Substring(0, tag.Index)).Length > 0)
            {
                name = name.Substring(0, tag.Index);
            }
            title = Clean(name);
        }

        private static string Clean(string s)
        {
            return s.Trim(' ', '-', '(', '[', ')', ']', '+', ',').Trim();
        }
    }
}
