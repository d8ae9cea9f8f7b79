/*
 * Lets a user review and edit a video medium's identification data before import: the medium's
 * display and sort titles, its cover art, and a list of its programs with their series. Execute
 * deep-clones the bundle it is given, gives every program its own series record, fills the list,
 * attaches the context-menu commands and shows the window modally. Each nested command reads the
 * ListView selection, writes into the programs or their series in Info, and resets the shared
 * collection so the converter-bound columns read the data again. Window_Loaded runs during
 * ShowDialog, after Info is set, and binds the columns to converters that are given Info. On OK,
 * series that have become identical are merged, unused cover art is cleared and the medium titles
 * are stored; the caller then reads the result from Info.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using Alvotor.Utilities.Cryptography;
using Alvotor.Utilities.Extensions;
using Alvotor.Utilities.Internationalization;
using Alvotor.Utilities.Observables;
using Alvotor.WPF.Internationalization;
using EltaTo.AMS.ClientTools.Agent.Video.Import;
using EltaTo.AMS.VideoImportUtility2.Core;
using EltaTo.AMS.VideoImportUtility2.UI.Commands;
using EltaTo.AMS.VideoImportUtility2.UI.Dialogs;
using EltaTo.AMS.VideoImportUtility2.UI.Tools;
using EltaTo.AMS.VideoImportUtility2.UI.ValueConverters;
using Microsoft.Win32;
using EltaTo.Media.Video;
using System.Windows.Controls;
using System.Windows.Data;
using EltaTo.Media.Generic;
using EltaTo.Storage;

namespace EltaTo.AMS.VideoImportUtility2.UI.Video
{
    /// <summary>
    /// Interaction logic for DlgEditVMedium.xaml
    /// </summary>
    public partial class DlgEditVMedium : Window, IInternationalizable
    {
        /// <summary>
        /// Collection shown in lvItems and handed to every command. It holds the same VProgram
        /// instances as Info.MediumBundle.Programs, so an edit made through a command changes the
        /// bundle directly. Adding or removing a program must touch both lists: AddProgram adds to
        /// the bundle and its callers add to this collection, while DeleteItemsCmd removes from
        /// both.
        /// </summary>
        private ObservableCollectionEx<VProgram> _programs = new ObservableCollectionEx<VProgram>();

        /// <summary>
        /// Can only be called from inside the class. It builds the XAML controls but sets neither
        /// Core nor Info.
        /// </summary>
        private DlgEditVMedium()
        {
            InitializeComponent();
        }

        /// <summary>
        /// InitializeComponent runs before the null check, so the controls are already built when a
        /// null core makes this constructor throw a plain Exception.
        /// </summary>
        public DlgEditVMedium(ImporterCore core)
        {
            InitializeComponent();

            if (core == null)
            {
                throw new Exception("Core required");
            }

            Core = core;
        }

        #region IInternationalizable

        /// <summary>
        /// Keys that IsNullOrReallyEmpty rejects return an empty string without asking the
        /// LanguageManager; every other key goes to the singleton's Lookup. The nested commands
        /// reach this method by casting their owner window to IInternationalizable.
        /// </summary>
        public string L(string key)
        {
            if(key.IsNullOrReallyEmpty())
            {
                return "";
            }

            return  LanguageManager.GetInstance().Lookup(key);
        }

        /// <summary>
        /// Collects every string this window may need translated: the keys InternationalizationTool
        /// finds in the window, the converter's own keys, and the literals that the code below
        /// passes to L. A literal added here must match its L argument exactly, or it will not
        /// appear among the keys to translate.
        /// </summary>
        public List<string> InternationalizationKeys()
        {
            List<string> keys = InternationalizationTool.WhatToTranslateInThisWindow(this);
            
            keys.AddRange(VProgramFieldConverter.InternationalizationKeys());

            keys.Add("Select Cover Art");
            keys.Add("Update Art");
            keys.Add("Replace art for all episodes?");
            keys.Add("Replace art for all episode series?");
            keys.Add("Untitled");
            keys.Add("Series Description");
            keys.Add("Plot Summary");
            keys.Add("Series art is not available. Please try again later.");
            keys.Add("Cover Art Missing");
            keys.Add("Are you sure you want to remove 1 episode?");
            keys.Add("Are you sure you want to remove {0} episodes?");
            keys.Add("Confirm Delete");

            return keys;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Backing field for Core. Only the public constructor assigns it.
        /// </summary>
        private ImporterCore _core;

        #endregion

        #region Properties

        /// <summary>
        /// Importer context for the commands. It supplies the genre and participant choice lists,
        /// and the server address and cover-art cache that EditItemsCmd_SelectExistingSeries needs.
        /// The private setter leaves the constructor as the only place that assigns it.
        /// </summary>
        public ImporterCore Core
        {
            get
            {
                return _core;
            }
            private set
            {
                _core = value;
            }
        }

        /// <summary>
        /// Backing field for Info. It stays null until Execute builds the working copy.
        /// </summary>
        private IdentificationInformation _info;

        /// <summary>
        /// Working copy that Execute builds and that every edit in this window changes. The list
        /// columns, the commands and btnOK_Click all read and write it. After Execute returns true
        /// the caller reads the edited result here, because the bundle passed to Execute was
        /// deep-cloned rather than edited.
        /// </summary>
        public IdentificationInformation Info
        {
            get
            {
                return _info;
            }
            private set
            {
                _info = value;
            }
        }

        /// <summary>
        /// Trimmed text of the display-title box, read by the OK-button enabling, the sort-title
        /// autofill and btnOK_Click.
        /// </summary>
        public string TitleDisplay
        {
            get { return txtTitleDisplay.Text.Trim(); }
        }

        /// <summary>
        /// Trimmed text of the sort-title box. btnOK_Click stores it as the medium's Title.
        /// </summary>
        public string TitleSort
        {
            get { return txtTitleSort.Text.Trim(); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns false for a null argument without showing the window. Otherwise it returns true
        /// only when the window closes with DialogResult true, which only btnOK_Click sets, and
        /// only when at least one program remains.
        /// </summary>
        public bool Execute(IdentificationInformation info)
        {
            if (info == null)
            {
                return false;
            }

            // Builds a separate bundle so that edits, and a cancelled dialog, leave the caller's
            // medium, programs and series objects untouched. Each program and each series is
            // deep-cloned on its own.
            VMediumBundle mediumBundle = new VMediumBundle();
            mediumBundle.Medium = info.MediumBundle.Medium.DeepClone();
            foreach (VProgram program in info.MediumBundle.Programs)
            {
                mediumBundle.Programs.Add(program.DeepClone());
            }
            foreach (VSeries series in info.MediumBundle.Series)
            {
                mediumBundle.Series.Add(series.DeepClone());
            }
            mediumBundle.GenerateAggregate();

            // Wraps the cloned bundle together with info.CopyOfCoverArts and the level
            // description, so that every command works only on this new object.
            Info = new IdentificationInformation(mediumBundle, info.CopyOfCoverArts, info.LevelDescription);

            // Only the Programs list is enumerated here, so adding cloned series to the Series
            // list inside the loop does not disturb the enumeration.
            foreach (VProgram program in Info.MediumBundle.Programs)
            {
                //---------------------------------------------------------------------
                // Update series - if a series is associated with 2 or more programs
                // it needs to be cloned for each to allow for different art and/or
                // episode titles
                //---------------------------------------------------------------------
                if (Info.MediumBundle.NumberOfProgramsInTheSeries(program.Series) > 1)
                {
                    // Because each program is re-pointed before the next one is checked, the
                    // shared series loses one user per step. With three programs A, B and C
                    // sharing series S, A gets a clone, then B gets a clone, and C, now the only
                    // user, keeps S. Each program ends up with a series of its own, and
                    // btnOK_Click later merges those left identical.
                    VSeries series = Info.MediumBundle.FindSeriesByGuid(program.Series).DeepClone();
                    // The clone needs a new Guid to be told apart from the series it was copied
                    // from. It is added to the bundle's Series list so that FindSeriesByGuid can
                    // find it later.
                    series.Guid = Guid.NewGuid();
                    program.Series = series.Guid;
                    Info.MediumBundle.Series.Add(series);
                }
            }

            // The medium's TitleDisplay fills the display box and its Title fills the sort box;
            // btnOK_Click writes them back the same way. Setting the text raises TextChanged, so
            // the OK button's enabled state is worked out from these starting values.
            txtTitleDisplay.Text = Info.MediumBundle.Medium.TitleDisplay;
            txtTitleSort.Text = Info.MediumBundle.Medium.Title;

            // The medium's art is looked up by its MD5 key among Info's cover arts; btnArt_Click
            // replaces it the same way.
            imgArt.Source = Info.GetCoverArt(Info.MediumBundle.Medium.ArtMD5);

            // Filled after the series split so that the list shows the very instances the commands
            // will edit.
            foreach(VProgram program in Info.MediumBundle.Programs)
            {
                _programs.Add(program);
            }

            // The commands call TriggerReset on this collection to refresh rows after they change
            // a program in place.
            lvItems.ItemsSource = _programs;

            // Must come after Info is assigned, because several commands capture the Info
            // reference when they are built.
            ListView_AssignPopupMenuHandlers();

            // ShowDialog returns a nullable bool. Only true counts as confirmation, so closing the
            // window any other way gives false.
            return (ShowDialog() == true);
        }

        #endregion

        #region ListView

        #region Configuration

        /// <summary>
        /// Finds each column by its translated header text, so it works only after the window has
        /// been translated; a column whose header is not found is skipped. Every binding has no
        /// Path, so its converter receives the whole VProgram of the row together with Info, which
        /// it can use to reach series and cover art.
        /// </summary>
        private void ListView_ConfigureGridView()
        {
            GridViewColumn gvc = null;
            Binding binding = null;

            /////////////////////////////////////////////////////////
            gvc = ListViewTool.GetColumn(lvItems, L("Missing Data"));
            if (gvc != null)
            {
                // A Binding with only a Converter binds to the row's DataContext itself, the
                // VProgram, and the field name tells the shared converter which text to produce.
                binding = new Binding();
                binding.Converter = new VProgramFieldConverter(VProgramFieldConverter.FieldName.DefectDescription, Info);
                gvc.DisplayMemberBinding = binding;
            }

            /////////////////////////////////////////////////////////
            gvc = ListViewTool.GetColumn(lvItems, L("Art"));
            if (gvc != null)
            {
                binding = new Binding();
                binding.Converter = new VProgramFieldConverter(VProgramFieldConverter.FieldName.Art, Info);
                // Image sources come only from the converter and are never written back, so the
                // binding is one-way.
                binding.Mode = BindingMode.OneWay;

                // Art is shown as an Image through a CellTemplate, because DisplayMemberBinding
                // renders text. WPF also ignores CellTemplate while DisplayMemberBinding is set,
                // so this column sets only the template.
                FrameworkElementFactory fef = new FrameworkElementFactory(typeof(Image));
                fef.SetBinding(Image.SourceProperty, binding);

                DataTemplate dataTemplate = new DataTemplate();
                dataTemplate.VisualTree = fef;

                gvc.CellTemplate = dataTemplate;
            }

            /////////////////////////////////////////////////////////
            gvc = ListViewTool.GetColumn(lvItems, L("Title"));
            if (gvc != null)
            {
                binding = new Binding();
                // Each text column differs only in the field name passed to the converter, which
                // chooses how the program's values are composed for display.
                binding.Converter = new VProgramFieldConverter(VProgramFieldConverter.FieldName.TitleDisplay_L2Sort_L3Cut_Labeled, Info);
                gvc.DisplayMemberBinding = binding;
            }

            /////////////////////////////////////////////////////////
            gvc = ListViewTool.GetColumn(lvItems, L("Season/Ep."));
            if (gvc != null)
            {
                binding = new Binding();
                binding.Converter = new VProgramFieldConverter(VProgramFieldConverter.FieldName.Season_L2Episode_Labeled, Info);
                gvc.DisplayMemberBinding = binding;
            }

            /////////////////////////////////////////////////////////
            gvc = ListViewTool.GetColumn(lvItems, L("A/R /Time/Rating/Date"));
            if (gvc != null)
            {
                binding = new Binding();
                binding.Converter = new VProgramFieldConverter(VProgramFieldConverter.FieldName.AspectRatio_L2RunningTime_L3AudienceRating_L3ReleaseDate_Labeled, Info);
                gvc.DisplayMemberBinding = binding;
            }

            /////////////////////////////////////////////////////////
            gvc = ListViewTool.GetColumn(lvItems, L("Genres"));
            if (gvc != null)
            {
                binding = new Binding();
                binding.Converter = new VProgramFieldConverter(VProgramFieldConverter.FieldName.GenreList, Info);
                gvc.DisplayMemberBinding = binding;
            }

            /////////////////////////////////////////////////////////
            gvc = ListViewTool.GetColumn(lvItems, L("Participants"));
            if (gvc != null)
            {
                binding = new Binding();
                binding.Converter = new VProgramFieldConverter(VProgramFieldConverter.FieldName.ParticipantList_Actors_Director_Labeled, Info);
                gvc.DisplayMemberBinding = binding;
            }

            /////////////////////////////////////////////////////////
            gvc = ListViewTool.GetColumn(lvItems, L("Plot Summary"));
            if (gvc != null)
            {
                binding = new Binding();
                binding.Converter = new VProgramFieldConverter(VProgramFieldConverter.FieldName.PlotSummary, Info);
                gvc.DisplayMemberBinding = binding;
            }

            /////////////////////////////////////////////////////////
            gvc = ListViewTool.GetColumn(lvItems, L("Series Art"));
            if (gvc != null)
            {
                binding = new Binding();
                // Same Image template as the Art column. The converter gets Info so that it can
                // resolve the program's series Guid to that series' art.
                binding.Converter = new VProgramFieldConverter(VProgramFieldConverter.FieldName.SeriesArt, Info);
                binding.Mode = BindingMode.OneWay;

                FrameworkElementFactory fef = new FrameworkElementFactory(typeof(Image));
                fef.SetBinding(Image.SourceProperty, binding);

                DataTemplate dataTemplate = new DataTemplate();
                dataTemplate.VisualTree = fef;

                gvc.CellTemplate = dataTemplate;
            }

            /////////////////////////////////////////////////////////
            gvc = ListViewTool.GetColumn(lvItems, L("Series Title"));
            if (gvc != null)
            {
                binding = new Binding();
                // Series columns read the series that program.Series points to, so commands that
                // edit series change these cells after a reset.
                binding.Converter = new VProgramFieldConverter(VProgramFieldConverter.FieldName.SeriesTitleDisplay_L2Sort_Labeled, Info);
                gvc.DisplayMemberBinding = binding;
            }

            /////////////////////////////////////////////////////////
            gvc = ListViewTool.GetColumn(lvItems, L("Series Description"));
            if (gvc != null)
            {
                binding = new Binding();
                binding.Converter = new VProgramFieldConverter(VProgramFieldConverter.FieldName.SeriesDescription, Info);
                gvc.DisplayMemberBinding = binding;
            }
        }

        #endregion

        #region Menu Items

        /// <summary>
        /// Builds one command object per menu item, each given lvItems as its selection source,
        /// this window as owner and helper provider, and _programs for refreshing. Commands given
        /// Info keep that reference, so Info must not be replaced after this call. Adding a new
        /// blank program is not a command; puAddNew_Click handles it.
        /// </summary>
        private void ListView_AssignPopupMenuHandlers()
        {
            puAddClone.Command = new AddItemCmd_Clone(lvItems, this, _programs);

            puEditArt.Command = new EditItemsCmd_Art(Info, lvItems, this, _programs);
            puEditTitle.Command = new EditItemCmd_Title(lvItems, this, _programs);
            puEditSeason.Command = new EditItemsCmd_Season(lvItems, this, _programs);
            puEditEpisodeChange.Command = new EditItemsCmd_EpisodeChange(lvItems, this, _programs);
            puEditEpisodeRemove.Command = new EditItemsCmd_EpisodeRemove(lvItems, this, _programs);

            // One instance per aspect ratio, each holding its own fixed value, so the menu item
            // alone decides what gets written.
            puEditAspectRatio_Standard.Command = new EditItemsCmd_AspectRatio(lvItems, this, _programs, AspectRatio.Standard);
            puEditAspectRatio_Widescreen.Command = new EditItemsCmd_AspectRatio(lvItems, this, _programs, AspectRatio.Widescreen);
            puEditAspectRatio_ThirtyFiveMM.Command = new EditItemsCmd_AspectRatio(lvItems, this, _programs, AspectRatio.ThirtyFiveMM);
            puEditAspectRatio_Cinemascope.Command = new EditItemsCmd_AspectRatio(lvItems, this, _programs, AspectRatio.Cinemascope);
            puEditAspectRatio_Anamorphic.Command = new EditItemsCmd_AspectRatio(lvItems, this, _programs, AspectRatio.Anamorphic);

            // One instance per audience rating, as with the aspect ratios above.
            puEditAudienceRating_NotRated.Command = new EditItemsCmd_AudienceRating(lvItems, this, _programs, AudienceRating.NotRated);
            puEditAudienceRating_X.Command = new EditItemsCmd_AudienceRating(lvItems, this, _programs, AudienceRating.X);
            puEditAudienceRating_Unrated.Command = new EditItemsCmd_AudienceRating(lvItems, this, _programs, AudienceRating.Unrated);
            puEditAudienceRating_NC17.Command = new EditItemsCmd_AudienceRating(lvItems, this, _programs, AudienceRating.NC17);
            puEditAudienceRating_TVMA.Command = new EditItemsCmd_AudienceRating(lvItems, this, _programs, AudienceRating.TVMA);
            puEditAudienceRating_R.Command = new EditItemsCmd_AudienceRating(lvItems, this, _programs, AudienceRating.R);
            puEditAudienceRating_TV14.Command = new EditItemsCmd_AudienceRating(lvItems, this, _programs, AudienceRating.TV14);
            puEditAudienceRating_PG13.Command = new EditItemsCmd_AudienceRating(lvItems, this, _programs, AudienceRating.PG13);
            puEditAudienceRating_PG.Command = new EditItemsCmd_AudienceRating(lvItems, this, _programs, AudienceRating.PG);
            puEditAudienceRating_G.Command = new EditItemsCmd_AudienceRating(lvItems, this, _programs, AudienceRating.G);
            puEditAudienceRating_TVY7.Command = new EditItemsCmd_AudienceRating(lvItems, this, _programs, AudienceRating.TVY7);
            puEditAudienceRating_TVY.Command = new EditItemsCmd_AudienceRating(lvItems, this, _programs, AudienceRating.TVY);

            puEditRunningTime.Command = new EditItemsCmd_RunningTime(lvItems, this, _programs);
            puEditReleaseDate.Command = new EditItemsCmd_ReleaseDate(lvItems, this, _programs);
            // The genre and participant commands receive the choice lists from Core, which must
            // therefore be set before Execute runs.
            puEditGenres.Command = new EditItemsCmd_Genres(Core.VGenres, lvItems, this, _programs);
            puEditParticipants.Command = new EditItemsCmd_Participants(Core.VParticipants, lvItems, this, _programs);
            puEditPlotSummary.Command = new EditItemCmd_PlotSummary(lvItems, this, _programs);

            puEditSeriesArt.Command = new EditItemsCmd_SeriesArt(Info, lvItems, this, _programs);
            puEditSeriesTitle.Command = new EditItemsCmd_SeriesTitles(Info, lvItems, this, _programs);
            puEditSeriesDescription.Command = new EditItemsCmd_SeriesDescription(Info, lvItems, this, _programs);
            // The only command given Core itself, because it needs the server address and the
            // cover-art cache as well as the series picker.
            puEditSeries_ReplaceWithExisting.Command = new EditItemsCmd_SelectExistingSeries(Info, Core, lvItems, this, _programs);
            puEditSeries_ReplaceAllWithThis.Command = new EditItemCmd_CloneExistingSeries(Info, lvItems, this, _programs);

            puRemove.Command = new DeleteItemsCmd(Info, lvItems, this, _programs);
        }

        #region AddItemCmd_Clone

        /// <summary>
        /// Acts on a single selected program: AddProgram deep-clones it, and its series, under new
        /// Guids and registers the clone in the bundle, and the clone is then appended to the
        /// display list.
        /// </summary>
        private class AddItemCmd_Clone : ListViewSelectedOneCommand<VProgram>
        {
            public AddItemCmd_Clone(ListView lv, Window window, ObservableCollection<VProgram> list) : base(lv)
            {
                DoExecute += (sender, parameter, item) =>
                {
                    if (item == null)
                    {
                        return;
                    }

                    // Uses a checked cast, so with any other kind of owner window the command does
                    // nothing.
                    DlgEditVMedium dlg = window as DlgEditVMedium;
                    if (dlg == null)
                    {
                        return;
                    }

                    // AddProgram has already added the program to the bundle and the medium; only
                    // the display list is updated here.
                    VProgram p = dlg.AddProgram(item);

                    dlg._programs.Add(p);
                    dlg._programs.TriggerReset();
                };
            }
        }

        #endregion

        #region EditItemsCmd_Art
        /// <summary>
        /// Sets the art of every selected program to one JPEG the user picks. The file is read into
        /// memory, hashed with MD5, stored in Info under that hash if it is new, and each program's
        /// ArtMD5 is pointed at the hash.
        /// </summary>
        private class EditItemsCmd_Art : ListViewSelectedMultiCommand<VProgram>
        {
            public EditItemsCmd_Art(IdentificationInformation info, ListView lv, Window window, ObservableCollection<VProgram> list) : base(lv)
            {
                DoExecute += (sender, parameter, items) =>
                {
                    if (items == null)
                    {
                        return;
                    }
                    if (items.Count <= 0)
                    {
                        return;
                    }

                    string md5 = "";
                    // A direct cast, unlike AddItemCmd_Clone's checked one, used to reach the
                    // shared file picker.
                    DlgEditVMedium dlgVMedium = (DlgEditVMedium)window;
                    string filename = dlgVMedium.GetCoverArtFilename();

                    // GetCoverArtFilename returns an empty string when the user cancels the
                    // picker.
                    if (filename.IsNullOrReallyEmpty())
                    {
                        return;
                    }

                    // Any exception while opening, copying or hashing ends the handler with no
                    // message shown.
                    try
                    {
                        // The whole file is copied into memory, so the file handle is released
                        // when the outer using block ends while the image data stays available to
                        // AddCoverArt.
                        using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                        {
                            using (MemoryStream memoryStream = new MemoryStream())
                            {
                                stream.CopyTo(memoryStream);
                                if (memoryStream != null && memoryStream.Length > 0)
                                {
                                    // CopyTo leaves the memory stream at its end, so it is rewound
                                    // before hashing to include every byte.
                                    memoryStream.Position = 0;
                                    md5 = HashMD5.Sum(memoryStream);

                                    // Art is stored once per hash, so picking the same image again
                                    // reuses the stored copy and the programs share one key.
                                    if (!info.HasCoverArt(md5))
                                    {
                                        info.AddCoverArt(md5, memoryStream);
                                    }

                                    foreach (VProgram program in items)
                                    {
                                        program.ArtMD5 = md5;
                                    }

                                    // Only the extended collection has TriggerReset; with a plain
                                    // ObservableCollection the rows would not be redrawn after the
                                    // in-place changes.
                                    ObservableCollectionEx<VProgram> oc = list as ObservableCollectionEx<VProgram>;
                                    if (oc != null)
                                    {
                                        oc.TriggerReset();
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                };
            }
        }
        #endregion

        #region EditItemCmd_Title
        /// <summary>
        /// Edits the display, sort and cut titles of one selected program. It passes true as the
        /// first argument, whereas the series-title command passes false with an empty cut name.
        /// </summary>
        private class EditItemCmd_Title : ListViewSelectedOneCommand<VProgram>
        {
            public EditItemCmd_Title(ListView lv, Window window, ObservableCollection<VProgram> list) : base(lv)
            {
                DoExecute += (sender, parameter, item) =>
                {
                    if(item == null)
                    {
                        return;
                    }

                    DlgEditTitles dlgEditTitles = new DlgEditTitles();
                    dlgEditTitles.Owner = window;

                    // The program changes only if the user confirms the title dialog.
                    if (dlgEditTitles.Execute(true, item.TitleDisplay, item.TitleSort, item.TitleCutName))
                    {
                        item.TitleDisplay = dlgEditTitles.TitleDisplay;
                        item.TitleSort = dlgEditTitles.TitleSort;
                        item.TitleCutName = dlgEditTitles.TitleCutName;

                        ObservableCollectionEx<VProgram> oc = list as ObservableCollectionEx<VProgram>;
                        if (oc != null)
                        {
                            oc.TriggerReset();
                        }
                    }
                };
            }
        }
        #endregion

        #region EditItemsCmd_Season
        /// <summary>
        /// Sets one season number on every selected program. The dialog is seeded with the first
        /// selected program's season and can return a movie choice, stored as season 0.
        /// </summary>
        private class EditItemsCmd_Season : ListViewSelectedMultiCommand<VProgram>
        {
            public EditItemsCmd_Season(ListView lv, Window window, ObservableCollection<VProgram> list) : base(lv)
            {
                DoExecute += (sender, parameter, items) =>
                {
                    if (items == null)
                    {
                        return;
                    }
                    if (items.Count <= 0)
                    {
                        return;
                    }

                    // -1 marks a cancelled dialog; 0 is a valid result meaning movie.
                    int season = -1;
                    int oldSeason = items[0].Season;

                    DlgEditSeason dlgEditSeason = new DlgEditSeason();
                    dlgEditSeason.Owner = window;

                    if (dlgEditSeason.Execute(oldSeason))
                    {
                        // The movie choice is stored as season 0, whatever season number the
                        // dialog holds.
                        if (dlgEditSeason.IsMovie)
                        {
                            season = 0;
                        }
                        else
                        {
                            season = dlgEditSeason.Season;
                        }
                    }

                    // Returns on cancel, or if the dialog returned a negative season, so no
                    // program is changed.
                    if (season < 0)
                    {
                        return;
                    }

                    foreach (VProgram program in items)
                    {
                        program.Season = season;

                        // A program moved into a season keeps at least episode 1. For example,
                        // Season 0 and Episode 0 changed to season 2 gives Season 2 and Episode 1;
                        // changing to season 0 leaves the episode number as it was.
                        if (program.Season > 0 && program.Episode <= 0)
                        {
                            program.Episode = 1;
                        }
                    }

                    ObservableCollectionEx<VProgram> oc = list as ObservableCollectionEx<VProgram>;
                    if (oc != null)
                    {
                        oc.TriggerReset();
                    }
                };
            }
        }
        #endregion

        #region EditItemsCmd_EpisodeChange
        /// <summary>
        /// Sets episode numbers on every selected program, seeded from the first one. With
        /// increment on, three selected programs and a start of 5 get 5, 6 and 7, in the order the
        /// selection list gives; without it all three get 5.
        /// </summary>
        private class EditItemsCmd_EpisodeChange : ListViewSelectedMultiCommand<VProgram>
        {
            public EditItemsCmd_EpisodeChange(ListView lv, Window window, ObservableCollection<VProgram> list) : base(lv)
            {
                DoExecute += (sender, parameter, items) =>
                {
                    if (items == null)
                    {
                        return;
                    }
                    if (items.Count <= 0)
                    {
                        return;
                    }

                    int episode = -1;
                    bool increment = false;
                    int oldEpisode = items[0].Episode;

                    DlgEditEpisode dlgEditEpisode = new DlgEditEpisode();
                    dlgEditEpisode.Owner = window;

                    if (dlgEditEpisode.Execute(oldEpisode))
                    {
                        episode = dlgEditEpisode.Episode;
                        increment = dlgEditEpisode.IncrementEpisodeNumber;
                    }

                    // Cancel or a non-positive episode ends the command, so episode 0 can only be
                    // set through EditItemsCmd_EpisodeRemove.
                    if (episode <= 0)
                    {
                        return;
                    }

                    int ep = episode;
                    foreach (VProgram program in items)
                    {
                        program.Episode = ep;

                        if (increment)
                        {
                            ep++;
                        }
                    }

                    ObservableCollectionEx<VProgram> oc = list as ObservableCollectionEx<VProgram>;
                    if (oc != null)
                    {
                        oc.TriggerReset();
                    }
                };
            }
        }
        #endregion

        #region EditItemsCmd_EpisodeRemove
        /// <summary>
        /// Shows no dialog. Only selected programs with season 0 have their episode cleared to 0;
        /// programs in a numbered season keep their episode.
        /// </summary>
        private class EditItemsCmd_EpisodeRemove : ListViewSelectedMultiCommand<VProgram>
        {
            public EditItemsCmd_EpisodeRemove(ListView lv, Window window, ObservableCollection<VProgram> list) : base(lv)
            {
                DoExecute += (sender, parameter, items) =>
                {
                    if (items == null)
                    {
                        return;
                    }
                    if (items.Count <= 0)
                    {
                        return;
                    }

                    foreach (VProgram program in items)
                    {
                        if (program.Season == 0)
                        {
                            program.Episode = 0;
                        }
                    }

                    ObservableCollectionEx<VProgram> oc = list as ObservableCollectionEx<VProgram>;
                    if (oc != null)
                    {
                        oc.TriggerReset();
                    }
                };
            }
        }
        #endregion

        #region EditItemsCmd_AspectRatio
        /// <summary>
        /// Writes the chosen ratio as the video aspect ratio and derives the disc aspect ratio from
        /// it: Standard stays Standard, and every other ratio gives Widescreen. For example,
        /// Cinemascope gives video Cinemascope and disc Widescreen.
        /// </summary>
        private class EditItemsCmd_AspectRatio : ListViewSelectedMultiCommand<VProgram>
        {
            public EditItemsCmd_AspectRatio(ListView lv, Window window, ObservableCollection<VProgram> list, AspectRatio aspectRatio) : base(lv)
            {
                DoExecute += (sender, parameter, items) =>
                {
                    if (items == null)
                    {
                        return;
                    }
                    if (items.Count <= 0)
                    {
                        return;
                    }

                    foreach (VProgram program in items)
                    {
                        program.VideoAspectRatio = aspectRatio;
                        if (program.VideoAspectRatio == AspectRatio.Standard)
                        {
                            program.DiscAspectRatio = AspectRatio.Standard;
                        }
                        else
                        {
                            program.DiscAspectRatio = AspectRatio.Widescreen;
                        }
                    }

                    ObservableCollectionEx<VProgram> oc = list as ObservableCollectionEx<VProgram>;
                    if (oc != null)
                    {
                        oc.TriggerReset();
                    }
                };
            }
        }
        #endregion

        #region EditItemsCmd_AudienceRating
        /// <summary>
        /// Writes the chosen rating to both AudienceRating and AudienceRatingUser, so the two
        /// always match after this command.
        /// </summary>
        private class EditItemsCmd_AudienceRating : ListViewSelectedMultiCommand<VProgram>
        {
            public EditItemsCmd_AudienceRating(ListView lv, Window window, ObservableCollection<VProgram> list, AudienceRating audienceRating) : base(lv)
            {
                DoExecute += (sender, parameter, items) =>
                {
                    if (items == null)
                    {
                        return;
                    }
                    if (items.Count <= 0)
                    {
                        return;
                    }

                    foreach(VProgram program in items)
                    {
                        program.AudienceRating = audienceRating;
                        program.AudienceRatingUser = program.AudienceRating;
                    }

                    ObservableCollectionEx<VProgram> oc = list as ObservableCollectionEx<VProgram>;
                    if (oc != null)
                    {
                        oc.TriggerReset();
                    }
                };
            }
        }
        #endregion

        #region EditItemsCmd_RunningTime
        /// <summary>
        /// Applies one running time to every selected program, seeded from the first. A cancelled
        /// dialog leaves -1, and any result of zero or less ends the command without a change.
        /// </summary>
        private class EditItemsCmd_RunningTime : ListViewSelectedMultiCommand<VProgram>
        {
            public EditItemsCmd_RunningTime(ListView lv, Window window, ObservableCollection<VProgram> list) : base(lv)
            {
                DoExecute += (sender, parameter, items) =>
                {
                    if ( items == null )
                    {
                        return;
                    }
                    if ( items.Count <= 0 )
                    {
                        return;
                    }

                    int runningTime = -1;
                    int oldRunningTime = items[0].RunningTime;

                    DlgEditRunningTime dlgEditRunningTime = new DlgEditRunningTime();
                    dlgEditRunningTime.Owner = window;

                    if ( dlgEditRunningTime.Execute( oldRunningTime ) )
                    {
                        runningTime = dlgEditRunningTime.RunTime;
                    }

                    if ( runningTime <= 0 )
                    {
                        return;
                    }

                    foreach ( VProgram program in items )
                    {
                        program.RunningTime = runningTime;
                    }

                    ObservableCollectionEx<VProgram> oc = list as ObservableCollectionEx<VProgram>;
                    if ( oc != null )
                    {
                        oc.TriggerReset();
                    }
                };
            }
        }
        #endregion

        #region EditItemsCmd_ReleaseDate
        /// <summary>
        /// Applies one release date to every selected program. The dialog is seeded with the first
        /// program's year, month and day, so that program's ReleaseDate must be set.
        /// </summary>
        private class EditItemsCmd_ReleaseDate : ListViewSelectedMultiCommand<VProgram>
        {
            public EditItemsCmd_ReleaseDate(ListView lv, Window window, ObservableCollection<VProgram> list) : base(lv)
            {
                DoExecute += (sender, parameter, items) =>
                {
                    if (items == null)
                    {
                        return;
                    }
                    if (items.Count <= 0)
                    {
                        return;
                    }

                    ReleaseDate releaseDate = null;
                    int oldYear = items[0].ReleaseDate.Year;
                    int oldMonth = items[0].ReleaseDate.Month;
                    int oldDay = items[0].ReleaseDate.Day;

                    DlgEditReleaseDate dlgEditReleaseDate = new DlgEditReleaseDate();
                    dlgEditReleaseDate.Owner = window;

                    if (dlgEditReleaseDate.Execute(oldYear, oldMonth, oldDay))
                    {
                        // The null check below relies on this, as releaseDate stays null only when
                        // the dialog is cancelled.
                        releaseDate = new ReleaseDate(dlgEditReleaseDate.RelDate);
                    }

                    if (releaseDate == null)
                    {
                        return;
                    }

                    foreach (VProgram program in items)
                    {
                        // Each program gets its own ReleaseDate built from the chosen one, so the
                        // programs do not share one instance.
                        program.ReleaseDate = new ReleaseDate(releaseDate);
                    }

                    ObservableCollectionEx<VProgram> oc = list as ObservableCollectionEx<VProgram>;
                    if (oc != null)
                    {
                        oc.TriggerReset();
                    }
                };
            }
        }
        #endregion

        #region EditItemsCmd_Genres
        /// <summary>
        /// Edits genres on every selected program. The dialog is seeded with a copy of the first
        /// program's genres and returns null on cancel. In replace mode each program's list is
        /// cleared and refilled with the dialog's ranks; otherwise the genres are added with rank
        /// 0. GenresRectify then runs on each program.
        /// </summary>
        private class EditItemsCmd_Genres : ListViewSelectedMultiCommand<VProgram>
        {
            public EditItemsCmd_Genres(ObservableCollection<string> availableGenres, ListView lv, Window window, ObservableCollection<VProgram> list) : base(lv)
            {
                DoExecute += (sender, parameter, items) =>
                {
                    if (items == null)
                    {
                        return;
                    }
                    if (items.Count <= 0)
                    {
                        return;
                    }

                    List<GenreInSomething> genres = null;
                    bool replace = true;

                    // A new list is built so the dialog works on its own list rather than the
                    // program's collection.
                    List<GenreInSomething> oldGenres = new List<GenreInSomething>();
                    if (items[0].Genres != null)
                    {
                        foreach (GenreInSomething g in items[0].Genres)
                        {
                            oldGenres.Add(g);
                        }
                    }

                    DlgEditVGenreList dlg = new DlgEditVGenreList();
                    dlg.Owner = window;

                    // Replace is read after Execute, so the user's choice in the dialog decides
                    // between replacing and merging.
                    genres = dlg.Execute(oldGenres, availableGenres);
                    replace = dlg.Replace;

                    if (genres == null)
                    {
                        return;
                    }

                    foreach (VProgram program in items)
                    {
                        if (replace)
                        {
                            program.Genres.Clear();
                            foreach (GenreInSomething genre in genres)
                            {
                                program.GenreAdd(genre.Name, genre.Rank);
                            }
                        }
                        else
                        {
                            foreach (GenreInSomething genre in genres)
                            {
                                program.GenreAdd(genre.Name, 0);
                            }
                        }

                        program.GenresRectify();
                    }

                    ObservableCollectionEx<VProgram> oc = list as ObservableCollectionEx<VProgram>;
                    if (oc != null)
                    {
                        oc.TriggerReset();
                    }
                };
            }
        }
        #endregion

        #region EditItemsCmd_Participants
        /// <summary>
        /// Same pattern as the genre command, for participants: replace mode copies part, kind and
        /// rank, merge mode adds part and kind with rank 0, and ParticipantsRectify runs on each
        /// program afterwards.
        /// </summary>
        private class EditItemsCmd_Participants : ListViewSelectedMultiCommand<VProgram>
        {
            public EditItemsCmd_Participants(ObservableCollection<Participant> VParticipants, ListView lv, Window window, ObservableCollection<VProgram> list) : base(lv)
            {
                DoExecute += (sender, parameter, items) =>
                {
                    if (items == null)
                    {
                        return;
                    }
                    if (items.Count <= 0)
                    {
                        return;
                    }

                    List<ParticipantInSomething> participants = null;
                    bool replace = true;

                    List<ParticipantInSomething> oldParticipants = new List<ParticipantInSomething>();
                    if (items[0].Participants != null)
                    {
                        foreach (ParticipantInSomething participant in items[0].Participants)
                        {
                            oldParticipants.Add(participant);
                        }
                    }

                    DlgEditVParticipantList dlg = new DlgEditVParticipantList();
                    dlg.Owner = window;

                    participants = dlg.Execute(oldParticipants, VParticipants);
                    replace = dlg.Replace;

                    if (participants == null)
                    {
                        return;
                    }

                    foreach (VProgram program in items)
                    {
                        if (replace)
                        {
                            program.Participants.Clear();
                            foreach (ParticipantInSomething participant in participants)
                            {
                                program.ParticipantAdd(participant.Part, participant.Kind, participant.Rank);
                            }
                        }
                        else
                        {
                            foreach (ParticipantInSomething participant in participants)
                            {
                                program.ParticipantAdd(participant.Part, participant.Kind, 0);
                            }
                        }

                        program.ParticipantsRectify();
                    }

                    ObservableCollectionEx<VProgram> oc = list as ObservableCollectionEx<VProgram>;
                    if (oc != null)
                    {
                        oc.TriggerReset();
                    }
                };
            }
        }
        #endregion

        #region EditItemCmd_PlotSummary
        /// <summary>
        /// Edits one program's plot summary. DlgEditPlotSummary is a general text dialog; its title
        /// is set here and set differently by the series-description command.
        /// </summary>
        private class EditItemCmd_PlotSummary : ListViewSelectedOneCommand<VProgram>
        {
            public EditItemCmd_PlotSummary(ListView lv, Window window, ObservableCollection<VProgram> list) : base(lv)
            {
                DoExecute += (sender, parameter, item) =>
                {
                    if (item == null)
                    {
                        return;
                    }

                    DlgEditPlotSummary dlgEditPlotSummary = new DlgEditPlotSummary();
                    dlgEditPlotSummary.Owner = window;
                    dlgEditPlotSummary.Title = ((IInternationalizable)window).L("Plot Summary");
                    if(dlgEditPlotSummary.Execute(item.PlotSummary))
                    {
                        item.PlotSummary = dlgEditPlotSummary.PlotSummary;

                        ObservableCollectionEx<VProgram> oc = list as ObservableCollectionEx<VProgram>;
                        if (oc != null)
                        {
                            oc.TriggerReset();
                        }
                    }
                };
            }
        }
        #endregion

        #region EditItemsCmd_SeriesArt
        /// <summary>
        /// Same file-loading and MD5 storage as the program art command, but the hash goes to the
        /// series of each selected program. Since Execute gave every program its own series, only
        /// the selected programs' series change; programs whose series Guid is not found are
        /// skipped.
        /// </summary>
        private class EditItemsCmd_SeriesArt : ListViewSelectedMultiCommand<VProgram>
        {
            public EditItemsCmd_SeriesArt(IdentificationInformation info, ListView lv, Window window, ObservableCollection<VProgram> list) : base(lv)
            {
                DoExecute += (sender, parameter, items) =>
                {
                    if (items == null)
                    {
                        return;
                    }
                    if (items.Count <= 0)
                    {
                        return;
                    }

                    if(info == null)
                    {
                        return;
                    }

                    string md5 = "";
                    DlgEditVMedium dlgEditVMedium = (DlgEditVMedium)window;
                    string filename = dlgEditVMedium.GetCoverArtFilename();

                    if (filename.IsNullOrReallyEmpty())
                    {
                        return;
                    }

                    try
                    {
                        using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                        {
                            using (MemoryStream memoryStream = new MemoryStream())
                            {
                                stream.CopyTo(memoryStream);
                                if (memoryStream != null && memoryStream.Length > 0)
                                {
                                    memoryStream.Position = 0;
                                    md5 = HashMD5.Sum(memoryStream);

                                    if (!info.HasCoverArt(md5))
                                    {
                                        info.AddCoverArt(md5, memoryStream);
                                    }
                                    
                                    foreach (VProgram program in items)
                                    {
                                        // Series are resolved through Info on each call rather
                                        // than held by reference, so the series that
                                        // program.Series currently names is the one edited.
                                        VSeries series = info.MediumBundle.FindSeriesByGuid(program.Series);
                                        if (series != null)
                                        {
                                            series.ArtMD5 = md5;
                                        }
                                    }

                                    ObservableCollectionEx<VProgram> oc = list as ObservableCollectionEx<VProgram>;
                                    if (oc != null)
                                    {
                                        oc.TriggerReset();
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                };
            }
        }
        #endregion

        #region EditItemsCmd_SeriesTitles
        /// <summary>
        /// Edits the display and sort titles of the series of every selected program. The dialog is
        /// seeded from the first program's series, or with empty strings if that series is not
        /// found; cancelling changes nothing.
        /// </summary>
        private class EditItemsCmd_SeriesTitles : ListViewSelectedMultiCommand<VProgram>
        {
            public EditItemsCmd_SeriesTitles(IdentificationInformation info, ListView lv, Window window, ObservableCollection<VProgram> list) : base(lv)
            {
                DoExecute += (sender, parameter, items) =>
                {
                    if (items == null)
                    {
                        return;
                    }
                    if (items.Count <= 0)
                    {
                        return;
                    }

                    if (info == null)
                    {
                        return;
                    }

                    string mainTitle = "";
                    string sortTitle = "";

                    VSeries series = info.MediumBundle.FindSeriesByGuid(items[0].Series);
                    if (series != null)
                    {
                        mainTitle = series.TitleDisplay;
                        sortTitle = series.Title;
                    }
                    
                    DlgEditTitles dlgEditTitles = new DlgEditTitles();
                    dlgEditTitles.Owner = window;
                    
                    if (!dlgEditTitles.Execute(false, mainTitle, sortTitle, ""))
                    {
                        return;
                    }

                    // The results are read once and then written into each selected program's
                    // series.
                    string _mainTitle = dlgEditTitles.TitleDisplay;
                    string _sortTitle = dlgEditTitles.TitleSort;

                    foreach (VProgram program in items)
                    {
                        series = info.MediumBundle.FindSeriesByGuid(program.Series);
                        if (series != null)
                        {
                            series.TitleDisplay = _mainTitle;
                            series.Title = _sortTitle;
                        }
                            
                    }

                    ObservableCollectionEx<VProgram> oc = list as ObservableCollectionEx<VProgram>;
                    if (oc != null)
                    {
                        oc.TriggerReset();
                    }
                };
            }
        }
        #endregion

        #region EditItemsCmd_SeriesDescription
        /// <summary>
        /// Edits the description of each selected program's series, seeded from the first program's
        /// series and reusing the plot-summary dialog under a different title.
        /// </summary>
        private class EditItemsCmd_SeriesDescription : ListViewSelectedMultiCommand<VProgram>
        {
            public EditItemsCmd_SeriesDescription(IdentificationInformation info, ListView lv, Window window, ObservableCollection<VProgram> list) : base(lv)
            {
                DoExecute += (sender, parameter, items) =>
                {
                    if (items == null)
                    {
                        return;
                    }
                    if (items.Count <= 0)
                    {
                        return;
                    }

                    if (info == null)
                    {
                        return;
                    }

                    string description = "";

                    VSeries series = info.MediumBundle.FindSeriesByGuid(items[0].Series);
                    if (series != null)
                    {
                        description = series.Description;
                    }

                    DlgEditPlotSummary dlgEditPlotSummary = new DlgEditPlotSummary();
                    dlgEditPlotSummary.Owner = window;
                    dlgEditPlotSummary.Title = ((IInternationalizable)window).L("Series Description");
                    
                    if (!dlgEditPlotSummary.Execute(description))
                    {
                        return;
                    }

                    string _description = dlgEditPlotSummary.PlotSummary;
                    
                    foreach (VProgram program in items)
                    {
                        series = info.MediumBundle.FindSeriesByGuid(program.Series);
                        if (series != null)
                        {
                            series.Description = _description;
                        }
                    }

                    ObservableCollectionEx<VProgram> oc = list as ObservableCollectionEx<VProgram>;
                    if (oc != null)
                    {
                        oc.TriggerReset();
                    }
                };
            }
        }
        #endregion

        #region EditItemsCmd_SelectExistingSeries
        /// <summary>
        /// Replaces the art, titles and description of each selected program's series with those of
        /// an existing series the user picks. The picker and the art fetch both need Core; the
        /// CanExecute handler marks the command not executable when Core, its server address or its
        /// cover-art cache is missing.
        /// </summary>
        private class EditItemsCmd_SelectExistingSeries : ListViewSelectedMultiCommand<VProgram>
        {
            public EditItemsCmd_SelectExistingSeries(IdentificationInformation info, ImporterCore core, ListView lv, Window window, ObservableCollection<VProgram> list) : base(lv)
            {
                CanExecute += (ref bool execute) =>
                {
                    // Returns right after marking it false so the later checks never dereference a
                    // null core.
                    if(core == null)
                    {
                        execute = false;
                        return;
                    }

                    if (core.ServerAddress == null)
                    {
                        execute = false;
                    }

                    if (core.CoverArtCache == null)
                    {
                        execute = false;
                    }
                };

                DoExecute += (sender, parameter, items) =>
                {
                    if (items == null)
                    {
                        return;
                    }
                    if (items.Count <= 0)
                    {
                        return;
                    }

                    VSeries selection = null;

                    DlgSelectExistingSeries dlg = new DlgSelectExistingSeries(core);
                    dlg.Owner = window;
                    if (dlg.Execute())
                    {
                        selection = dlg.Selected;
                    }

                    if (selection == null)
                    {
                        return;
                    }

                    // The art must be fetched from the cache for the chosen series' MD5. If it
                    // cannot be, an error box is shown and no series is changed, so a program
                    // never ends up pointing at art Info does not hold.
                    FileInfo fileInfo = core.CoverArtCache.GetFileInfo(core.ServerAddress, selection.ArtMD5, MediaKind.VideoSeries, 0, 0, false);
                    if (fileInfo == null)
                    {
                        string message = ((IInternationalizable)window).L("Series art is not available. Please try again later.");
                        string caption = ((IInternationalizable)window).L("Cover Art Missing");
                        MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    // Registered from the cached file rather than a stream. Only the copied fields
                    // change, so each program keeps its own series Guid.
                    info.AddCoverArt(selection.ArtMD5, fileInfo);

                    foreach (VProgram program in items)
                    {
                        VSeries series = info.MediumBundle.FindSeriesByGuid(program.Series);
                        if (series != null)
                        {
                            series.ArtMD5 = selection.ArtMD5;
                            series.Title = selection.Title;
                            series.TitleDisplay = selection.TitleDisplay;
                            series.Description = selection.Description;
                        }
                    }

                    ObservableCollectionEx<VProgram> oc = list as ObservableCollectionEx<VProgram>;
                    if (oc != null)
                    {
                        oc.TriggerReset();
                    }
                };
            }
        }
        #endregion

        #region EditItemCmd_CloneExistingSeries
        /// <summary>
        /// Copies the selected program's series art, titles and description into the series of
        /// every program in the bundle, not just the selected ones. Since AreSeriesIdentical
        /// compares exactly these four fields, btnOK_Click will then merge all those series into
        /// one.
        /// </summary>
        private class EditItemCmd_CloneExistingSeries : ListViewSelectedOneCommand<VProgram>
        {
            public EditItemCmd_CloneExistingSeries(IdentificationInformation info, ListView lv, Window window, ObservableCollection<VProgram> list) : base(lv)
            {
                DoExecute += (sender, parameter, item) =>
                {
                    if (item == null)
                    {
                        return;
                    }

                    // The loop below also writes into this same series, which is harmless because
                    // the values copied are its own.
                    VSeries series = info.MediumBundle.FindSeriesByGuid(item.Series);
                    if (series == null)
                    {
                        return;
                    }

                    foreach(VProgram program in info.MediumBundle.Programs)
                    {
                        VSeries _series = info.MediumBundle.FindSeriesByGuid(program.Series);
                        if (_series != null)
                        {
                            _series.ArtMD5 = series.ArtMD5;
                            _series.Title = series.Title;
                            _series.TitleDisplay = series.TitleDisplay;
                            _series.Description = series.Description;
                        }
                    }

                    ObservableCollectionEx<VProgram> oc = list as ObservableCollectionEx<VProgram>;
                    if (oc != null)
                    {
                        oc.TriggerReset();
                    }
                };
            }
        }
        #endregion

        #region DeleteItemsCmd
        /// <summary>
        /// Removes the selected programs after a Yes/No confirmation. The prompt uses the singular
        /// key for one program and formats the plural key with the count, so three selected gives
        /// the plural text with 3 in place of {0}.
        /// </summary>
        private class DeleteItemsCmd : ListViewSelectedMultiCommand<VProgram>
        {
            public DeleteItemsCmd(IdentificationInformation info, ListView lv, Window window, ObservableCollection<VProgram> list) : base(lv)
            {
                DoExecute += (sender, parameter, items) =>
                {
                    if (items == null)
                    {
                        return;
                    }
                    if (items.Count <= 0)
                    {
                        return;
                    }

                    string message = ((IInternationalizable)window).L("Are you sure you want to remove 1 episode?");
                    if (items.Count > 1)
                    {
                        message = string.Format(((IInternationalizable)window).L("Are you sure you want to remove {0} episodes?"), items.Count);
                    }

                    if (MessageBox.Show(message, ((IInternationalizable)window).L("Confirm Delete"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    {
                        return;
                    }

                    // Programs are removed from the bundle, the medium's program list and the
                    // displayed list, so what is saved matches what is shown.
                    foreach (VProgram program in items)
                    {
                        info.MediumBundle.Programs.Remove(program);
                        info.MediumBundle.Medium.Programs.Remove(program.Guid);
                        // Remove on the observable collection raises its own change notification,
                        // so no reset is needed here.
                        list.Remove(program);
                    }
                };
            }
        }
        #endregion

        #endregion

        #endregion

        #region Window

        /// <summary>
        /// Shared picker for the medium art and the program and series art commands. It allows a
        /// single .jpg file and returns an empty string on cancel, which every caller checks before
        /// opening the file.
        /// </summary>
        private string GetCoverArtFilename()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = ".jpg";
            dlg.Filter = "Images (.jpg)|*.jpg";
            dlg.Multiselect = false;
            dlg.Title = L("Select Cover Art");

            if (dlg.ShowDialog() == true)
            {
                return dlg.FileName;
            }

            return "";
        }

        /// <summary>
        /// Translates the window first, because ListView_ConfigureGridView finds columns by their
        /// translated headers.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InternationalizationTool.TranslateWindow(this, LanguageManager.GetInstance());

            // When PerformTranslation is false the handler returns here, so neither the converter
            // bindings nor the initial focus are set.
            if (!LanguageManager.GetInstance().PerformTranslation)
            {
                return;
            }

            ListView_ConfigureGridView();

            txtTitleDisplay.Focus();
        }

        /// <summary>
        /// OK is enabled only when both titles are non-empty after trimming; the sort box's handler
        /// uses the same test, so typing in either box keeps the button in step.
        /// </summary>
        private void txtTitleDisplay_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            btnOK.IsEnabled =  (!TitleDisplay.IsNullOrReallyEmpty() && !TitleSort.IsNullOrReallyEmpty());

        }

        /// <summary>
        /// When focus leaves the display box with a display title but no sort title, a sort title
        /// is derived from the display title. A sort title the user has typed is never overwritten.
        /// </summary>
        private void txtTitleDisplay_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!TitleDisplay.IsNullOrReallyEmpty() && TitleSort.IsNullOrReallyEmpty())
            {
                txtTitleSort.Text = TitlingTool.StrU_ForSortingPurposes(TitleDisplay);
            }
        }

        private void txtTitleSort_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            btnOK.IsEnabled = (!TitleDisplay.IsNullOrReallyEmpty() && !TitleSort.IsNullOrReallyEmpty());

        }
        /// <summary>
        /// Replaces the medium's cover art with a picked JPEG and updates the preview. It then asks
        /// whether to use the art for every program and, only after a Yes, whether to use it for
        /// every program's series as well.
        /// </summary>
        private void btnArt_Click(object sender, RoutedEventArgs e)
        {
            string md5 = "";        // This will be stored in the item object so we can reload it if it is edited.

            string filename = GetCoverArtFilename();

            if (filename.IsNullOrReallyEmpty())
            {
                return;
            }

            // Load file into memory
            // Replace current byte array with the one from memory
            // CLOSE the FILE!!!

            try
            {
                using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        stream.CopyTo(memoryStream);
                        if (memoryStream != null && memoryStream.Length > 0)
                        {
                            memoryStream.Position = 0;
                            md5 = HashMD5.Sum(memoryStream);

                            // Stored once per hash, as in the art commands, so the medium and any
                            // programs given this art share one entry.
                            if (!Info.HasCoverArt(md5))
                            {
                                Info.AddCoverArt(md5, memoryStream);
                            }

                            // The medium's art key and the preview change before either question,
                            // so answering No to both still changes the medium's art.
                            Info.MediumBundle.Medium.ArtMD5 = md5;
                            imgArt.Source = Info.GetCoverArt(Info.MediumBundle.Medium.ArtMD5);

                            //---------------------------------------------------------
                            // Update art in programs - ask user first since all previous
                            // art associations will be replaced including any custom
                            // episode series art.
                            //---------------------------------------------------------
                            MessageBoxResult result = MessageBox.Show(
                                L("Replace art for all episodes?"),
                                L("Update Art"), 
                                MessageBoxButton.YesNo, MessageBoxImage.Question
                                );

                            if (result == MessageBoxResult.Yes)
                            {
                                foreach (VProgram program in Info.MediumBundle.Programs)
                                {
                                    program.ArtMD5 = md5;
                                }

                                // Ask again, seperately, in eves the series association was replaces so user
                                // can keep unique episode series art
                                result = MessageBox.Show(
                                L("Replace art for all episode series?"),
                                L("Update Art"),
                                MessageBoxButton.YesNo, MessageBoxImage.Question
                                );

                                if (result == MessageBoxResult.Yes)
                                {
                                    foreach (VProgram program in Info.MediumBundle.Programs)
                                    {
                                        VSeries series = Info.MediumBundle.FindSeriesByGuid(program.Series);
                                        if (series != null)
                                        {
                                            series.ArtMD5 = md5;
                                        }
                                    }
                                }

                                // The list is reset only in the Yes branch, because only then did
                                // program or series art shown in the rows change.
                                _programs.TriggerReset();
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates a program and a series of its own. With a template, both are deep clones of the
        /// template program and its series; without one, or if the template's series is not found,
        /// the defaults below are used. New Guids keep the clones apart from their originals. The
        /// program is registered in the bundle and the medium but not in the display list, which
        /// callers update.
        /// </summary>
        private VProgram AddProgram(VProgram vProgramTemplateToCopy)
        {
            //---------------------------------------------
            // Create series
            //---------------------------------------------
            VSeries series = null;
            if (vProgramTemplateToCopy != null)
            {
                VSeries _series = Info.MediumBundle.FindSeriesByGuid(vProgramTemplateToCopy.Series);
                if (_series != null)
                {
                    series = _series.DeepClone();
                }
            }
            if (series == null)
            {
                // The default series' titles are the literal "Untitled", while the default
                // program's titles go through L.
                series = new VSeries("", "");
                series.Title = "Untitled";
                series.TitleDisplay = "Untitled";
            }

            series.Guid = Guid.NewGuid();
            Info.MediumBundle.Series.Add(series);

            //---------------------------------------------
            // Create program
            //---------------------------------------------
            VProgram program = null;
            if (vProgramTemplateToCopy != null)
            {
                program = vProgramTemplateToCopy.DeepClone();
            }
            if (program == null)
            {
                program = new VProgram();

                program.TitleSort = L("Untitled");
                program.TitleDisplay = L("Untitled");
                program.DiscAspectRatio = AspectRatio.Widescreen;
                program.VideoAspectRatio = AspectRatio.Widescreen;
                program.AudienceRating = AudienceRating.NotRated;
                // A new program's release date uses the current year, with month and day set to
                // zero.
                program.ReleaseDate = new ReleaseDate(DateTime.Now.Year, 0, 0);
            }

            program.Guid = Guid.NewGuid();
            program.Series = series.Guid;

            // Added both to the bundle's program objects and, by Guid, to the medium's program
            // list; DeleteItemsCmd removes from both as well.
            Info.MediumBundle.Programs.Add(program);

            //---------------------------------------------
            // Add program to medium
            //---------------------------------------------
            Info.MediumBundle.Medium.Programs.Add(program.Guid);

            return program;
        }

        /// <summary>
        /// Adds a blank program with default values and shows it in the list.
        /// </summary>
        private void puAddNew_Click(object sender, RoutedEventArgs e)
        {
            VProgram program = AddProgram(null);

            _programs.Add(program);
            _programs.TriggerReset();
        }

        /// <summary>
        /// Clears every aspect-ratio check and then checks the one matching the selected program's
        /// video aspect ratio. With no selection, or more than one, no item stays checked.
        /// </summary>
        private void puEditAspectRatio_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            puEditAspectRatio_Standard.IsChecked = false;
            puEditAspectRatio_Widescreen.IsChecked = false;
            puEditAspectRatio_ThirtyFiveMM.IsChecked = false;
            puEditAspectRatio_Cinemascope.IsChecked = false;
            puEditAspectRatio_Anamorphic.IsChecked = false;

            if (lvItems.SelectedItems.Count != 1)
            {
                return;
            }

            VProgram program = lvItems.SelectedItem as VProgram;

            if (program == null)
            {
                return;
            }

            switch (program.VideoAspectRatio)
            {
                case AspectRatio.Standard:
                    puEditAspectRatio_Standard.IsChecked = true;
                    break;
                case AspectRatio.Widescreen:
                    puEditAspectRatio_Widescreen.IsChecked = true;
                    break;
                case AspectRatio.ThirtyFiveMM:
                    puEditAspectRatio_ThirtyFiveMM.IsChecked = true;
                    break;
                case AspectRatio.Cinemascope:
                    puEditAspectRatio_Cinemascope.IsChecked = true;
                    break;
                case AspectRatio.Anamorphic:
                    puEditAspectRatio_Anamorphic.IsChecked = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Same scheme as the aspect-ratio submenu, using the program's AudienceRating; a value
        /// with no menu item leaves every item unchecked.
        /// </summary>
        private void puEditAudienceRating_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            puEditAudienceRating_NotRated.IsChecked = false;
            puEditAudienceRating_X.IsChecked = false;
            puEditAudienceRating_Unrated.IsChecked = false;
            puEditAudienceRating_NC17.IsChecked = false;
            puEditAudienceRating_TVMA.IsChecked = false;
            puEditAudienceRating_R.IsChecked = false;
            puEditAudienceRating_TV14.IsChecked = false;
            puEditAudienceRating_PG13.IsChecked = false;
            puEditAudienceRating_PG.IsChecked = false;
            puEditAudienceRating_G.IsChecked = false;
            puEditAudienceRating_TVY7.IsChecked = false;
            puEditAudienceRating_TVY.IsChecked = false;

            if (lvItems.SelectedItems.Count != 1)
            {
                return;
            }

            VProgram program = lvItems.SelectedItem as VProgram;

            if (program == null)
            {
                return;
            }

            switch (program.AudienceRating)
            {
                case AudienceRating.NotRated:
                    puEditAudienceRating_NotRated.IsChecked = true;
                    break;
                case AudienceRating.X:
                    puEditAudienceRating_X.IsChecked = true;
                    break;
                case AudienceRating.Unrated:
                    puEditAudienceRating_Unrated.IsChecked = true;
                    break;
                case AudienceRating.NC17:
                    puEditAudienceRating_NC17.IsChecked = true;
                    break;
                case AudienceRating.TVMA:
                    puEditAudienceRating_TVMA.IsChecked = true;
                    break;
                case AudienceRating.R:
                    puEditAudienceRating_R.IsChecked = true;
                    break;
                case AudienceRating.TV14:
                    puEditAudienceRating_TV14.IsChecked = true;
                    break;
                case AudienceRating.PG13:
                    puEditAudienceRating_PG13.IsChecked = true;
                    break;
                case AudienceRating.PG:
                    puEditAudienceRating_PG.IsChecked = true;
                    break;
                case AudienceRating.G:
                    puEditAudienceRating_G.IsChecked = true;
                    break;
                case AudienceRating.TVY7:
                    puEditAudienceRating_TVY7.IsChecked = true;
                    break;
                case AudienceRating.TVY:
                    puEditAudienceRating_TVY.IsChecked = true;
                    break;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            //------------------------------------------------------------
            // Guarantee there only exists 1 of each unique series, also
            // adjusting programs to point to the unique set
            //------------------------------------------------------------
            if (Info.MediumBundle.Series.Count > 1)
            {
                // Walks each series i against later ones j. Going down from the end means that
                // removing series j never shifts an index still to be visited. For example, [A, B,
                // A2] with A2 identical to A: i=0, j=2 removes A2 and re-points its programs to A,
                // and j=1 keeps B. The count is then 2, so the loop ends with [A, B].
                for (int i = 0; i < Info.MediumBundle.Series.Count - 1; i++)
                {
                    VSeries seriesToCompareWith = Info.MediumBundle.Series[i];

                    for (int j = Info.MediumBundle.Series.Count - 1; j > i; j--)
                    {
                        VSeries seriesToCompareTo = Info.MediumBundle.Series[j];

                        // Identity means equal titles, art key and description; the differing
                        // Guids from Execute's and AddProgram's cloning are ignored, so those
                        // clones merge back when left unedited.
                        if (AreSeriesIdentical(seriesToCompareWith, seriesToCompareTo))
                        {
                            Info.MediumBundle.Series.Remove(seriesToCompareTo);

                            foreach (VProgram program in Info.MediumBundle.Programs)
                            {
                                if (program.Series.Equals(seriesToCompareTo.Guid))
                                {
                                    program.Series = seriesToCompareWith.Guid;
                                }
                            }
                        }
                    }
                }
            }

            // Runs after the merge and all edits, so it sees the final art references of the
            // medium, programs and series.
            Info.ClearUnusedCoverArt();
            // The medium titles are written before the program check, so Info holds them even when
            // the check below keeps the dialog open.
            Info.MediumBundle.Medium.TitleDisplay = TitleDisplay;
            Info.MediumBundle.Medium.Title = TitleSort;

            // With no programs left an error is shown and DialogResult stays unset, so the window
            // stays open for further editing.
            if (Info.MediumBundle.Programs.Count <= 0)
            {
                string message = L("Please provide information for at least one episode.");
                string caption = L("Episode Missing");
                MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Error);

                return;
            }

            // Setting DialogResult closes the modal window and makes ShowDialog, and so Execute,
            // return true.
            DialogResult = true;
        }

        /// <summary>
        /// Two nulls count as identical and a single null does not. Otherwise the series match only
        /// when Title, TitleDisplay, ArtMD5 and Description are each equal by ordinal,
        /// case-sensitive string comparison; Guid is not compared.
        /// </summary>
        bool AreSeriesIdentical(VSeries series1, VSeries series2)
        {
            if(series1 == null && series2 == null)
            {
                return true;
            }
            if(series1 == null && series2 != null)
            {
                return false;
            }
            if(series1 != null && series2 == null)
            {
                return false;
            }
            if(!series1.Title.Equals(series2.Title))
            {
                return false;
            }
            if(!series1.TitleDisplay.Equals(series2.TitleDisplay))
            {
                return false;
            }
            if(!series1.ArtMD5.Equals(series2.ArtMD5))
            {
                return false;
            }
            if(!series1.Description.Equals(series2.Description))
            {
                return false;
            }
            return true;
        }

        #endregion
    }
}
