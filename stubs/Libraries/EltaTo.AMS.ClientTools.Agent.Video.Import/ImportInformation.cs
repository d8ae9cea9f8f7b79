// Stand-in for the EltaTo.AMS.ClientTools.Agent.Video.Import library: one item of an import (source, identification, destination) and its display texts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Alvotor.MetadataServices.Generic;
using EltaTo.AMS.ClientTools.Agent.Video.ImportEx;
using EltaTo.Media.Generic;
using EltaTo.Media.Video;

namespace EltaTo.AMS.ClientTools.Agent.Video.Import
{
    public class ImportInformation
    {
        /// <summary>
        /// A source not identified yet: an empty identification.
        /// </summary>
        public ImportInformation(SourceInformation source)
            : this(source, new IdentificationInformation(new VMediumBundle(), null, ""), null)
        {
        }

        public ImportInformation(SourceInformation source, IdentificationInformation identification, DestinationInformation destination)
        {
            SourceInfo = source;
            IdentificationInfo = identification;
            DestinationInfo = destination;
        }

        public SourceInformation SourceInfo { get; set; }
        public IdentificationInformation IdentificationInfo { get; set; }
        public DestinationInformation DestinationInfo { get; set; }

        #region Derived values
        private VMediumBundle Bundle
        {
            get { return IdentificationInfo == null ? null : IdentificationInfo.MediumBundle; }
        }

        private VMedium Medium
        {
            get { return Bundle == null ? null : Bundle.Medium; }
        }

        private List<VProgram> Programs
        {
            get { return Bundle == null || Bundle.Programs == null ? new List<VProgram>() : Bundle.Programs; }
        }

        private VSeries SeriesOf(VProgram program)
        {
            return Bundle == null ? null : Bundle.FindSeriesByGuid(program.Series);
        }

        /// <summary>
        /// Episode when any program has a season, else Movie.
        /// </summary>
        public MetadataType Type
        {
            get { return Programs.Any(p => p.Season > 0) ? MetadataType.Episode : MetadataType.Movie; }
        }

        public string TitleDisplay
        {
            get { return FirstOf(Medium == null ? null : Medium.TitleDisplay, Programs.Select(p => p.TitleDisplay).FirstOrDefault()); }
        }

        public string TitleSort
        {
            get { return FirstOf(Medium == null ? null : Medium.Title, Programs.Select(p => p.TitleSort).FirstOrDefault()); }
        }

        /// <summary>
        /// "Season 1, Episode 2" / "Season 1, Episodes 2 - 3" for episodes, the year for a movie.
        /// </summary>
        public string Detail
        {
            get
            {
                var programs = Programs;
                if (programs.Count == 0)
                {
                    return "";
                }
                if (Type == MetadataType.Movie)
                {
                    var date = programs[0].ReleaseDate;
                    return date != null && date.Year > 0 ? date.Year.ToString() : "";
                }
                int first = programs.Min(p => p.Episode), last = programs.Max(p => p.Episode);
                string season = "Season " + programs.First(p => p.Season > 0).Season;
                return first == last ? season + ", Episode " + first : season + ", Episodes " + first + " - " + last;
            }
        }

        /// <summary>
        /// The medium's art, else the first program's, else a series'.
        /// </summary>
        public string ArtMD5
        {
            get
            {
                var arts = new List<string> { Medium == null ? null : Medium.ArtMD5, Programs.Select(p => p.ArtMD5).FirstOrDefault() };
                arts.AddRange(Bundle == null ? new List<string>() : Bundle.Series.Select(s => s.ArtMD5));
                return FirstOf(arts.ToArray());
            }
        }

        public MediumKind MediumKind
        {
            get { return SourceInfo == null ? MediumKind.Generic : SourceInfo.Kind; }
        }

        public string MetadataSource
        {
            get { return IdentificationInfo == null ? "" : IdentificationInfo.LevelDescription ?? ""; }
        }

        /// <summary>
        /// "S01" + separator + "E02", a range "S01_E02-E03"; "" for a movie.
        /// </summary>
        public string SeasonAndEpisodeCode(string separator)
        {
            var programs = Programs.Where(p => p.Season > 0).ToList();
            if (programs.Count == 0)
            {
                return "";
            }
            int first = programs.Min(p => p.Episode), last = programs.Max(p => p.Episode);
            return "S" + programs[0].Season.ToString("00") + separator + "E" + first.ToString("00") + (last > first ? "-E" + last.ToString("00") : "");
        }

        /// <summary>
        /// The destination file or folder, and the server that holds its storage location.
        /// </summary>
        public string DestinationDescription(AMSServerAddress server)
        {
            var d = DestinationInfo;
            if (d == null)
            {
                return "";
            }
            string target = d.File != null ? d.File.FullName : d.Folder != null ? d.Folder.FullName : d.Path ?? "";
            if (d.Location == null || d.Location.Guid == Guid.Empty)
            {
                return target;
            }
            return server == null ? target : target + " (AMS " + server.IPAddress + ":" + server.Port + ")";
        }
        #endregion

        #region List texts (one value per program)
        private string List(string separator, Func<VProgram, string> value)
        {
            return string.Join(separator ?? "", Programs.Select(p => value(p) ?? ""));
        }

        /// <summary>
        /// "Series - Program" per program, or the program's title alone.
        /// </summary>
        public string TitleDisplayList(string separator)
        {
            return List(separator, p =>
            {
                var s = SeriesOf(p);
                return s == null || string.IsNullOrWhiteSpace(s.TitleDisplay) ? p.TitleDisplay : s.TitleDisplay + " - " + p.TitleDisplay;
            });
        }

        public string SeriesTitleDisplayList(string separator)
        {
            return List(separator, p => SeriesOf(p) == null ? "" : SeriesOf(p).TitleDisplay);
        }

        public string ProgramTitleDisplayList(string separator)
        {
            return List(separator, p => p.TitleDisplay);
        }

        /// <summary>
        /// showZero false leaves a season of 0 (a movie) empty.
        /// </summary>
        public string SeasonList(string separator, bool showZero)
        {
            return List(separator, p => p.Season > 0 || showZero ? p.Season.ToString() : "");
        }

        public string EpisodeList(string separator, bool showZero)
        {
            return List(separator, p => p.Episode > 0 || showZero ? p.Episode.ToString() : "");
        }

        public string AspectRatioList(string separator)
        {
            return List(separator, p => AspectRatioHelper.ToLongString(p.VideoAspectRatio));
        }

        public string AudienceRatingList(string separator)
        {
            return List(separator, p => AudienceRatingHelper.ToPrettyString(p.AudienceRating));
        }

        public string ReleaseDateList(string separator)
        {
            return List(separator, p => p.ReleaseDate == null ? "" : p.ReleaseDate.ToString());
        }

        public string RunningTimeList(string separator, string suffix)
        {
            return List(separator, p => p.RunningTime > 0 ? p.RunningTime + suffix : "");
        }

        /// <summary>
        /// Per program: prefix and its genres joined by innerSeparator.
        /// </summary>
        public string GenreList(string separator, string prefix, string innerSeparator)
        {
            return List(separator, p => p.Genres.Count == 0 ? "" : prefix + string.Join(innerSeparator, p.Genres.Select(g => g.Name)));
        }

        /// <summary>
        /// Per program: prefix and its participants (only the actors when actorsOnly) joined by innerSeparator.
        /// </summary>
        public string ParticipantList(string separator, string prefix, string innerSeparator, bool actorsOnly)
        {
            return List(separator, p =>
            {
                var names = p.Participants.Where(x => !actorsOnly || x.Kind == ParticipantKind.Actor).Select(x => x.Part.Display).ToList();
                return names.Count == 0 ? "" : prefix + string.Join(innerSeparator, names);
            });
        }

        /// <summary>
        /// Each plot cut to maxLength characters ("..." marks a cut); 0 or less: no limit.
        /// </summary>
        public string PlotSummaryList(string separator, int maxLength)
        {
            return List(separator, p => maxLength > 0 && p.PlotSummary != null && p.PlotSummary.Length > maxLength ? p.PlotSummary.Substring(0, maxLength).TrimEnd() + "..." : p.PlotSummary);
        }
        #endregion

        #region Defect checks (true when any program lacks the value)
        public bool IsAspectRatioMissing()
        {
            return Programs.Any(p => p.VideoAspectRatio == AspectRatio.None);
        }

        public bool IsReleaseDateMissing()
        {
            return Programs.Any(p => p.ReleaseDate == null || !p.ReleaseDate.IsValid());
        }

        public bool IsRunningTimeMissing()
        {
            return Programs.Any(p => p.RunningTime <= 0);
        }

        public bool IsPlotSummaryMissing()
        {
            return Programs.Any(p => string.IsNullOrWhiteSpace(p.PlotSummary));
        }

        /// <summary>
        /// An episode (or a program linked to a series) without a titled series.
        /// </summary>
        public bool IsSeriesTitleDisplayMissing()
        {
            return Programs.Any(p => (p.Season > 0 || p.Series != Guid.Empty) && (SeriesOf(p) == null || string.IsNullOrWhiteSpace(SeriesOf(p).TitleDisplay)));
        }

        public bool IsProgramTitleDisplayMissing()
        {
            return Programs.Count == 0 || Programs.Any(p => string.IsNullOrWhiteSpace(p.TitleDisplay));
        }

        public bool IsGenreMissing()
        {
            return Programs.Any(p => p.Genres.Count == 0);
        }

        public bool IsParticipantMissing()
        {
            return Programs.Any(p => p.Participants.Count == 0);
        }

        /// <summary>
        /// 2 when a title or the art is missing, 1 when something minor is, else 0.
        /// </summary>
        public int DefectLevel
        {
            get
            {
                if (string.IsNullOrWhiteSpace(TitleDisplay) || string.IsNullOrWhiteSpace(ArtMD5) || IsProgramTitleDisplayMissing() || IsSeriesTitleDisplayMissing())
                {
                    return 2;
                }
                return IsAspectRatioMissing() || IsReleaseDateMissing() || IsRunningTimeMissing() || IsPlotSummaryMissing() || IsGenreMissing() || IsParticipantMissing() ? 1 : 0;
            }
        }

        /// <summary>
        /// A new frozen brush for DefectLevel: white, yellow, red (as the program converter's colours).
        /// </summary>
        public object DefectColor()
        {
            var brush = new SolidColorBrush(new[] { Colors.White, Colors.Yellow, Colors.Red }[DefectLevel]);
            brush.Freeze();
            return brush;
        }
        #endregion

        private static string FirstOf(params string[] values)
        {
            return values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v)) ?? "";
        }
    }
}
