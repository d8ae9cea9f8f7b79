/*
 * Shows a modal window where the user collects video files, has their metadata looked up through
 * TheMovieDB, reviews the results in a list and corrects them before confirming. Files come from a
 * file dialog or a folder scan and pass through FileAndDirectoryTool.BuildFileList. The resulting
 * sources go to a background fetcher, whose results are appended to FilesToProcess, the collection
 * the list view shows. Context-menu entries are wired to nested command classes. Each command
 * edits the selected ImportInformation items in place and then resets the shared collection so the
 * rows redraw. Column bindings are set up when the window loads, and a fetch still running is
 * cancelled when the window closes.
 */
using Alvotor.MetadataServices.Generic;
using Alvotor.MetadataServices.TheMovieDB.org;
using Alvotor.Utilities.Extensions;
using Alvotor.Utilities.Internationalization;
using Alvotor.Utilities.Observables;
using Alvotor.WPF.Internationalization;
using EltaTo.AMS.ClientTools.Agent.Video.Import;
using EltaTo.AMS.VideoImportUtility2.Core;
using EltaTo.AMS.VideoImportUtility2.Fetchers;
using EltaTo.AMS.VideoImportUtility2.UI.Commands;
using EltaTo.AMS.VideoImportUtility2.UI.Dialogs;
using EltaTo.AMS.VideoImportUtility2.UI.Tools;
using EltaTo.AMS.VideoImportUtility2.UI.ValueConverters;
using EltaTo.AMS.VideoImportUtility2.UI.Video;
using EltaTo.Media.Generic;
using EltaTo.Media.Video;
using EltaTo.Storage;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

namespace EltaTo.AMS.VideoImportUtility2.UI.Video
{
    public partial class DlgImportFiles : Window, IInternationalizable
    {
        #region Localization

        /// <summary>
        /// Returns the localized text for key from the shared LanguageManager. A null or blank key
        /// returns an empty string without any lookup. The nested commands reach this method by
        /// casting their window to IInternationalizable or DlgImportFiles.
        /// </summary>
        public string L(string key)
        { return (key.IsNullOrReallyEmpty() ? "" : LanguageManager.GetInstance().Lookup(key)); }

        /// <summary>
        /// Builds the full list of keys this window needs translated: keys found in the window
        /// itself, the converter's keys, and the literals passed to L in this code. Any new
        /// L("...") literal added below belongs in this list too.
        /// </summary>
        public List<string> InternationalizationKeys()
        {
            // InternationalizationTool scans this window for translatable texts, and the code-only
            // strings are appended to the list it returns.
            List<string> keys = InternationalizationTool.WhatToTranslateInThisWindow(this);
            // Several list columns show text produced by ImportInformationFieldConverter, so its
            // keys are merged in.
            keys.AddRange(ImportInformationFieldConverter.InternationalizationKeys());
            keys.Add("Some files could not be included in the import.");
            keys.Add("Files that already have metadata cannot be imported again.");
            keys.Add("Please delete their metadata if they must be re-imported.");
            keys.Add("Files Skipped");
            keys.Add("Add Video File(s)");
            keys.Add("Note: All subfolders WILL be included");
            keys.Add("Note: Subfolders will NOT be included");
            keys.Add("Select a folder containing TV Shows");
            keys.Add("Select Cover Art");
            keys.Add("Replace art for series as well?");
            keys.Add("Update Art");
            keys.Add("Edit Plot Summary for all programs?");
            keys.Add("Edit Plot Summary");
            keys.Add("Series art is not available. Please try again later.");
            keys.Add("Cover Art Missing");
            keys.Add("Are you sure you want to remove 1 file?");
            keys.Add("Are you sure you want to remove {0} files?");
            keys.Add("Confirm Delete");
            return keys;
        }

        #endregion Localization

        #region Properties

        /// <summary>
        /// Set only by the public constructor. It is handed to the commands that need the master
        /// genre and participant lists, the medium editor, and the existing-series lookup with its
        /// cover-art cache.
        /// </summary>
        public ImporterCore Core { get; private set; }

        /// <summary>
        /// The TheMovieDB lookup tool. It is passed to the fetcher in AddFiles, to the search
        /// command and to the existing-series command.
        /// </summary>
        protected TheMovieDBTool Tool { get; private set; }
        /// <summary>
        /// The list view's items source. Every command receives this same instance, and the count
        /// label follows its CollectionChanged events.
        /// </summary>
        public ObservableCollectionEx<ImportInformation> FilesToProcess { get { return _filesToProcess; } }
        private ObservableCollectionEx<ImportInformation> _filesToProcess = new ObservableCollectionEx<ImportInformation>();

        /// <summary>
        /// Holds the running fetch. AddFiles sets it and the completion handler clears it, so a
        /// non-null value means a lookup is still in progress and Window_Closed will cancel it.
        /// </summary>
        private Fetcher_ImportInformation_TheMovieDBorg _fetcher;

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Only builds the visual tree. Because it is private, callers must use the constructor
        /// that takes a core and a tool.
        /// </summary>
        private DlgImportFiles()
        { InitializeComponent(); }

        /// <summary>
        /// Both arguments are required because the commands wired below capture them. A null for
        /// either throws before any UI is built.
        /// </summary>
        public DlgImportFiles(ImporterCore core, TheMovieDBTool tool)
        {
            if (core == null) throw new Exception("Missing Core");
            if (tool == null) throw new Exception("Missing Tool");

            InitializeComponent();

            Core = core;
            Tool = tool;

            // After the binding, every add, remove or reset rewrites the count label from the "{0}
            // files" key. For example, the third added result gives "3 files" when no translation
            // applies.
            lvItems.ItemsSource = FilesToProcess;
            FilesToProcess.CollectionChanged += (sender, e) => { txtbCount.Text = (string.Format(L("{0} files"), FilesToProcess.Count)); };

            // This must be done after the ListView is bound to it's items source
            ListView_AssignPopupMenuHandlers();
        }

        #endregion Constructor

        #region Configure ListView

        /// <summary>
        /// Gives each known column a binding to a field of ImportInformation. Columns are looked up
        /// by their translated header text. When a header is not found, GetColumn yields null and
        /// that column keeps whatever the markup defined.
        /// </summary>
        private void ListView_ConfigureGridView()
        {
            // get the DefectDescription column and set its text to
            // the only kind of binding we need for that column, simply bind
            // to the object in the ListView
            GridViewColumn gvc = ListViewTool.GetColumn(lvItems, L("Missing Data"));
            if (gvc != null)
            {
                // The empty path binds the cell to the whole ImportInformation item, and the
                // converter picks the field to show. The last argument is the separator, so a
                // field with several values appears one value per line.
                gvc.DisplayMemberBinding = new Binding("")
                {
                    Converter = new ImportInformationFieldConverter(ImportInformationFieldConverter.FieldName.DefectDescription, "", "\n")
                };
            }

            // The File column shows the file name and its location through the same converter,
            // also split across lines.
            gvc = ListViewTool.GetColumn(lvItems, L("File"));
            if (gvc != null)
            {
                gvc.DisplayMemberBinding = new Binding("")
                {
                    Converter = new ImportInformationFieldConverter(ImportInformationFieldConverter.FieldName.FileNameAndLocation, "", "\n")
                };
            }

            // The Art column shows an image instead of text, so it gets a cell template instead of
            // a DisplayMemberBinding.
            gvc = ListViewTool.GetColumn(lvItems, L("Art"));
            if (gvc != null)
            {
                // The converter turns the item into the image source. Its separator is empty
                // because the column holds a single picture.
                Binding bindingArt = new Binding("")
                {
                    Converter = new ImportInformationFieldConverter(ImportInformationFieldConverter.FieldName.Art, "", ""),
                    Mode = BindingMode.OneWay
                };

                // DisplayMemberBinding can only show text. An Image element is therefore created
                // through a FrameworkElementFactory, its Source is bound through the converter,
                // and the template is set as the column's CellTemplate.
                FrameworkElementFactory factoryArt = new FrameworkElementFactory(typeof(Image));
                factoryArt.SetBinding(Image.SourceProperty, bindingArt);
                DataTemplate templateArt = new DataTemplate();
                templateArt.VisualTree = factoryArt;
                gvc.CellTemplate = templateArt;
            }

            // The series and episode title columns show the display-title lists, one title per
            // line.
            gvc = ListViewTool.GetColumn(lvItems, L("Series Title (Display)"));
            if (gvc != null)
            {
                gvc.DisplayMemberBinding = new Binding("")
                {
                    Converter = new ImportInformationFieldConverter(ImportInformationFieldConverter.FieldName.SeriesTitleDisplayList, "", "\n")
                };
            }

            gvc = ListViewTool.GetColumn(lvItems, L("Episode Title (Display)"));
            if (gvc != null)
            {
                gvc.DisplayMemberBinding = new Binding("")
                {
                    Converter = new ImportInformationFieldConverter(ImportInformationFieldConverter.FieldName.ProgramTitleDisplayList, "", "\n")
                };
            }

            // Season and Episode show the list fields of the item's programs, so a medium with
            // several programs shows several lines.
            gvc = ListViewTool.GetColumn(lvItems, L("Season"));
            if (gvc != null)
            {
                gvc.DisplayMemberBinding = new Binding("")
                {
                    Converter = new ImportInformationFieldConverter(ImportInformationFieldConverter.FieldName.SeasonList, "", "\n")
                };
            }

            gvc = ListViewTool.GetColumn(lvItems, L("Episode"));
            if (gvc != null)
            {
                gvc.DisplayMemberBinding = new Binding("")
                {
                    Converter = new ImportInformationFieldConverter(ImportInformationFieldConverter.FieldName.EpisodeList, "", "\n")
                };
            }

            // The column headed A/R shows the AspectRatioList field.
            gvc = ListViewTool.GetColumn(lvItems, L("A/R"));
            if (gvc != null)
            {
                gvc.DisplayMemberBinding = new Binding("")
                {
                    Converter = new ImportInformationFieldConverter(ImportInformationFieldConverter.FieldName.AspectRatioList, "", "\n")
                };
            }

            // Rating shows AudienceRatingList, Time shows RunningTimeList and Date shows
            // ReleaseDateList, each joined with line breaks.
            gvc = ListViewTool.GetColumn(lvItems, L("Rating"));
            if (gvc != null)
            {
                gvc.DisplayMemberBinding = new Binding("")
                {
                    Converter = new ImportInformationFieldConverter(ImportInformationFieldConverter.FieldName.AudienceRatingList, "", "\n")
                };
            }

            gvc = ListViewTool.GetColumn(lvItems, L("Time"));
            if (gvc != null)
            {
                gvc.DisplayMemberBinding = new Binding("")
                {
                    Converter = new ImportInformationFieldConverter(ImportInformationFieldConverter.FieldName.RunningTimeList, "", "\n")
                };
            }

            gvc = ListViewTool.GetColumn(lvItems, L("Date"));
            if (gvc != null)
            {
                gvc.DisplayMemberBinding = new Binding("")
                {
                    Converter = new ImportInformationFieldConverter(ImportInformationFieldConverter.FieldName.ReleaseDateList, "", "\n")
                };
            }

            // Genres and Participants show their list fields, with one entry per line.
            gvc = ListViewTool.GetColumn(lvItems, L("Genres"));
            if (gvc != null)
            {
                gvc.DisplayMemberBinding = new Binding("")
                {
                    Converter = new ImportInformationFieldConverter(ImportInformationFieldConverter.FieldName.GenreList, "", "\n")
                };
            }

            gvc = ListViewTool.GetColumn(lvItems, L("Participants"));
            if (gvc != null)
            {
                gvc.DisplayMemberBinding = new Binding("")
                {
                    Converter = new ImportInformationFieldConverter(ImportInformationFieldConverter.FieldName.ParticipantList, "", "\n")
                };
            }

            // The last column shows PlotSummaryList. Any column not matched above is left with its
            // markup binding.
            gvc = ListViewTool.GetColumn(lvItems, L("Plot Summary"));
            if (gvc != null)
            {
                gvc.DisplayMemberBinding = new Binding("")
                {
                    Converter = new ImportInformationFieldConverter(ImportInformationFieldConverter.FieldName.PlotSummaryList, "", "\n")
                };
            }
        }

        #endregion Configure ListView

        #region ListView callbacks

        /// <summary>
        /// Wires both the context-menu items (prefixed pu) and the toolbar buttons. The add actions
        /// use plain click handlers that call the helpers below. The edit actions use command
        /// objects that are created once here and share lvItems, this window and FilesToProcess.
        /// </summary>
        private void ListView_AssignPopupMenuHandlers()
        {
            puAddFiles.Click += delegate { SelectFiles(); };
            btnAddFiles.Click += delegate { SelectFiles(); };
            // The two flags are recurse and override-TV-title-with-folder-name. The plain folder
            // entries never override titles; they differ only in whether subfolders are scanned.
            puAddFolder.Click += delegate { SelectFolder(false, false); };
            btnAddFolder.Click += delegate { SelectFolder(false, false); };
            puAddFolderRecurse.Click += delegate { SelectFolder(true, false); };
            btnAddFolderRecurse.Click += delegate { SelectFolder(true, false); };

            // Only the menu offers the TV-folder variants. These force the folder's name as the
            // title of every file deduced to be TV.
            puAddTVFolder.Click += delegate { SelectFolder(false, true); };
            puAddTVFolderRecurse.Click += delegate { SelectFolder(true, true); };

            // Each command gets the list view to read its selection from, the window to use as
            // dialog owner and text source, and the collection to reset or remove from.
            puEditAll.Command = new EditItemCmd(Core, lvItems, this, FilesToProcess);
            puEditArt.Command = new EditItemsCmd_Art(lvItems, this, FilesToProcess);
            puEditSeason.Command = new EditItemsCmd_Season(lvItems, this, FilesToProcess);
            puEditEpisodeChange.Command = new EditItemsCmd_EpisodeChange(lvItems, this, FilesToProcess);
            puEditEpisodeRemove.Command = new EditItemsCmd_EpisodeRemove(lvItems, this, FilesToProcess);
            // There is one aspect-ratio command per menu item, each fixed to one AspectRatio
            // value. The checkmarks on these items are set by puEditAspectRatio_SubmenuOpened.
            puEditAspectRatio_Standard.Command = new EditItemsCmd_AspectRatio(lvItems, this, FilesToProcess, AspectRatio.Standard);
            puEditAspectRatio_Widescreen.Command = new EditItemsCmd_AspectRatio(lvItems, this, FilesToProcess, AspectRatio.Widescreen);
            puEditAspectRatio_ThirtyFiveMM.Command = new EditItemsCmd_AspectRatio(lvItems, this, FilesToProcess, AspectRatio.ThirtyFiveMM);
            puEditAspectRatio_Cinemascope.Command = new EditItemsCmd_AspectRatio(lvItems, this, FilesToProcess, AspectRatio.Cinemascope);
            puEditAspectRatio_Anamorphic.Command = new EditItemsCmd_AspectRatio(lvItems, this, FilesToProcess, AspectRatio.Anamorphic);
            // There is likewise one command per audience rating, and
            // puEditAudienceRating_SubmenuOpened sets their checkmarks.
            puEditAudienceRating_NotRated.Command = new EditItemsCmd_AudienceRating(lvItems, this, FilesToProcess, AudienceRating.NotRated);
            puEditAudienceRating_X.Command = new EditItemsCmd_AudienceRating(lvItems, this, FilesToProcess, AudienceRating.X);
            puEditAudienceRating_Unrated.Command = new EditItemsCmd_AudienceRating(lvItems, this, FilesToProcess, AudienceRating.Unrated);
            puEditAudienceRating_NC17.Command = new EditItemsCmd_AudienceRating(lvItems, this, FilesToProcess, AudienceRating.NC17);
            puEditAudienceRating_TVMA.Command = new EditItemsCmd_AudienceRating(lvItems, this, FilesToProcess, AudienceRating.TVMA);
            puEditAudienceRating_R.Command = new EditItemsCmd_AudienceRating(lvItems, this, FilesToProcess, AudienceRating.R);
            puEditAudienceRating_TV14.Command = new EditItemsCmd_AudienceRating(lvItems, this, FilesToProcess, AudienceRating.TV14);
            puEditAudienceRating_PG13.Command = new EditItemsCmd_AudienceRating(lvItems, this, FilesToProcess, AudienceRating.PG13);
            puEditAudienceRating_PG.Command = new EditItemsCmd_AudienceRating(lvItems, this, FilesToProcess, AudienceRating.PG);
            puEditAudienceRating_G.Command = new EditItemsCmd_AudienceRating(lvItems, this, FilesToProcess, AudienceRating.G);
            puEditAudienceRating_TVY7.Command = new EditItemsCmd_AudienceRating(lvItems, this, FilesToProcess, AudienceRating.TVY7);
            puEditAudienceRating_TVY.Command = new EditItemsCmd_AudienceRating(lvItems, this, FilesToProcess, AudienceRating.TVY);
            puEditRunningTime.Command = new EditItemsCmd_RunningTime(lvItems, this, FilesToProcess);
            puEditReleaseDate.Command = new EditItemsCmd_ReleaseDate(lvItems, this, FilesToProcess);
            // The genre and participant editors receive the core's master lists, which their
            // dialogs offer as choices.
            puEditGenres.Command = new EditItemsCmd_Genres(Core.VGenres, lvItems, this, FilesToProcess);
            puEditParticipants.Command = new EditItemsCmd_Participants(Core.VParticipants, lvItems, this, FilesToProcess);
            puEditPlotSummary.Command = new EditItemCmd_PlotSummary(Core, lvItems, this, FilesToProcess);
            // Selecting an existing series needs the core's server address and cover-art cache;
            // its CanExecute handler checks them.
            puEditSelectExistingSeries.Command = new EditItemsCmd_SelectExistingSeries(Core, Tool, lvItems, this, FilesToProcess);
            puSearch.Command = new SearchItemCmd(Tool, lvItems, this, FilesToProcess);
            puRemove.Command = new DeleteItemsCmd(lvItems, this, FilesToProcess);
        }

        #endregion ListView callbacks

        #region Public

        /// <summary>
        /// Shows the window modally. It returns true only when the window was closed through OK,
        /// because btnOK_Click sets DialogResult. ShowDialog's false or null both become false.
        /// </summary>
        public bool Execute()
        {
            return ShowDialog().GetValueOrDefault();
        }

        #endregion Public

        #region Helpers

        /// <summary>
        /// Swaps the busy panel and the main panel so that only one is visible. The progress text
        /// is cleared on each switch, so a percentage from an earlier fetch never shows.
        /// </summary>
        private void Busy(bool isBusy = true)
        {
            txtbProgress.Text = "";

            if (isBusy)
            {
                gridBusy.Visibility = Visibility.Visible;
                gridMain.Visibility = Visibility.Collapsed;
            }
            else
            {
                gridBusy.Visibility = Visibility.Collapsed;
                gridMain.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Turns full paths into source records, reports skipped files, and optionally forces a TV
        /// title. It then starts an asynchronous metadata fetch whose results are appended to
        /// FilesToProcess. The window stays in the busy state until the fetch reports completion.
        /// </summary>
        private void AddFiles(List<string> fqFilenames, string forceTVShowTitle = "")
        {
            // BuildFileList fills two out lists. The first one is discarded into this variable,
            // and only skipped is used.
            List<string> _;
            List<string> skipped;
            List<SourceInformation> sourceList = FileAndDirectoryTool.BuildFileList(fqFilenames, out _, out skipped);
            // Skipped files are reported in one dialog that doesn't name them. The message says
            // they already have metadata. The import continues with whatever was accepted.
            if (skipped.Count > 0)
            {
                StringBuilder msg = new StringBuilder();
                msg.AppendLine(L("Some files could not be included in the import.") + "\r\n");
                msg.AppendLine(L("Files that already have metadata cannot be imported again."));
                msg.AppendLine(L("Please delete their metadata if they must be re-imported."));
                MessageBox.Show(this, msg.ToString(), L("Files Skipped"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            // With no source list there is nothing to fetch, and the busy panel is never shown.
            if (sourceList == null) return;

            // A forced title replaces only the deduced title of entries already deduced as TV;
            // movies keep their own. An empty forceTVShowTitle, the default, skips this step.
            if ((sourceList != null) && (!forceTVShowTitle.IsNullOrReallyEmpty()))
            {
                foreach (SourceInformation info in sourceList)
                {
                    if (info.DeducedIsTV) info.DeducedTitle = forceTVShowTitle;
                }
            }

            // Busy is set before the fetcher starts, so the main panel with the list is hidden
            // while results are pending.
            Busy(true);

            _fetcher = new Fetcher_ImportInformation_TheMovieDBorg();
            // Progress events are passed to the window's dispatcher with Invoke before
            // txtbProgress is touched, because WPF elements may only be changed from their own
            // thread. The value is shown in fixed-point format, so 37.5 becomes "37.50%" with the
            // usual two decimals.
            _fetcher.OnProgress += delegate(object sender, double progress)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    txtbProgress.Text = (progress.ToString("F") + "%");
                }));
            };
            // The field is cleared first, so closing the window later does not cancel a finished
            // fetch. Each returned item's medium kind is set to Generic before it joins the list,
            // and the main panel is shown again.
            _fetcher.OnComplete += delegate(object sender, List<ImportInformation> results, TimeSpan time, bool cancelled, Exception error)
            {
                _fetcher = null;
                foreach (ImportInformation info in results)
                {
                    info.IdentificationInfo.MediumBundle.Medium.Kind = MediumKind.Generic;
                    FilesToProcess.Add(info);
                }
                Busy(false);
            };
            // Start is called last, after both handlers are attached, so they are in place before
            // the fetcher can raise any event.
            _fetcher.Start(Tool, sourceList);
        }

        /// <summary>
        /// Lets the user pick one or more video files and passes their full paths to AddFiles. A
        /// cancelled dialog adds nothing.
        /// </summary>
        private void SelectFiles()
        {
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.Title = L("Add Video File(s)");
            // In the filter string, display names and patterns alternate, separated by "|". The
            // first pair lists every supported extension separated by ";", and each following pair
            // narrows the choice to one format.
            StringBuilder filter = new StringBuilder();
            filter.Append("All files|");
            filter.Append("*.iso;");
            filter.Append("*.udf;");
            filter.Append("*.mkv;");
            filter.Append("*.mp4;");
            filter.Append("*.avi;");
            filter.Append("*.wmv;");
            filter.Append("*.mpeg;");
            filter.Append("*.divx;");
            filter.Append("*.mov;*.hdmov");
            filter.Append("|");
            filter.Append("DVD|*.iso");
            filter.Append("|");
            filter.Append("Blu-Ray|*.udf");
            filter.Append("|");
            filter.Append("Matroska|*.mkv");
            filter.Append("|");
            filter.Append("Advanced Video Codec|*.mp4");
            filter.Append("|");
            filter.Append("Audio Video Interleave|*.avi");
            filter.Append("|");
            filter.Append("Windows Media Video|*.wmv");
            filter.Append("|");
            filter.Append("MPEG-2|*.mpeg");
            filter.Append("|");
            filter.Append("Divx|*.divx");
            filter.Append("|");
            filter.Append("Apple Quicktime|*.mov;*.hdmov");

            // The dialog allows several files at once, resolves shortcuts to their targets, and
            // checks that names are valid before returning.
            dlg.Filter = filter.ToString();
            dlg.FilterIndex = 0;
            dlg.AddExtension = false;
            dlg.DereferenceLinks = true;
            dlg.Multiselect = true;
            dlg.ReadOnlyChecked = true;
            dlg.RestoreDirectory = false;
            dlg.ShowReadOnly = false;
            dlg.ValidateNames = true;

            bool? result = dlg.ShowDialog();
            // The dialog yields null or false when the user cancels, and both cases end the
            // method.
            if (result == null) return;
            if (!((bool)result)) return;

            // FileNames holds full paths in the user's selection, which AddFiles hands to
            // BuildFileList unchanged.
            AddFiles(dlg.FileNames.ToList());
        }

        /// <summary>
        /// Scans a chosen folder for media files, optionally through all subfolders, and passes
        /// them to AddFiles. When overrideTVShowTitleWithFolderName is set, the folder's own name
        /// becomes the title of every file deduced as TV.
        /// </summary>
        private void SelectFolder(bool recurse, bool overrideTVShowTitleWithFolderName)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.ShowNewFolderButton = false;

            // The note shown in the dialog tells the user whether subfolders will be searched, and
            // it matches the recurse flag passed in.
            string recurseLine = "";
            if (recurse) recurseLine = L("Note: All subfolders WILL be included");
            else recurseLine = L("Note: Subfolders will NOT be included");

            dlg.Description = (L("Select a folder containing TV Shows") + "\r\n" + recurseLine);
            // Any result other than OK, such as closing or cancelling the folder dialog, ends the
            // method with nothing added.
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

            List<string> filesToLookAt_fq = new List<string>();
            // One directory search runs per extension, with "*" followed by the extension as the
            // pattern. The results of all searches are joined in the order of the extensions.
            foreach (string ext in FileAndDirectoryTool.MediaFileExtensions(true))
            {
                string[] filesFound;
                if (recurse) filesFound = Directory.GetFiles(dlg.SelectedPath, ("*" + ext), SearchOption.AllDirectories);
                else filesFound = Directory.GetFiles(dlg.SelectedPath, ("*" + ext), SearchOption.TopDirectoryOnly);
                filesToLookAt_fq.AddRange(filesFound);
            }

            if (overrideTVShowTitleWithFolderName)
            {
                // DirectoryInfo.Name is the last path segment. For example, a selected path ending
                // in "\Shows\Series A" gives the title "Series A".
                DirectoryInfo dir = new DirectoryInfo(dlg.SelectedPath);
                AddFiles(filesToLookAt_fq, dir.Name); 
            }
            else AddFiles(filesToLookAt_fq);
        }

        #endregion Helpers

        #region Canned Callback

        /// <summary>
        /// Translates the window's texts first. ListView_ConfigureGridView looks columns up by
        /// translated header text, and it is skipped when the language manager reports that no
        /// translation is performed.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InternationalizationTool.TranslateWindow(this, LanguageManager.GetInstance());
            if (!LanguageManager.GetInstance().PerformTranslation) return;
            ListView_ConfigureGridView();
        }

        /// <summary>
        /// Cancels a fetch that is still running when the window closes. _fetcher is null once a
        /// fetch has completed or when none was started.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (_fetcher != null) _fetcher.Cancel();
        }

        /// <summary>
        /// Just before the aspect-ratio submenu shows, all its checkmarks are cleared. For a single
        /// selected item, the one matching its first program's video aspect ratio is then checked.
        /// </summary>
        private void puEditAspectRatio_SubmenuOpened(object sender, RoutedEventArgs args)
        {
            puEditAspectRatio_Standard.IsChecked = false;
            puEditAspectRatio_Widescreen.IsChecked = false;
            puEditAspectRatio_ThirtyFiveMM.IsChecked = false;
            puEditAspectRatio_Cinemascope.IsChecked = false;
            puEditAspectRatio_Anamorphic.IsChecked = false;

            // With no selection or several selected items, every item stays unchecked, because no
            // single current value exists.
            if (lvItems.SelectedItems.Count != 1) return;
            var item = lvItems.SelectedItem;

            // Each link from the item down to its programs is checked in turn. A missing link or
            // an empty program list leaves the menu unchecked instead of throwing.
            ImportInformation ii = null;
            if (item is ImportInformation) ii = (item as ImportInformation);
            if (ii == null) return;
            if (ii.IdentificationInfo == null) return;
            if (ii.IdentificationInfo.MediumBundle == null) return;
            if (ii.IdentificationInfo.MediumBundle.Programs == null) return;
            if (ii.IdentificationInfo.MediumBundle.Programs.Count <= 0) return;

            // Only the first program is read, even when the medium holds several. A value outside
            // these five cases leaves every entry unchecked.
            switch (ii.IdentificationInfo.MediumBundle.Programs[0].VideoAspectRatio)
            {
                case AspectRatio.Standard: puEditAspectRatio_Standard.IsChecked = true; break;
                case AspectRatio.Widescreen: puEditAspectRatio_Widescreen.IsChecked = true; break;
                case AspectRatio.ThirtyFiveMM: puEditAspectRatio_ThirtyFiveMM.IsChecked = true; break;
                case AspectRatio.Cinemascope: puEditAspectRatio_Cinemascope.IsChecked = true; break;
                case AspectRatio.Anamorphic: puEditAspectRatio_Anamorphic.IsChecked = true; break;
            }
        }

        /// <summary>
        /// Works like the aspect-ratio handler: all twelve rating checkmarks are cleared, then the
        /// one matching the single selected item's first program is checked.
        /// </summary>
        private void puEditAudienceRating_SubmenuOpened(object sender, RoutedEventArgs args)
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

            if (lvItems.SelectedItems.Count != 1) return;
            var item = lvItems.SelectedItem;

            ImportInformation ii = null;
            if (item is ImportInformation) ii = (item as ImportInformation);
            if (ii == null) return;
            if (ii.IdentificationInfo == null) return;
            if (ii.IdentificationInfo.MediumBundle == null) return;
            if (ii.IdentificationInfo.MediumBundle.Programs == null) return;
            if (ii.IdentificationInfo.MediumBundle.Programs.Count <= 0) return;

            // The rating is read from AudienceRating, not AudienceRatingUser. The rating commands
            // set both fields to the same value.
            switch (ii.IdentificationInfo.MediumBundle.Programs[0].AudienceRating)
            {
                case AudienceRating.NotRated: puEditAudienceRating_NotRated.IsChecked = true; break;
                case AudienceRating.X: puEditAudienceRating_X.IsChecked = true; break;
                case AudienceRating.Unrated: puEditAudienceRating_Unrated.IsChecked = true; break;
                case AudienceRating.NC17: puEditAudienceRating_NC17.IsChecked = true; break;
                case AudienceRating.TVMA: puEditAudienceRating_TVMA.IsChecked = true; break;
                case AudienceRating.R: puEditAudienceRating_R.IsChecked = true; break;
                case AudienceRating.TV14: puEditAudienceRating_TV14.IsChecked = true; break;
                case AudienceRating.PG13: puEditAudienceRating_PG13.IsChecked = true; break;
                case AudienceRating.PG: puEditAudienceRating_PG.IsChecked = true; break;
                case AudienceRating.G: puEditAudienceRating_G.IsChecked = true; break;
                case AudienceRating.TVY7: puEditAudienceRating_TVY7.IsChecked = true; break;
                case AudienceRating.TVY: puEditAudienceRating_TVY.IsChecked = true; break;
            }
        }

        #endregion Canned Callback

        #region Button Callback

        /// <summary>
        /// Opens the help dialog on file naming, owned by this window, and waits for it to close.
        /// </summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        { new DlgHelpFileNaming() { Owner = this }.ShowDialog(); }

        /// <summary>
        /// Setting DialogResult closes the modal window and makes Execute return true.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        { DialogResult = true; }

        #endregion Button Callback

        #region ICommands

        /// <summary>
        /// Opens the full medium editor for the one selected item. On confirmation, the item's
        /// IdentificationInfo is replaced by the dialog's result and the collection is reset. A
        /// cancelled edit changes nothing.
        /// </summary>
        private class EditItemCmd : ListViewSelectedOneCommand<ImportInformation>
        {
            public EditItemCmd(ImporterCore core, System.Windows.Controls.ListView lv, Window window, ObservableCollection<ImportInformation> list)
                : base(lv)
            {
                DoExecute += delegate(ListView sender, object parameter, ImportInformation item)
                {
                    if (item == null) return;

                    DlgEditVMedium dlg = new DlgEditVMedium(core);
                    dlg.Owner = window;
                    if (dlg.Execute(item.IdentificationInfo))
                    {
                        item.IdentificationInfo = dlg.Info;
                        // The parameter is typed as the base ObservableCollection, so it is cast
                        // to ObservableCollectionEx to reach TriggerReset. The item was changed in
                        // place, which raises no collection event by itself.
                        if (list is ObservableCollectionEx<ImportInformation>) (list as ObservableCollectionEx<ImportInformation>).TriggerReset();
                    }
                };
            }
        }

        /// <summary>
        /// Picks one JPEG, loads it into memory and hashes it with MD5. The image becomes the cover
        /// art of every selected item, and the medium, each program and each series are tagged with
        /// the hash.
        /// </summary>
        private class EditItemsCmd_Art : ListViewSelectedMultiCommand<ImportInformation>
        {
            public EditItemsCmd_Art(System.Windows.Controls.ListView lv, Window window, ObservableCollection<ImportInformation> list)
                : base(lv)
            {
                DoExecute += delegate(ListView sender, object parameter, List<ImportInformation> items)
                {
                    if (items == null) return;
                    if (items.Count <= 0) return;

                    string md5 = "";
                    string fqfname = "";

                    OpenFileDialog dlg = new OpenFileDialog();
                    dlg.DefaultExt = ".jpg";
                    dlg.Filter = "Images (.jpg)|*.jpg";
                    dlg.Multiselect = false;
                    dlg.Title = ((IInternationalizable)window).L("Select Cover Art");

                    // A cancelled dialog leaves fqfname empty, and the command ends with no
                    // change.
                    if (dlg.ShowDialog().GetValueOrDefault()) fqfname = dlg.FileName;
                    if (fqfname.IsNullOrReallyEmpty()) return;

                    try
                    {
                        // The file is copied into a MemoryStream so that the same bytes can be
                        // rewound, hashed and handed to AddCoverArt.
                        using (FileStream fs = new FileStream(fqfname, FileMode.Open, FileAccess.Read))
                        using (MemoryStream coverArt = new MemoryStream())
                        {
                            fs.CopyTo(coverArt);

                            if ((coverArt != null) && (coverArt.Length > 0))
                            {
                                // CopyTo leaves the position at the end, so the stream is rewound
                                // before the hash reads it.
                                coverArt.Position = 0;

                                md5 = Alvotor.Utilities.Cryptography.HashMD5.Sum(coverArt);
                                // overrideSeriesArt starts as Yes and nothing here changes it, so
                                // series art is updated along with the medium and program art.
                                MessageBoxResult overrideSeriesArt = MessageBoxResult.Yes;

                                foreach (ImportInformation item in items)
                                {
                                    // Existing cover art is cleared before the new image is added
                                    // under its MD5 value.
                                    item.IdentificationInfo.ClearCoverArt();
                                    item.IdentificationInfo.AddCoverArt(md5, coverArt);

                                    item.IdentificationInfo.MediumBundle.Medium.ArtMD5 = md5;
                                    foreach (VProgram program in item.IdentificationInfo.MediumBundle.Programs) program.ArtMD5 = md5;

                                    if (overrideSeriesArt == MessageBoxResult.Yes)
                                    { foreach (VSeries series in item.IdentificationInfo.MediumBundle.Series) series.ArtMD5 = md5; }
                                }

                                // The reset happens only when the image had data. An empty file
                                // leaves every item untouched.
                                if (list is ObservableCollectionEx<ImportInformation>) (list as ObservableCollectionEx<ImportInformation>).TriggerReset();
                            }
                        }
                    }
                    catch { }
                };
            }
        }

        /// <summary>
        /// Lets the user pick a season or mark the selection as a movie, which is season 0. The
        /// choice is applied to every program of every selected item.
        /// </summary>
        private class EditItemsCmd_Season : ListViewSelectedMultiCommand<ImportInformation>
        {
            public EditItemsCmd_Season(System.Windows.Controls.ListView lv, Window window, ObservableCollection<ImportInformation> list)
                : base(lv)
            {
                DoExecute += delegate(ListView sender, object parameter, List<ImportInformation> items)
                {
                    if (items == null) return;
                    if (items.Count <= 0) return;

                    int season = -1;

                    // The dialog is seeded with the first selected item's first program's season.
                    // The seed stays -1 when that item fails the guard below.
                    int oldSeason = -1;
                    // Get UI bindings of the first item selected
                    if ((items[0].IdentificationInfo != null) && (items[0].IdentificationInfo.MediumBundle != null) && (items[0].IdentificationInfo.MediumBundle.Programs.Count > 0) && (items[0].IdentificationInfo.MediumBundle.Programs[0].Genres != null))
                    { oldSeason = items[0].IdentificationInfo.MediumBundle.Programs[0].Season; }

                    DlgEditSeason dlg = new DlgEditSeason();
                    dlg.Owner = window;
                    // A movie choice maps to season 0. A cancelled dialog leaves season at -1,
                    // which the check below treats as no change.
                    if (dlg.Execute(oldSeason))
                    { if (dlg.IsMovie) season = 0; else season = dlg.Season; }

                    if (season < 0) return;

                    foreach (ImportInformation item in items)
                    {
                        foreach (VProgram program in item.IdentificationInfo.MediumBundle.Programs)
                        {
                            program.Season = season;
                            // A program in a real season needs an episode number. For example, a
                            // program moved into season 3 with episode 0 gets episode 1. Positive
                            // episodes are kept, and season 0 leaves episodes as they are.
                            if ((program.Season > 0) && (program.Episode <= 0)) program.Episode = 1;
                        }
                    }

                    if (list is ObservableCollectionEx<ImportInformation>) (list as ObservableCollectionEx<ImportInformation>).TriggerReset();
                };
            }
        }

        /// <summary>
        /// Sets episode numbers on the selected items, either the same number for every program or
        /// consecutive numbers within each medium.
        /// </summary>
        private class EditItemsCmd_EpisodeChange : ListViewSelectedMultiCommand<ImportInformation>
        {
            public EditItemsCmd_EpisodeChange(System.Windows.Controls.ListView lv, Window window, ObservableCollection<ImportInformation> list)
                : base(lv)
            {
                DoExecute += delegate(ListView sender, object parameter, List<ImportInformation> items)
                {
                    if (items == null) return;
                    if (items.Count <= 0) return;

                    int episode = -1;
                    bool increment = false;

                    int oldEpisode = -1;
                    // Get UI bindings of the first item selected
                    if ((items[0].IdentificationInfo != null) && (items[0].IdentificationInfo.MediumBundle != null) && (items[0].IdentificationInfo.MediumBundle.Programs.Count > 0) && (items[0].IdentificationInfo.MediumBundle.Programs[0].Genres != null))
                    { oldEpisode = items[0].IdentificationInfo.MediumBundle.Programs[0].Episode; }

                    DlgEditEpisode dlg = new DlgEditEpisode();
                    dlg.Owner = window;
                    // The dialog returns both a starting episode and whether to number the
                    // programs consecutively.
                    if (dlg.Execute(oldEpisode))
                    {
                        episode = dlg.Episode;
                        increment = dlg.IncrementEpisodeNumber;
                    }

                    // Zero or a negative number, including the -1 left by a cancelled dialog,
                    // means nothing is applied.
                    if (episode <= 0) return;

                    foreach (ImportInformation item in items)
                    {
                        // The counter restarts for each selected item, so numbering runs only
                        // across the programs of one medium. For example, starting at 5 with
                        // increment on and two items of three programs each, both items get 5, 6,
                        // 7. Without increment, every program gets 5.
                        int initialEpisode = episode;
                        foreach (VProgram program in item.IdentificationInfo.MediumBundle.Programs)
                        {
                            program.Episode = initialEpisode;
                            if (increment) initialEpisode++;
                        }
                    }

                    if (list is ObservableCollectionEx<ImportInformation>) (list as ObservableCollectionEx<ImportInformation>).TriggerReset();
                };
            }
        }

        /// <summary>
        /// Clears the episode number of programs in season 0, which the season editor uses for
        /// movies. Programs in a season above 0 keep their numbers.
        /// </summary>
        private class EditItemsCmd_EpisodeRemove : ListViewSelectedMultiCommand<ImportInformation>
        {
            public EditItemsCmd_EpisodeRemove(System.Windows.Controls.ListView lv, Window window, ObservableCollection<ImportInformation> list)
                : base(lv)
            {
                DoExecute += delegate(ListView sender, object parameter, List<ImportInformation> items)
                {
                    if (items == null) return;
                    if (items.Count <= 0) return;

                    foreach (ImportInformation item in items)
                    {
                        foreach (VProgram program in item.IdentificationInfo.MediumBundle.Programs)
                        {
                            if (program.Season == 0) program.Episode = 0;
                        }
                    }

                    if (list is ObservableCollectionEx<ImportInformation>) (list as ObservableCollectionEx<ImportInformation>).TriggerReset();
                };
            }
        }

        /// <summary>
        /// Applies the fixed aspect ratio chosen for this menu item to every program of the
        /// selected items.
        /// </summary>
        private class EditItemsCmd_AspectRatio : ListViewSelectedMultiCommand<ImportInformation>
        {
            public EditItemsCmd_AspectRatio(System.Windows.Controls.ListView lv, Window window, ObservableCollection<ImportInformation> list, AspectRatio aspectRatio)
                : base(lv)
            {
                DoExecute += delegate(ListView sender, object parameter, List<ImportInformation> items)
                {
                    if (items == null) return;
                    if (items.Count <= 0) return;

                    foreach (ImportInformation item in items)
                    {
                        foreach (VProgram program in item.IdentificationInfo.MediumBundle.Programs)
                        {
                            program.VideoAspectRatio = aspectRatio;
                            // The disc aspect ratio is derived from the video one: Standard only
                            // for Standard video, Widescreen otherwise. For example, Cinemascope
                            // video gives a Widescreen disc.
                            if (program.VideoAspectRatio == AspectRatio.Standard) program.DiscAspectRatio = AspectRatio.Standard;
                            else program.DiscAspectRatio = AspectRatio.Widescreen;
                        }
                    }

                    if (list is ObservableCollectionEx<ImportInformation>) (list as ObservableCollectionEx<ImportInformation>).TriggerReset();
                };
            }
        }

        /// <summary>
        /// Applies the fixed rating chosen for this menu item to every program of the selected
        /// items.
        /// </summary>
        private class EditItemsCmd_AudienceRating : ListViewSelectedMultiCommand<ImportInformation>
        {
            public EditItemsCmd_AudienceRating(System.Windows.Controls.ListView lv, Window window, ObservableCollection<ImportInformation> list, AudienceRating audienceRating)
                : base(lv)
            {
                DoExecute += delegate(ListView sender, object parameter, List<ImportInformation> items)
                {
                    if (items == null) return;
                    if (items.Count <= 0) return;

                    foreach (ImportInformation item in items)
                    {
                        foreach (VProgram program in item.IdentificationInfo.MediumBundle.Programs)
                        {
                            program.AudienceRating = audienceRating;
                            // The user rating is made equal to the rating just set, so both fields
                            // agree after the edit.
                            program.AudienceRatingUser = program.AudienceRating;
                        }
                    }

                    if (list is ObservableCollectionEx<ImportInformation>) (list as ObservableCollectionEx<ImportInformation>).TriggerReset();
                };
            }
        }

        /// <summary>
        /// Sets one running time on every program of the selected items. The dialog is seeded from
        /// the first selected item's first program.
        /// </summary>
        private class EditItemsCmd_RunningTime : ListViewSelectedMultiCommand<ImportInformation>
        {
            public EditItemsCmd_RunningTime(System.Windows.Controls.ListView lv, Window window, ObservableCollection<ImportInformation> list)
                : base(lv)
            {
                DoExecute += delegate(ListView sender, object parameter, List<ImportInformation> items)
                {
                    if (items == null) return;
                    if (items.Count <= 0) return;

                    int runtime = -1;

                    int oldRuntime = -1;
                    // Get UI bindings of the first item selected
                    if ((items[0].IdentificationInfo != null) && (items[0].IdentificationInfo.MediumBundle != null) && (items[0].IdentificationInfo.MediumBundle.Programs.Count > 0) && (items[0].IdentificationInfo.MediumBundle.Programs[0].Genres != null))
                    { oldRuntime = items[0].IdentificationInfo.MediumBundle.Programs[0].RunningTime; }

                    DlgEditRunningTime dlg = new DlgEditRunningTime();
                    dlg.Owner = window;
                    // A cancelled dialog leaves runtime at -1, and any value of zero or less ends
                    // the command below.
                    if (dlg.Execute(oldRuntime)) runtime = dlg.RunTime;

                    if (runtime <= 0) return;

                    foreach (ImportInformation item in items)
                    {
                        foreach (VProgram program in item.IdentificationInfo.MediumBundle.Programs)
                        {
                            program.RunningTime = runtime;
                        }
                    }

                    if (list is ObservableCollectionEx<ImportInformation>) (list as ObservableCollectionEx<ImportInformation>).TriggerReset();
                };
            }
        }

        /// <summary>
        /// Sets one release date on every program of the selected items. The dialog is seeded with
        /// the year, month and day of the first selected item's first program.
        /// </summary>
        private class EditItemsCmd_ReleaseDate : ListViewSelectedMultiCommand<ImportInformation>
        {
            public EditItemsCmd_ReleaseDate(System.Windows.Controls.ListView lv, Window window, ObservableCollection<ImportInformation> list)
                : base(lv)
            {
                DoExecute += delegate(ListView sender, object parameter, List<ImportInformation> items)
                {
                    if (items == null) return;
                    if (items.Count <= 0) return;

                    ReleaseDate relDate = null;

                    // Year, month and day each stay -1 when the first item fails the guard below.
                    int oldYear = -1;
                    int oldMonth = -1;
                    int oldDay = -1;
                    // Get UI bindings of the first item selected
                    if ((items[0].IdentificationInfo != null) && (items[0].IdentificationInfo.MediumBundle != null) && (items[0].IdentificationInfo.MediumBundle.Programs.Count > 0) && (items[0].IdentificationInfo.MediumBundle.Programs[0].Genres != null))
                    {
                        oldYear = items[0].IdentificationInfo.MediumBundle.Programs[0].ReleaseDate.Year;
                        oldMonth = items[0].IdentificationInfo.MediumBundle.Programs[0].ReleaseDate.Month;
                        oldDay = items[0].IdentificationInfo.MediumBundle.Programs[0].ReleaseDate.Day;
                    }

                    DlgEditReleaseDate dlg = new DlgEditReleaseDate();
                    dlg.Owner = window;
                    // A cancelled dialog leaves relDate null, which ends the command.
                    if (dlg.Execute(oldYear, oldMonth, oldDay)) relDate = new ReleaseDate(dlg.RelDate);

                    if (relDate == null) return;

                    foreach (ImportInformation item in items)
                    {
                        foreach (VProgram program in item.IdentificationInfo.MediumBundle.Programs)
                        {
                            // Each program receives a newly constructed ReleaseDate built from the
                            // chosen date, not the relDate instance itself.
                            program.ReleaseDate = new ReleaseDate(relDate);
                        }
                    }

                    if (list is ObservableCollectionEx<ImportInformation>) (list as ObservableCollectionEx<ImportInformation>).TriggerReset();
                };
            }
        }

        /// <summary>
        /// Edits the genres of every program of the selected items, replacing or adding to them
        /// according to the dialog's Replace choice.
        /// </summary>
        private class EditItemsCmd_Genres : ListViewSelectedMultiCommand<ImportInformation>
        {
            public EditItemsCmd_Genres(ObservableCollection<string> availableGenres, System.Windows.Controls.ListView lv, Window window, ObservableCollection<ImportInformation> list)
                : base(lv)
            {
                DoExecute += delegate(ListView sender, object parameter, List<ImportInformation> items)
                {
                    if (items == null) return;
                    if (items.Count <= 0) return;

                    List<GenreInSomething> genres = null;
                    bool replace = true;

                    // Note that by default, this dialog is set to 'Replace'
                    List<GenreInSomething> oldGenres = new List<GenreInSomething>();
                    // Get UI bindings of the first item selected
                    if ((items[0].IdentificationInfo != null) && (items[0].IdentificationInfo.MediumBundle != null) && (items[0].IdentificationInfo.MediumBundle.Programs.Count > 0) && (items[0].IdentificationInfo.MediumBundle.Programs[0].Genres != null))
                    { foreach (GenreInSomething genre in items[0].IdentificationInfo.MediumBundle.Programs[0].Genres) oldGenres.Add(genre); }

                    DlgEditVGenreList dlg = new DlgEditVGenreList() { Owner = window };
                    genres = dlg.Execute(oldGenres, availableGenres);
                    replace = dlg.Replace;

                    // A null result from the dialog ends the command with nothing changed.
                    if (genres == null) return;

                    foreach (ImportInformation item in items)
                    {
                        foreach (VProgram program in item.IdentificationInfo.MediumBundle.Programs)
                        {
                            // In replace mode, each program's genres are cleared and the chosen
                            // ones added with their ranks. Otherwise the chosen genres are added
                            // with rank 0 alongside the existing ones. GenresRectify runs after
                            // either path.
                            if (replace)
                            {
                                program.Genres.Clear();
                                foreach (GenreInSomething genre in genres) program.GenreAdd(genre.Name, genre.Rank);
                            }
                            else { foreach (GenreInSomething genre in genres) program.GenreAdd(genre.Name, 0); }
                            program.GenresRectify();
                        }
                    }

                    if (list is ObservableCollectionEx<ImportInformation>) (list as ObservableCollectionEx<ImportInformation>).TriggerReset();
                };
            }
        }

        /// <summary>
        /// Edits the participants of every program of the selected items. It works the same way as
        /// the genre command, with Core.VParticipants as the choices.
        /// </summary>
        private class EditItemsCmd_Participants : ListViewSelectedMultiCommand<ImportInformation>
        {
            public EditItemsCmd_Participants(ObservableCollection<Participant> VParticipants, System.Windows.Controls.ListView lv, Window window, ObservableCollection<ImportInformation> list)
                : base(lv)
            {
                DoExecute += delegate(ListView sender, object parameter, List<ImportInformation> items)
                {
                    if (items == null) return;
                    if (items.Count <= 0) return;

                    List<ParticipantInSomething> participants = null;
                    bool replace = true;

                    // Note that by default, this dialog is set to 'Replace'
                    List<ParticipantInSomething> oldParticipants = new List<ParticipantInSomething>();
                    // Get UI bindings of the first item selected
                    if ((items[0].IdentificationInfo != null) && (items[0].IdentificationInfo.MediumBundle != null) && (items[0].IdentificationInfo.MediumBundle.Programs.Count > 0) && (items[0].IdentificationInfo.MediumBundle.Programs[0].Genres != null))
                    { foreach (ParticipantInSomething participant in items[0].IdentificationInfo.MediumBundle.Programs[0].Participants) oldParticipants.Add(participant); }

                    DlgEditVParticipantList dlg = new DlgEditVParticipantList() { Owner = window };
                    participants = dlg.Execute(oldParticipants, VParticipants);
                    replace = dlg.Replace;

                    if (participants == null) return;

                    foreach (ImportInformation item in items)
                    {
                        foreach (VProgram program in item.IdentificationInfo.MediumBundle.Programs)
                        {
                            // Replace clears each program's participants and adds the chosen ones
                            // with part, kind and rank. Otherwise they are added with rank 0.
                            // ParticipantsRectify runs afterwards either way.
                            if (replace)
                            {
                                program.Participants.Clear();
                                foreach (ParticipantInSomething participant in participants) program.ParticipantAdd(participant.Part, participant.Kind, participant.Rank);
                            }
                            else { foreach (ParticipantInSomething participant in participants) program.ParticipantAdd(participant.Part, participant.Kind, 0); }
                            program.ParticipantsRectify();
                        }
                    }

                    if (list is ObservableCollectionEx<ImportInformation>) (list as ObservableCollectionEx<ImportInformation>).TriggerReset();
                };
            }
        }

        /// <summary>
        /// Edits the plot summary of the one selected item, either as one shared text for all its
        /// programs or through the full medium editor.
        /// </summary>
        private class EditItemCmd_PlotSummary : ListViewSelectedOneCommand<ImportInformation>
        {
            public EditItemCmd_PlotSummary(ImporterCore core, System.Windows.Controls.ListView lv, Window window, ObservableCollection<ImportInformation> list)
                : base(lv)
            {
                DoExecute += delegate(ListView sender, object parameter, ImportInformation item)
                {
                    if (item == null) return;

                    // With one program the answer defaults to Yes and no question is asked. With
                    // several programs the user chooses Yes for one summary shared by all
                    // programs, No to open the full medium editor, or Cancel, which is also the
                    // default button.
                    MessageBoxResult replaceAll = MessageBoxResult.Yes;
                    if (item.IdentificationInfo.MediumBundle.Programs.Count > 1)
                    {
                        replaceAll = MessageBox.Show(window, ((DlgImportFiles)window).L("Edit Plot Summary for all programs?"), ((DlgImportFiles)window).L("Edit Plot Summary"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
                    }

                    switch (replaceAll)
                    {
                        case MessageBoxResult.Cancel: return;
                        case MessageBoxResult.No:
                            DlgEditVMedium dlgMedium = new DlgEditVMedium(core);
                            dlgMedium.Owner = window;
                            // The No path replaces the whole IdentificationInfo on confirmation,
                            // like EditItemCmd.
                            if (dlgMedium.Execute(item.IdentificationInfo))
                            {
                                item.IdentificationInfo = dlgMedium.Info;
                                if (list is ObservableCollectionEx<ImportInformation>) (list as ObservableCollectionEx<ImportInformation>).TriggerReset();
                            }

                            break;
                        case MessageBoxResult.Yes:
                            DlgEditPlotSummary dlgPlotSummary = new DlgEditPlotSummary();
                            dlgPlotSummary.Owner = window;
                            dlgPlotSummary.Title = ((IInternationalizable)window).L("Plot Summary");
                            // The editor is seeded with the first program's summary. On
                            // confirmation, the same text is written to every program of the
                            // medium.
                            if (dlgPlotSummary.Execute(item.IdentificationInfo.MediumBundle.Programs[0].PlotSummary))
                            {
                                for (int p = 0; p < item.IdentificationInfo.MediumBundle.Programs.Count; p++)
                                {
                                    item.IdentificationInfo.MediumBundle.Programs[p].PlotSummary = dlgPlotSummary.PlotSummary;
                                }

                                if (list is ObservableCollectionEx<ImportInformation>) (list as ObservableCollectionEx<ImportInformation>).TriggerReset();
                            }

                            break;
                        default: break;
                    }
                };
            }
        }

        /// <summary>
        /// Assigns a series already known to the server to the selected items, along with that
        /// series' cover art.
        /// </summary>
        private class EditItemsCmd_SelectExistingSeries : ListViewSelectedMultiCommand<ImportInformation>
        {
            public EditItemsCmd_SelectExistingSeries(ImporterCore core, TheMovieDBTool tool, System.Windows.Controls.ListView lv, Window window, ObservableCollection<ImportInformation> list)
                : base(lv)
            {
                // This handler clears the ref flag when there is no core, or when the core lacks a
                // server address or a cover-art cache. It never sets the flag to true, so
                // otherwise the value given by the base class stands.
                CanExecute += delegate(ref bool execute)
                {
                    if (core == null) { execute = false; return; }
                    if (core.ServerAddress == null) execute = false;
                    if (core.CoverArtCache == null) execute = false;
                };

                DoExecute += delegate(ListView sender, object parameter, List<ImportInformation> items)
                {
                    if (items == null) return;
                    if (items.Count <= 0) return;
                    VSeries selected = null;

                    DlgSelectExistingSeries dlg = new DlgSelectExistingSeries(core);
                    dlg.Owner = window;
                    // A cancelled dialog or one with no selection ends the command with nothing
                    // changed.
                    if (dlg.Execute()) selected = dlg.Selected;
                    if (selected == null) return;

                    // Looks up the series art in the core's cover-art cache by the series' MD5. A
                    // null result brings up a message, and the loop below runs in either case.
                    FileInfo artFqfname = core.CoverArtCache.GetFileInfo(core.ServerAddress, selected.ArtMD5, MediaKind.Art, 0, 0, false);
                    if (artFqfname == null)
                    {
                        string msg = ((IInternationalizable)window).L("Series art is not available. Please try again later.");
                        string caption = ((IInternationalizable)window).L("Cover Art Missing");
                        MessageBox.Show(msg, caption, MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                    foreach (ImportInformation item in items)
                    {
                        // Each item's series list is replaced by a separate DeepClone of the
                        // chosen series. Every program is pointed at that series by its Guid, and
                        // the cached art file is added under the series' MD5.
                        item.IdentificationInfo.MediumBundle.Series.Clear();
                        item.IdentificationInfo.MediumBundle.Series.Add(selected.DeepClone());
                        foreach (VProgram program in item.IdentificationInfo.MediumBundle.Programs)
                        {
                            program.Series = selected.Guid;
                        }
                        item.IdentificationInfo.AddCoverArt(selected.ArtMD5, artFqfname);
                    }

                    if (list is ObservableCollectionEx<ImportInformation>) (list as ObservableCollectionEx<ImportInformation>).TriggerReset();
                };
            }
        }

        /// <summary>
        /// Opens the metadata search for the one selected item, seeded with its source information.
        /// On confirmation, the chosen search terms and metadata are copied back to the item.
        /// </summary>
        private class SearchItemCmd : ListViewSelectedOneCommand<ImportInformation>
        {
            public SearchItemCmd(TheMovieDBTool tool, System.Windows.Controls.ListView lv, Window window, ObservableCollection<ImportInformation> list)
                : base(lv)
            {
                DoExecute += delegate(ListView sender, object parameter, ImportInformation item)
                {
                    if (item == null) return;

                    DlgSearchMetadata dlg = new DlgSearchMetadata(tool);
                    dlg.Owner = window;
                    if (dlg.Execute(item.SourceInfo))
                    {
                        // The deduced fields are overwritten with what the user searched for. A
                        // TVShow type sets DeducedIsTV to true, and any other type sets it to
                        // false.
                        item.SourceInfo.DeducedTitle = dlg.Title;
                        item.SourceInfo.DeducedIsTV = (dlg.Type == MetadataType.TVShow);
                        item.SourceInfo.DeducedMovieYear = dlg.MovieYear;
                        item.SourceInfo.DeducedTVSeason = dlg.TVSeason;
                        item.SourceInfo.DeducedTVEpisode_First = dlg.TVEpisode_First;
                        item.SourceInfo.DeducedTVEpisode_Last = dlg.TVEpisode_Last;

                        // The identification found by the search replaces the item's previous one
                        // entirely.
                        item.IdentificationInfo = dlg.Info;

                        if (list is ObservableCollectionEx<ImportInformation>) (list as ObservableCollectionEx<ImportInformation>).TriggerReset();
                    }
                };
            }
        }

        /// <summary>
        /// Removes the selected items from the list after a confirmation that names how many will
        /// go.
        /// </summary>
        private class DeleteItemsCmd : ListViewSelectedMultiCommand<ImportInformation>
        {
            public DeleteItemsCmd(System.Windows.Controls.ListView lv, Window window, ObservableCollection<ImportInformation> list)
                : base(lv)
            {
                DoExecute += delegate(ListView sender, object parameter, List<ImportInformation> items)
                {
                    if (items == null) return;
                    if (items.Count <= 0) return;

                    string message = ((IInternationalizable)window).L("Are you sure you want to remove 1 file?");
                    // One item uses the singular text. Otherwise the plural text is formatted with
                    // the count, e.g. four items give "...remove 4 files?".
                    if (items.Count > 1) message = string.Format(((IInternationalizable)window).L("Are you sure you want to remove {0} files?"), items.Count);

                    string strCaption = ((IInternationalizable)window).L("Confirm Delete");
                    MessageBoxResult ans = MessageBox.Show(message, strCaption, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    // Only an explicit Yes removes anything; No or closing the box leaves the list
                    // unchanged.
                    if (ans != MessageBoxResult.Yes) return;

                    // Each removal raises CollectionChanged on the shared collection, so the count
                    // label updates without a reset.
                    foreach (ImportInformation item in items) list.Remove(item);
                };
            }
        }

        #endregion ICommands
    }
}
