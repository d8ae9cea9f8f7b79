/*
 * WPF converters that turn video-import data into text, images, flags or brushes for one-way
 * bindings. ParticipantKindToStringConverter maps an enum value to display text.
 * VProgramFieldConverter renders one chosen field of a VProgram, using the
 * IdentificationInformation it was built with for cover-art streams and for finding the series in
 * the medium bundle. ImportInformationFieldConverter hands most formatting to ImportInformation's
 * own list and missing-data helpers and prefixes an optional label. FileDeductionMergeConverter
 * merges six positional bound values into a two-line summary; every ConvertBack in the file
 * throws, so none of these can write back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Data;
using Alvotor.Utilities.Extensions;
using EltaTo.AMS.ClientTools.Agent.Video;
using EltaTo.AMS.ClientTools.Agent.Video.Import;
using System.Windows.Media.Imaging;

namespace EltaTo.AMS.VideoImportUtility2.UI.ValueConverters
{
	/// <summary>
	/// Gives display text for a ParticipantKind value; null or any other type yields an empty
	/// string rather than an invalid cast.
	/// </summary>
	internal class ParticipantKindToStringConverter : IValueConverter
	{
		#region Implementation of IValueConverter

		public object Convert(object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
			{
				return "";
			}

			// A boxed value of a different type, including a different enum, is rejected here, so
			// the cast below cannot fail.
			if (!(value is Media.Generic.ParticipantKind))
			{
				return "";
			}

			return Media.Generic.ParticipantKindHelper.ToPrettyString((Media.Generic.ParticipantKind)value);
		}

		public object ConvertBack(object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
		{
			// Binding back from the target always throws, so bindings using this converter must be
			// one-way.
			throw new NotImplementedException();
		}

		#endregion
	}



	/// <summary>
	/// Each instance renders one field, fixed at construction because Field has no setter;
	/// Separator, LineLimit and ParticipantKind only affect the list fields. Results are mostly
	/// strings, but Art and SeriesArt may return a BitmapFrame, DefectLevel an int and DefectColor
	/// a brush.
	/// </summary>
	public class VProgramFieldConverter : IValueConverter
	{
		#region Constants

		/// <summary>
		/// Members ending in _Labeled join several values into one multi-line string with "\n"
		/// between the parts.
		/// </summary>
		public enum FieldName
		{
			Art,
			TitleDisplay,
			TitleSort,
			TitleCutName,
			TitleDisplay_L2Sort_L3Cut_Labeled,
			Season,
			Episode,
			Season_L2Episode_Labeled,
			AspectRatio,
			AudienceRating,
			ReleaseDate,
			RunningTime,
			AspectRatio_L2RunningTime_L3AudienceRating_L3ReleaseDate_Labeled,
			CategoryList,
			GenreList,
			ParticipantList,
			ParticipantList_Actors_Director_Labeled,
			PlotSummary,
			SeriesArt,
			SeriesTitleDisplay,
			SeriesTitleSort,
			SeriesTitleDisplay_L2Sort_Labeled,
			SeriesDescription,
			DefectDescription,
			DefectLevel,
			DefectColor,
		}

		#endregion

		private FieldName _field = FieldName.TitleDisplay;
		/// <summary>
		/// Source of the cover-art streams and the medium bundle; when null, art falls back to the
		/// hash text and every series field gives an empty string.
		/// </summary>
		private IdentificationInformation _info = null;

		public FieldName Field
		{
			get
			{
				return _field;
			}
		}


		/// <summary>
		/// Joins list items; with the default newline each category, genre or participant appears
		/// on its own line.
		/// </summary>
		private string _separator = "\n";
		public string Separator
		{
			get
			{
				return _separator;
			}
			set
			{
				_separator = value;
			}
		}

		/// <summary>
		/// Passed to ToString_SeparatedBy only for CategoryList, GenreList and ParticipantList; the
		/// labeled participant list and the defect list pass 0 instead.
		/// </summary>
		private int _lineLimit = 5;
		public int LineLimit
		{
			get
			{
				return _lineLimit;
			}
			set
			{
				_lineLimit = value;
			}
		}

		/// <summary>
		/// Kind kept by the ParticipantList field; other kinds are skipped.
		/// </summary>
		private Media.Generic.ParticipantKind _participantKind = Media.Generic.ParticipantKind.Actor;
		public Media.Generic.ParticipantKind ParticipantKind
		{
			get
			{
				return _participantKind;
			}
			set
			{
				_participantKind = value;
			}
		}

		public VProgramFieldConverter(FieldName field, IdentificationInformation info)
		{
			_field = field;
			_info = info;
		}

		/// <summary>
		/// Resolves a localization key through the LanguageManager singleton; a null or blank key
		/// returns "" without reaching the manager.
		/// </summary>
		public static string L(string key)
		{
			if (key.IsNullOrReallyEmpty())
			{
				return "";
			}

			return Alvotor.Utilities.Internationalization.LanguageManager.GetInstance().Lookup(key);
		}

		/// <summary>
		/// Returns the keys this class passes to L, including the ones used only by the defect
		/// description.
		/// </summary>
		public static List<string> InternationalizationKeys()
		{
			return new List<string>()
			{
				"Sort",

				"Cut",

				"Movie",
				"min",
				
				"Actor",
				"Director",

				// defect
				"Art",
				"Title",
				"Aspect Ratio",
				"Running Time",
				"Release Date",
				"Genre",
				"Plot Summary",

				"Series Art",
				"Series Title",
				"Series Description"
			};
		}

		#region Helpers

		/// <summary>
		/// Finds the cover stream by hash and decodes its first JPEG frame; returns null when there
		/// is no info, no art dictionary, an empty hash, an unknown hash or any decode error.
		/// </summary>
		private BitmapFrame GetCoverArt(string artMD5)
		{
			if (_info == null)
			{
				return null;
			}

			var coverArts = _info.CopyOfCoverArts;
			if (coverArts == null)
			{
				return null;
			}

			if (string.IsNullOrEmpty(artMD5))
			{
				return null;
			}

			// The hash is lower-cased before the lookup, so a match needs the dictionary to be
			// keyed in lower case.
			var k = artMD5.ToLower();
			if (!coverArts.ContainsKey(k))
			{
				return null;
			}

			// The stream is shared and reused, so it is rewound first; a previous decode of the
			// same entry may have left it at its end.
			coverArts[k].Position = 0;

			try
			{
                // OnLoad reads the pixels during decoding, so the frame does not need the stream
                // afterwards; any exception, such as non-JPEG data, is swallowed and null is
                // returned.
                return new JpegBitmapDecoder(coverArts[k], BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
			}
			catch
			{
			}
			
			return null;
		}

		#endregion

		#region Implementation of IValueConverter

		public object Convert(object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
		{
			// Any value that is not a VProgram, null included, shows the literal "No Info".
			var v = value as Media.Video.VProgram;
			if (v == null)
			{
				return "No Info";
			}

			Media.Video.VMediumBundle mb = null;
			if (_info != null)
			{
				mb = _info.MediumBundle;
			}

			string ss = "";
			BitmapFrame bmp;

			// Cases that return directly skip the final "return ss"; all the others leave their
			// text in ss.
			switch (Field)
			{
				case FieldName.Art:
					bmp = GetCoverArt(v.ArtMD5);
					if (bmp == null)
					{
                        // Without a decodable image the raw hash string is returned instead, which
                        // may itself be null or empty.
                        return v.ArtMD5;
					}
					else
					{
						return bmp;
					}

				case FieldName.TitleDisplay:
					ss = v.TitleDisplay;
					break;

				case FieldName.TitleSort:
					ss = v.TitleSort;
					break;
			
				case FieldName.TitleCutName:
					ss = v.TitleCutName;
					break;

				case FieldName.TitleDisplay_L2Sort_L3Cut_Labeled:
					// The localized label becomes part of the format string, so a translation must
					// not contain braces. Example: display "Alien", sort "Alien", cut "Final"
					// gives "Alien\nAlien (Sort)\nFinal (Cut)"; a blank cut leaves only two lines.
					ss = string.Format("{0}\n{1} (" + L("Sort") + ")", v.TitleDisplay, v.TitleSort);
					if (!v.TitleCutName.IsNullOrReallyEmpty())
					{
						ss = string.Format("{0}\n{1} (" + L("Cut") + ")", ss, v.TitleCutName);
					}
					break;

                case FieldName.Season:
                    ss = v.Season.ToString();
                    break;

                case FieldName.Episode:
                    ss = v.Episode.ToString();
                    break;

                case FieldName.Season_L2Episode_Labeled:
                    // A season of zero or less is treated as a movie. Season 0, episode 3 gives
                    // "Movie\nE: 3"; season 2 gives "S: 2\nE: " plus EpisodeAsString even when the
                    // episode is 0.
                    if (v.Season <= 0)
                    {
                        if (v.Episode <= 0)
                        {
                            ss = L("Movie");
                        }
                        else
                        {
                            ss = string.Format(L("Movie") + "\nE: {0}", v.EpisodeAsString);
                        }
                    }
                    else
                    {
                        ss = string.Format("S: {0}\nE: {1}", v.SeasonAsString, v.EpisodeAsString);
                    }
                    break;

				case FieldName.AspectRatio:
                    ss = Media.Generic.AspectRatioHelper.ToLongString(v.VideoAspectRatio);
					break;

				case FieldName.AudienceRating:
                    ss = Media.Generic.AudienceRatingHelper.ToPrettyString(v.AudienceRating);
					break;

				case FieldName.ReleaseDate:
					ss = v.ReleaseDate.ToString();
					break;

                case FieldName.RunningTime:
                    ss = v.RunningTime.ToString();
                    break;

				case FieldName.AspectRatio_L2RunningTime_L3AudienceRating_L3ReleaseDate_Labeled:
					// Four lines: long aspect-ratio text, running time followed by the localized
					// "min", rating text and release date, e.g. second line "95 min".
					ss = string.Format("{0}\n{1} " + L("min") + "\n{2}\n{3}",
                        Media.Generic.AspectRatioHelper.ToLongString(v.VideoAspectRatio),
						v.RunningTime,
                        Media.Generic.AudienceRatingHelper.ToPrettyString(v.AudienceRating),
						v.ReleaseDate);
					break;

				case FieldName.CategoryList:
					var s_C = new List<string>();
					foreach (Media.Generic.CategoryInSomething cis in v.Categories)
					{
						s_C.Add(cis.Name);
					}
					// The trailing true and the LineLimit go to the shared list helper used by
					// every list field.
					ss = s_C.ToString_SeparatedBy(Separator, LineLimit, true);
					break;

				case FieldName.GenreList:
					var s_G = new List<string>();
					foreach (Media.Generic.GenreInSomething gis in v.Genres)
					{
						s_G.Add(gis.Name);
					}
					ss = s_G.ToString_SeparatedBy(Separator, LineLimit, true);
					break;

				case FieldName.ParticipantList:
					var s_P = new List<string>();
					foreach (Media.Generic.ParticipantInSomething pis in v.Participants)
					{
						if (pis.Kind == ParticipantKind)
						{
							s_P.Add(pis.Part.Display);
						}
					}
					ss = s_P.ToString_SeparatedBy(Separator, LineLimit, true);
					break;

				// Up to four actors, then only the first director, each prefixed with a localized
				// label; the two passes put actors first whatever order the participant list has.
				case FieldName.ParticipantList_Actors_Director_Labeled:
					var s_PAD = new List<string>();
					int cnt = 0;
					foreach (Media.Generic.ParticipantInSomething pis in v.Participants)
					{
						if (pis.Kind == Media.Generic.ParticipantKind.Actor)
						{
							cnt++;
							if (cnt <= 4)
							{
								s_PAD.Add(L("Actor") + ": " + pis.Part.Display);
							}
						}
					}
					cnt = 0;
					foreach (Media.Generic.ParticipantInSomething pis in v.Participants)
					{
						if (pis.Kind == Media.Generic.ParticipantKind.Director)
						{
							cnt++;
							if (cnt <= 1)
							{
								s_PAD.Add(L("Director") + ": " + pis.Part.Display);
							}
						}
					}
					// Passes 0 rather than LineLimit, since the list is already capped at five
					// entries.
					ss = s_PAD.ToString_SeparatedBy(Separator, 0, true);
					break;

				case FieldName.PlotSummary:
					ss = v.PlotSummary;
					break;


				case FieldName.SeriesArt:
					// With no bundle or no matching series this case breaks with ss still "", so
					// the binding shows empty text rather than an image.
					if (mb != null)
					{
						// The series is resolved by the program's Series GUID on every call; each
						// series case repeats this lookup.
						Media.Video.VSeries se = mb.FindSeriesByGuid(v.Series);
						if (se != null)
						{
							bmp = GetCoverArt(se.ArtMD5);	
							if (bmp == null)
							{
                                return se.ArtMD5;
							}
							else
							{
                                return bmp;
							}
						}
					}
					break;

				case FieldName.SeriesTitleDisplay:
					if (mb != null)
					{
						Media.Video.VSeries se = mb.FindSeriesByGuid(v.Series);
						if (se != null)
						{
							ss = se.TitleDisplay;
						}
					}
					break;

				case FieldName.SeriesTitleSort:
					if (mb != null)
					{
						Media.Video.VSeries se = mb.FindSeriesByGuid(v.Series);
						if (se != null)
						{
							// The sort field reads the series Title property.
							ss = se.Title;
						}
					}
					break;

				case FieldName.SeriesTitleDisplay_L2Sort_Labeled:
					if (mb != null)
					{
						Media.Video.VSeries se = mb.FindSeriesByGuid(v.Series);
						if (se != null)
						{
							ss = string.Format("{0}\n{1} (" + L("Sort") + ")", se.TitleDisplay, se.Title);
						}
					}
					break;

				case FieldName.SeriesDescription:
					if (mb != null)
					{
						Media.Video.VSeries se = mb.FindSeriesByGuid(v.Series);
						if (se != null)
						{
							ss = se.Description;
						}
					}
					break;



				// Lists localized names of missing data, returned without further formatting. A
				// title counts as missing when either display or sort text is blank; running time
				// fails at zero or less; series items are checked only when the bundle and series
				// are both found.
				case FieldName.DefectDescription:
					var ds = new List<string>();

					if (v.ArtMD5.IsNullOrReallyEmpty()) ds.Add(L("Art"));

					if (v.TitleDisplay.IsNullOrReallyEmpty()  ||  v.TitleSort.IsNullOrReallyEmpty())
						ds.Add(L("Title"));

					if (v.VideoAspectRatio == Media.Generic.AspectRatio.None) ds.Add(L("Aspect Ratio"));
					if (v.RunningTime <= 0) ds.Add(L("Running Time"));

					if (! v.ReleaseDate.IsValid()) ds.Add(L("Release Date"));

					if (v.Genres.Count <= 0) ds.Add(L("Genre"));

					bool hasActor = false;
					foreach (Media.Generic.ParticipantInSomething pis in v.Participants)
					{
						if (pis.Kind == Media.Generic.ParticipantKind.Actor) hasActor = true;
					}
					if (! hasActor) ds.Add(L("Actor"));

					if (v.PlotSummary.IsNullOrReallyEmpty()) ds.Add(L("Plot Summary"));


                    if (mb != null)
					{
						Media.Video.VSeries se = mb.FindSeriesByGuid(v.Series);
						if (se != null)
						{
							if (se.ArtMD5.IsNullOrReallyEmpty()) ds.Add(L("Series Art"));

							if (se.TitleDisplay.IsNullOrReallyEmpty() || se.Title.IsNullOrReallyEmpty())
								ds.Add(L("Series Title"));

                            if (se.Description.IsNullOrReallyEmpty()) ds.Add(L("Series Description"));
						}
					}

                    return ds.ToString_SeparatedBy(Separator, 0, true);

                // Uses the same checks as DefectDescription, so the level agrees with the listed
                // items. Missing art, title, running time, plot or any series item sets 2; aspect
                // ratio, release date, genre and actor raise it to at most 1 through Math.Max, so
                // a 2 set earlier is never lowered. Example: only genres missing gives 1; genres
                // and plot missing gives 2.
                case FieldName.DefectLevel:
                case FieldName.DefectColor:
                    int dlevel = 0;
                    if (v.ArtMD5.IsNullOrReallyEmpty()) dlevel = 2;

                    if (v.TitleDisplay.IsNullOrReallyEmpty() || v.TitleSort.IsNullOrReallyEmpty())
                        dlevel = 2;

                    if (v.VideoAspectRatio == Media.Generic.AspectRatio.None) dlevel = Math.Max(dlevel, 1);
                    if (v.RunningTime <= 0) dlevel = 2;

                    if (!v.ReleaseDate.IsValid()) dlevel = Math.Max(dlevel, 1);

                    if (v.Genres.Count <= 0) dlevel = Math.Max(dlevel, 1);

                    hasActor = false;
                    foreach (Media.Generic.ParticipantInSomething pis in v.Participants)
                    {
                        if (pis.Kind == Media.Generic.ParticipantKind.Actor) hasActor = true;
                    }
                    if (!hasActor) dlevel = Math.Max(dlevel, 1);

                    if (v.PlotSummary.IsNullOrReallyEmpty()) dlevel = 2;


                    if (mb != null)
                    {
                        Media.Video.VSeries se = mb.FindSeriesByGuid(v.Series);
                        if (se != null)
                        {
                            if (se.ArtMD5.IsNullOrReallyEmpty()) dlevel = 2;

                            if (se.TitleDisplay.IsNullOrReallyEmpty() || se.Title.IsNullOrReallyEmpty())
                                dlevel = 2;

                            if (se.Description.IsNullOrReallyEmpty()) dlevel = 2;
                        }
                    }

                    // The level is returned as a boxed int; the color case maps 1 to yellow, 2 to
                    // red and 0 to white, creating a new brush on each call.
                    if (Field == FieldName.DefectLevel)
                    {
                        return dlevel;
                    }
                    else
                    {
                        if (dlevel == 1)
                        {
                            return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Yellow);
                        }
                        else if (dlevel == 2)
                        {
                            return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                        }
                        else 
                        {
                            return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                        }
                    }
				
				default:
					// Any field without a case here yields an empty string.
					ss = "";
					break;
			}

			return ss;
		}

		public object ConvertBack(object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
		{
			// One-way only; writing back throws.
			throw new NotImplementedException();
		}

		#endregion
	}








	/// <summary>
	/// Renders one field of an ImportInformation, passing Separator to its list helpers; Label is
	/// prefixed only to results that reach the end of Convert as strings.
	/// </summary>
	public class ImportInformationFieldConverter : IValueConverter
	{
		#region Constants

		public enum FieldName
		{
			FileLocation,
			FileName,
			FileLocationAndName,
			FileNameAndLocation,

			Art,

			TitleDisplay,
			TitleDisplayList,
			TitleSort,

			SeriesTitleDisplayList,

			ProgramTitleDisplayList,

			SeasonList,
			EpisodeList,

			AspectRatioList,
			AudienceRatingList,
			ReleaseDateList,
			RunningTimeList,

			PlotSummaryList,
			AspectRatioMissing,
			AudienceRatingMissing,
			ReleaseDateMissing,
			RunningTimeMissing,
			GenreList,
			ParticipantList,
			PlotSummaryMissing,

			DefectDescription,
			DefectLevel,
			DefectColor,
		}

		#endregion

		private FieldName _field = FieldName.TitleDisplay;

		public FieldName Field
		{
			get
			{
				return _field;
			}
		}

		/// <summary>
		/// Prepended to string results without any spacing, so the label text must carry its own
		/// separator.
		/// </summary>
		private string _label = "";
		public string Label
		{
			get
			{
				return _label;
			}
			set
			{
				_label = value;
			}
		}


		/// <summary>
		/// Used between list entries and between directory and file name; the constructor always
		/// sets it.
		/// </summary>
		private string _separator = "";
		public string Separator
		{
			get
			{
				return _separator;
			}
			set
			{
				_separator = value;
			}
		}

		public ImportInformationFieldConverter(FieldName field, string label, string separator)
		{
			_field = field;
			_label = label;
			_separator = separator;
		}

		public static string L(string key)
		{
			if (key.IsNullOrReallyEmpty())
			{
				return "";
			}

			return Alvotor.Utilities.Internationalization.LanguageManager.GetInstance().Lookup(key);
		}


		public static List<string> InternationalizationKeys()
		{
			return new List<string>()
			{
				"Plot",
				"Running Time",
				"Art",
				"Series Title",
				"Program Title",
				"Aspect Ratio",
				"Release / Air Date",
				"Genre",
				"Participant"
			};
		}


		#region Implementation of IValueConverter

		/// <summary>
		/// Each guard returns its own "No Info" text naming the first null link in the chain; every
		/// field, including the file fields that never use them, requires the identification,
		/// bundle and medium to be present.
		/// </summary>
		public object Convert(object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
		{
			var v = value as ImportInformation;
			if (v == null)
			{
				return "No Info";
			}

			if (v.IdentificationInfo == null)
			{
				return "No Info (Identification)";
			}

			if (v.IdentificationInfo.MediumBundle == null)
			{
				return "No Info (Identification / Medium Bundle)";
			}

			if (v.IdentificationInfo.MediumBundle.Medium == null)
			{
				return "No Info (Identification / Medium Bundle / Medium)";
			}



			string ss = "";

			switch (Field)
			{
				case FieldName.FileLocation:
					// The file fields need both SourceInfo and its File; otherwise ss stays "" and
					// only the label is shown.
					if ((v.SourceInfo != null) && (v.SourceInfo.File != null))
					{
						ss = v.SourceInfo.File.DirectoryName;
					}
					break;

				case FieldName.FileName:
					if ((v.SourceInfo != null) && (v.SourceInfo.File != null))
					{
						ss = v.SourceInfo.File.Name;
					}
					break;

				case FieldName.FileLocationAndName:
					if ((v.SourceInfo != null) && (v.SourceInfo.File != null))
					{
						// Example: directory "Videos", name "a.mkv" and Separator " | " give
						// "Videos | a.mkv"; the next case reverses the order.
						ss = v.SourceInfo.File.DirectoryName + Separator + v.SourceInfo.File.Name;
					}
					break;

				case FieldName.FileNameAndLocation:
					if ((v.SourceInfo != null) && (v.SourceInfo.File != null))
					{
						ss = v.SourceInfo.File.Name + Separator + v.SourceInfo.File.DirectoryName;
					}
					break;


				case FieldName.Art:
					// Cover lookup goes through IdentificationInfo here; a found bitmap is
					// returned bare, while the fallback hash text is still prefixed with Label.
					var bmp = v.IdentificationInfo.GetCoverArt(v.ArtMD5);
					if (bmp == null)
					{
                        ss = v.ArtMD5;
					}
					else
					{
						return bmp;
					}

                    break;

				case FieldName.TitleDisplay:
					ss = v.TitleDisplay;
					break;

				case FieldName.TitleDisplayList:
					ss = v.TitleDisplayList(Separator);
					break;

				case FieldName.TitleSort:
					ss = v.TitleSort;
					break;


				case FieldName.SeriesTitleDisplayList:
					ss = v.SeriesTitleDisplayList(Separator);
					break;


				case FieldName.ProgramTitleDisplayList:
					ss = v.ProgramTitleDisplayList(Separator);
					break;


				case FieldName.SeasonList:
					ss = v.SeasonList(Separator, false);
					break;

				case FieldName.EpisodeList:
					ss = v.EpisodeList(Separator, false);
					break;


				case FieldName.AspectRatioList:
					ss = v.AspectRatioList(Separator);
					break;

				case FieldName.AudienceRatingList:
					ss = v.AudienceRatingList(Separator);
					break;

				case FieldName.ReleaseDateList:
					ss = v.ReleaseDateList(Separator);
					break;

				case FieldName.RunningTimeList:
					ss = v.RunningTimeList(Separator, "");
					break;

				case FieldName.GenreList:
					ss = v.GenreList(Separator, "", ", ");
					break;

				case FieldName.ParticipantList:
					ss = v.ParticipantList(Separator, "", ", ", true);
					break;

				case FieldName.PlotSummaryList:
					ss = v.PlotSummaryList(Separator, 80);
					break;


				// The missing-data fields return the helper's value directly, without the label.
				case FieldName.AspectRatioMissing:
					return v.IsAspectRatioMissing();

				case FieldName.ReleaseDateMissing:
					return v.IsReleaseDateMissing();
				
				case FieldName.RunningTimeMissing:
					return v.IsRunningTimeMissing();

				case FieldName.PlotSummaryMissing:
					return v.IsPlotSummaryMissing();


				// Builds the list in a fixed order (plot, running time, art, series title, program
				// title, aspect ratio, release date, genre, participant) from ImportInformation's
				// checks plus a blank-art test; the result is returned without Label.
				case FieldName.DefectDescription:
					
					var ds = new List<string>();

					if (v.IsPlotSummaryMissing())
					{
						ds.Add(L("Plot"));
					}

					if (v.IsRunningTimeMissing())
					{
						ds.Add(L("Running Time"));
					}

					if (v.ArtMD5.IsNullOrReallyEmpty())
					{
						ds.Add(L("Art"));
					}

					if (v.IsSeriesTitleDisplayMissing())
					{
						ds.Add(L("Series Title"));
					}

					if (v.IsProgramTitleDisplayMissing())
					{
						ds.Add(L("Program Title"));
					}

					if (v.IsAspectRatioMissing())
					{
						ds.Add(L("Aspect Ratio"));
					}

					if (v.IsReleaseDateMissing())
					{
						ds.Add(L("Release / Air Date"));
					}

					if (v.IsGenreMissing())
					{
						ds.Add(L("Genre"));
					}

					if (v.IsParticipantMissing())
					{
						ds.Add(L("Participant"));
					}

					return ds.ToString_SeparatedBy(Separator, 0, true);

                // Level and color are computed by ImportInformation itself, not by the rules of
                // the VProgram converter.
                case FieldName.DefectLevel:
                    return v.DefectLevel;

                case FieldName.DefectColor:
					return v.DefectColor();
				
				default:
					// Fields with no case, such as AudienceRatingMissing, yield "" and then get
					// Label if it is set.
					ss = "";
					break;
			}


			// Example: Label "Title: " and ss "Alien" give "Title: Alien"; a blank label returns
			// ss alone.
			if (!Label.IsNullOrReallyEmpty())
			{
				return Label + ss;
			}

			return ss;
		}

		public object ConvertBack(object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
		{
			// One-way only; writing back throws.
			throw new NotImplementedException();
		}

		#endregion
	}

    /// <summary>
    /// Reads six positional values: title string, TV flag, year, season, first episode and last
    /// episode. An entry that is absent or of another type (a boxed long instead of int, say) keeps
    /// its default of "", false or 0.
    /// </summary>
    class FileDeductionMergeConverter : System.Windows.Data.IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null)
            {
                return "";
            }

            // title
            String title = "";
            // Each index is checked against the array length, so a binding supplying fewer values
            // still works.
            if (values.Count() > 0 && values[0] is string)
            {
                title = (String)values[0];
            }

            bool isTV = false;
            if (values.Count() > 1 && values[1] is bool)
            {
                isTV = (bool)values[1];
            }

            // year
            int year = 0;
            if (values.Count() > 2 && values[2] is int)
            {
                year = (int)values[2];
            }

            // season
            int season = 0;
            if (values.Count() > 3 && values[3] is int)
            {
                season = (int)values[3];
            }

            // ep start
            int epStart = 0;
            if (values.Count() > 4 && values[4] is int)
            {
                epStart = (int)values[4];
            }

            // ep end
            int epEnd = 0;
            if (values.Count() > 5 && values[5] is int)
            {
                epEnd = (int)values[5];
            }

            var ss = new StringBuilder();

            // The first line names the kind and title, e.g. "TV: Lost" or "Movie: Alien".
            if (isTV)
            {
                ss.Append("TV: ");
            }
            else
            {
                ss.Append("Movie: ");
            }
            ss.Append(title);


            if (isTV)
            {
                // season and episodes
                ss.Append("\r\n");
                ss.Append("Season ");
                ss.Append(season.ToString());

                // Only a strictly larger end gives a range. Start 3, end 5 gives "Season 2,
                // Episodes 3 - 5"; start 4 with end 0 or 4 gives "Season 2, Episode 4".
                if (epStart < epEnd)
                {
                    ss.Append(", Episodes ");
                    ss.Append(epStart.ToString());
                    ss.Append(" - ");
                    ss.Append(epEnd.ToString());
                }
                else
                {
                    ss.Append(", Episode ");
                    ss.Append(epStart.ToString());
                }
            }
            else
            {
                // year
                ss.Append("\r\n");
                ss.Append("Year ");
                // A year of zero or less prints "?", e.g. "Movie: Alien\r\nYear ?".
                if (year > 0)
                {
                    ss.Append(year.ToString());
                }
                else
                {
                    ss.Append("?");
                }
            }

            return ss.ToString();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; writing back throws.
            throw new NotImplementedException();
        }

        #endregion
    }
}
