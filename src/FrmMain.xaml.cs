/*
 * The main window of a video import tool. It starts a shared ImporterCore when loaded, shows that
 * core's connection, storage and video-series events as status-bar text, and guides the user
 * through an import. Import fills the reused Job through selection dialogs and picks a transfer
 * mode and a destination. AmsTransfer then hands the job to an ImportExVideoAgent, whose progress
 * and completion events drive the progress panel. The _amsAgent field marks a running import:
 * AmsTransfer will not start a second one while it is set, and btnCancel only acts while it is
 * set.
 */
using Alvotor.Utilities.Internationalization;
using EltaTo.AMS.ClientTools;
using EltaTo.AMS.ClientTools.Agent.Video.ImportEx;
using EltaTo.AMS.VideoImportUtility2.Core;
using EltaTo.AMS.VideoImportUtility2.UI;
using EltaTo.AMS.VideoImportUtility2.UI.Dialogs;
using EltaTo.AMS.VideoImportUtility2.UI.Video;
using Alvotor.Utilities.Extensions;
using Alvotor.WPF.Internationalization;
using System.ComponentModel;
using System.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using Alvotor.MetadataServices.TheMovieDB.org;
using EltaTo.AMS.ClientTools.Agent.Video.Import;
using Alvotor.Logging;

namespace EltaTo.AMS.VideoImportUtility2
{
    /// <summary>Interaction logic for MainWindow.xaml</summary>
    public partial class FrmMain : Window, IInternationalizable
    {
        #region Internationalization
        /// <summary>
        /// Holds the undo data returned by the last TranslateWindow call. The language dialog's
        /// preview uses it to revert the window, so it must be replaced each time the window is
        /// translated again.
        /// </summary>
        private DeTranslateInfo _undoTranslation;

        /// <summary>
        /// Keys rejected by IsNullOrReallyEmpty give an empty string without a lookup. Any other
        /// key is looked up through the LanguageManager singleton.
        /// </summary>
        public string L(string key)
        {
            if (key.IsNullOrReallyEmpty()) return "";

            return LanguageManager.GetInstance().Lookup(key);
        }

        /// <summary>
        /// Starts from the keys the tool finds in this window's elements, then adds the literal
        /// keys this class passes to L in code, so they can also be translated.
        /// </summary>
        public List<string> InternationalizationKeys()
        {
            var list = InternationalizationTool.WhatToTranslateInThisWindow(this);

            list.Add("No Media Server");
            list.Add("Media Server");

            list.Add("No Media Server");
            list.Add("No Storage");
            list.Add("Storage");
            list.Add("No Video Series");
            list.Add("Video Series");

            list.Add("Import cancelled by user.");
            list.Add("Transfer failure...");

            list.Add("Import completed in {0}.");
            list.Add("Import completed.");

            list.Add("Import Successful");

            list.Add("Cancel the import in progress?");
            list.Add("Cancel Import?");

            return list;
        }
        #endregion
                
        private ImporterCore _core;
        public ImporterCore Core { get { return _core; } private set { _core = value; } }
        /// <summary>
        /// Lazily created on first read. It takes the configured metadata language and starts
        /// FetchConfiguration on a BackgroundWorker, then returns without waiting, so a caller may
        /// use the tool before that fetch has finished. Core must already be set, which the
        /// constructor guarantees.
        /// </summary>
        private TheMovieDBTool _tool;
        public TheMovieDBTool Tool
        {
            get
            {
                if (_tool == null)
                {
                    _tool = new TheMovieDBTool();
                    _tool.PreferredLanguage = Core.Config.MetadataLanguage;

                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += (sender, e) =>
                    {
                        _tool.FetchConfiguration();
                    };
                    worker.RunWorkerAsync();
                }
                return _tool;
            }
            private set
            {
                _tool = value;
            }
        }

        /// <summary>
        /// A single job object is reused for every import, and Import clears it before filling it
        /// again.
        /// </summary>
        private ImportJob _job = new ImportJob();
        public ImportJob Job
        {
            get { return _job; }
        }

        /// <summary>
        /// Messages whose level is below Core.LogFilter are dropped. Calls that give no level use
        /// Invisible.
        /// </summary>
        protected void Log(string message, LogLevel level = LogLevel.Invisible)
        {
            if (level < Core.LogFilter) return;

            Logger.GetInstance().Log(new LogMessage(Core.LogSource, message, level));
        }

        /// <summary>
        /// Gets the ImporterCore singleton, passing this window's Dispatcher and the common and
        /// user-specific data locations for the import utility, and subscribes the status handlers.
        /// The core is not started here; Window_Loaded starts it.
        /// </summary>
        public FrmMain()
        {
            InitializeComponent();

            Core = ImporterCore.GetInstance
                (Dispatcher
                , DataLocations.Common(DataLocations.IMPORT_UTILITY)
                , DataLocations.UserSpecific(DataLocations.IMPORT_UTILITY));
            Core.OnConnected += Core_OnConnected;
            Core.OnDisconnected += Core_OnDisconnected;
            Core.OnSNEBSEvent += Core_OnSNEBSEvent;

            Core.OnStorageReport += Core_OnStorageReport;
            Core.OnLocalCollectionChange += Core_OnLocalCollectionChange;
        }

        /// <summary>
        /// A null address shows "No Media Server". Otherwise the text reads "Media Server: &lt;IP
        /// address&gt;:&lt;port&gt;".
        /// </summary>
        private void Core_OnConnected(AMSServerAddress serverAddress)
        {
            Console.WriteLine("Connected to a Server");

            if (serverAddress == null)
                sbarfSNEBS.Text = L("No Media Server");
            else
                sbarfSNEBS.Text = L("Media Server") + ": " + serverAddress.IPAddress + ":" + serverAddress.Port;
        }

        private void Core_OnDisconnected()
        {
            Console.WriteLine("Disconnected from a Server");

            sbarfSNEBS.Text = L("No Media Server");
        }

        private void Core_OnSNEBSEvent(EltaTo.SNEBS.SNEBSMessage message, Guid bodyGuid)
        {
            Console.WriteLine("Received SNEBS Event");
        }

        /// <summary>
        /// A null report shows "No Storage". Otherwise the video description from the report
        /// follows the translated label.
        /// </summary>
        private void Core_OnStorageReport(EltaTo.Storage.StorageLocationReport report)
        {
            Console.WriteLine("Received Storage Report");

            if (report == null)
                sbarfStorage.Text = L("No Storage");
            else
                sbarfStorage.Text = L("Storage") + ": " + report.DescribeVideo(false);
        }

        /// <summary>
        /// Only the video-series flag is acted on; changes to categories, genres or participants
        /// leave the status bar as it is.
        /// </summary>
        private void Core_OnLocalCollectionChange(bool categories, bool genres, bool participants, bool vseries)
        {
            Console.WriteLine("Local Server Data Changed");

            if (vseries)
            {
                if (Core.VSeries.Count() == 0)
                    sbarfVSeries.Text = L("No Video Series");
                else
                    sbarfVSeries.Text = L("Video Series") + ": " + Core.VSeries.Count;
            }
        }

        #region Window Events
        /// <summary>
        /// Translation runs first and its undo data is kept. If the manager reports
        /// PerformTranslation as false, the method returns here, so Core.Start and the first step
        /// are skipped.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _undoTranslation = InternationalizationTool.TranslateWindow(this, LanguageManager.GetInstance());

            if (!LanguageManager.GetInstance().PerformTranslation)
                return;

            Core.Start();

            ActivateStep_SelectDiscOrFiles();
        }

        /// <summary>
        /// Stops the core whenever the window closes; the close is never cancelled here.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Core.Stop();
        }
        #endregion

        #region Event Handlers > Menus
        private void mnuFExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void mnuFAbout_Click(object sender, RoutedEventArgs e)
        {
            DlgAbout dlg = new DlgAbout();
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        /// <summary>
        /// Passes the types of this window and every dialog to the language dialog. Previewing a
        /// language reverts this window using the stored undo data. Confirming one translates the
        /// window again, stores the new undo data, and saves the chosen file to the config when the
        /// information is not null.
        /// </summary>
        private void mnuSLanguage_Click(object sender, RoutedEventArgs e)
        {
            #region Pre-load Translatable Windows
            List<Type> types = new List<Type>();

            types.Add(typeof(FrmMain));

            types.Add(typeof(DlgAbout));
            types.Add(typeof(DlgEditEpisode));
            types.Add(typeof(DlgEditPlotSummary));
            types.Add(typeof(DlgEditReleaseDate));
            types.Add(typeof(DlgEditRunningTime));
            types.Add(typeof(DlgEditSeason));
            types.Add(typeof(DlgEditTitles));
            types.Add(typeof(DlgEditVGenreList));
            types.Add(typeof(DlgEditVParticipantList));
            types.Add(typeof(DlgSettings));
            types.Add(typeof(DlgStorageLocation));
            types.Add(typeof(DlgTransferMode));

            types.Add(typeof(DlgEditVMedium));
            types.Add(typeof(DlgImportFiles));
            types.Add(typeof(DlgSearchMetadata));
            types.Add(typeof(DlgSelectExistingSeries));
            types.Add(typeof(DlgSelectVideoDisc));
            #endregion

            DlgInterfaceLanguage dlg = new DlgInterfaceLanguage();
            dlg.Owner = this;
            // When previewing a selection, undo the current translation
            dlg.OnPreviewSelected += (information) =>
            {
                InternationalizationTool.UntranslateWindow(this, _undoTranslation);
            };
            // When a new langauge has been selected, reapply the translation
            dlg.OnSelected += (information) =>
            {
                _undoTranslation = InternationalizationTool.TranslateWindow(this, LanguageManager.GetInstance());
                if (information != null)
                    Core.Config.InternationalizationFile = information.File;
            };

            dlg.Execute(types, null);
        }

        /// <summary>
        /// On acceptance the metadata language is saved to the config and then pushed to Tool.
        /// Reading Tool here creates it if no import has created it yet.
        /// </summary>
        private void mnuSMetadata_Click(object sender, RoutedEventArgs e)
        {
            DlgSettings dlg = new DlgSettings();
            dlg.Owner = this;
            if (dlg.Execute(Core))
            {
                Core.Config.MetadataLanguage = dlg.Metadata_Language;
                Tool.PreferredLanguage = Core.Config.MetadataLanguage;
            }
        }
        #endregion

        #region Event Handlers > Status Bar
        private void sbarbIWS_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Requests a fresh storage report from the core, passing false.
        /// </summary>
        private void sbarbStorage_Click(object sender, RoutedEventArgs e)
        {
            Core.GetStorageReport(false);
        }

        /// <summary>
        /// Requests the video series list again from the core, passing false.
        /// </summary>
        private void sbarbVSeries_Click(object sender, RoutedEventArgs e)
        {
            Core.FetchVSeries(false);
        }

        private void sbarbLog_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region Event Handlers > Buttons
        private void btnSelectDisc_Click(object sender, RoutedEventArgs e)
        {
            Import(true);
        }

        private void btnSelectFile_Click(object sender, RoutedEventArgs e)
        {
            Import(false);
        }

        private void btnCancelDisc_Click(object sender, RoutedEventArgs e)
        {
            ActivateStep_SelectDiscOrFiles();
        }

        private void btnCancelFiles_Click(object sender, RoutedEventArgs e)
        {
            ActivateStep_SelectDiscOrFiles();
        }
        #endregion

        #region Event Handlers > UI Elements
        /// <summary>
        /// Any mouse press on the border collapses the IDs expander.
        /// </summary>
        private void Border_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            expandIDs.IsExpanded = false;
        }

        /// <summary>
        /// Does nothing unless an import agent exists. After a Yes answer the agent is told to
        /// cancel and the window returns to the first step; the agent field itself is cleared only
        /// by the agent's completion handler.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (_amsAgent != null)
            {
                if (MessageBox.Show
                    (L("Cancel the import in progress?")
                    , L("Cancel Import?"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    _amsAgent.Cancel();
                    ActivateStep_SelectDiscOrFiles();
                }
            }
        }
        #endregion

        #region Available Steps
        /// <summary>
        /// The two steps are two grids that swap visibility. Hidden, unlike Collapsed, keeps each
        /// grid's layout space.
        /// </summary>
        private void ActivateStep_SelectDiscOrFiles()
        {
            gridButton_DiscOrFile.Visibility = Visibility.Visible;
            gridJobProgress.Visibility = Visibility.Hidden;
        }

        private void ActivateStep_ImportJob()
        {
            gridButton_DiscOrFile.Visibility = Visibility.Hidden;
            gridJobProgress.Visibility = Visibility.Visible;
        }
        #endregion

        #region Job: Import
        /// <summary>
        /// Builds the job from dialog results, then chooses a mode and destinations, then starts
        /// the transfer. A cancelled dialog or an empty job sends the window back to the first
        /// step.
        /// </summary>
        private void Import(bool disc)
        {
            Job.Clear();

            var mode = Core.Config.PreferredTransferMode;

            // A disc import adds the single ImportInfo from the disc dialog, while a file import
            // adds every item from the files dialog.
            if (disc)
            {
                DlgSelectVideoDisc dlgDisc = new DlgSelectVideoDisc(Core, Tool);
                dlgDisc.Owner = this;
                if (dlgDisc.Execute())
                    Job.Files.Add(dlgDisc.ImportInfo);
            }
            else
            {
                DlgImportFiles dlgFiles = new DlgImportFiles(Core, Tool);
                dlgFiles.Owner = this;
                if (dlgFiles.Execute())
                    Job.Files.AddRange(dlgFiles.FilesToProcess);
            }
            if (Job.Count <= 0)
            {
                ActivateStep_SelectDiscOrFiles();
                return;
            }

            // Discs are always copied and never show the mode dialog, which leaves the saved
            // preference unchanged. For files, the chosen mode becomes the new preferred mode.
            if (disc)
                mode = MediaTransferMode.Copy;
            else
            {
                DlgTransferMode dlgTransferMode = new DlgTransferMode();
                dlgTransferMode.Owner = this;
                if (dlgTransferMode.Execute(Core.Config.PreferredTransferMode))
                {
                    Core.Config.PreferredTransferMode = dlgTransferMode.Mode;
                    mode = dlgTransferMode.Mode;
                }
                else
                {
                    ActivateStep_SelectDiscOrFiles();
                    return;
                }
            }

            // In MakeIndex mode no storage dialog is shown: each destination is the source file's
            // own directory, given with a trailing path delimiter, and its names are built from
            // the source file.
            if (mode == MediaTransferMode.MakeIndex)
            {
                foreach (var source in Job.Files)
                {
                    source.DestinationInfo = new DestinationInformation(null, source.SourceInfo.File.Directory.FullNameIncludingTrailingPathDelimiter());
                    source.DestinationInfo.BuildFilenames(source.SourceInfo.File);
                }
            }
            else
            {
                DlgStorageLocation dlgDestinationLocation = new DlgStorageLocation();
                dlgDestinationLocation.Owner = this;
                // The dialog receives the job's total size in bytes together with the server
                // address and the last preferred path. The path chosen there is saved as the new
                // preference.
                if (dlgDestinationLocation.Execute(Core.ServerAddress, Job.LengthInBytes, Core.Config.PreferredLocationPath, Core.Config))
                {
                    Core.Config.PreferredLocationPath = dlgDestinationLocation.LocationPath;
                    foreach (var source in Job.Files)
                    {
                        source.DestinationInfo = new DestinationInformation(dlgDestinationLocation.Location, dlgDestinationLocation.LocationPath);
                        // Sources are deleted after transfer only in Move mode.
                        source.DestinationInfo.DeleteSourceAfterTransfer = (mode == MediaTransferMode.Move);
                        // File names start from the medium title. Episodes append "_" and the
                        // season and episode code, built with "_" as its separator.
                        string nameBase = source.IdentificationInfo.MediumBundle.Medium.Title;
                        if (source.Type == Alvotor.MetadataServices.Generic.MetadataType.Episode)
                            nameBase += "_" + source.SeasonAndEpisodeCode("_");
                        source.DestinationInfo.BuildFilenames(nameBase, source.SourceInfo.Kind, source.SourceInfo.File);
                    }
                }
                else
                {
                    ActivateStep_SelectDiscOrFiles();
                    return;
                }
            }

            AmsTransfer();
        }
        #endregion

        private EltaTo.AMS.ClientTools.Agent.Video.ImportEx.ImportExVideoAgent _amsAgent;
        public EltaTo.AMS.ClientTools.Agent.Video.ImportEx.ImportExVideoAgent AmsAgent
        {
            get { return _amsAgent; }
            private set { _amsAgent = value; }
        }

        /// <summary>
        /// Returns at once if an agent already exists. Otherwise it switches to the progress step,
        /// creates an agent for the core's server address, wires its events and starts it on the
        /// shared Job.
        /// </summary>
        public void AmsTransfer()
        {
            if (AmsAgent != null) return;

            ActivateStep_ImportJob();
            AmsAgent = new ImportExVideoAgent(Core.ServerAddress);
            AmsAgent.LogFilter = LogLevel.Invisible;
            AmsAgent.LogSource = new LogMessageSource("Import Video Utility", "Import Video Agent");

            AmsAgent.OnJobProgress += (sender, index, count, info) =>
            { DisplayCurrentJobItem(index, count, info); };

            AmsAgent.OnProgress += (sender, progress) =>
            { DisplayProgress(progress); };

            // Clears the agent field first, so a new import can start and btnCancel stops
            // prompting. The finally block returns to the first step on every path, including the
            // early returns for a cancel or an error.
            AmsAgent.OnComplete += (sender, time, cancelled, error) =>
            {
                _amsAgent = null;

                try
                {
                    if (cancelled)
                    {
                        ShowException(L("Import cancelled by user."), null);
                        return;
                    }

                    if (error != null)
                    {
                        ShowException(L("Transfer failure..."), error);

                        // The log text uses the untranslated key, while the dialog shows the
                        // translated one.
                        Log("Transfer failure..." + error.Message, LogLevel.Warning);
                        return;
                    }

                    // The duration is left out of the message for runs shorter than one minute.
                    var message = string.Format(L("Import completed in {0}."), time.ToPrettyString());
                    if (time.TotalMinutes < 1)
                        message = L("Import completed.");
                    MessageBox.Show(message, L("Import Successful")
                        , MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                finally
                {
                    ActivateStep_SelectDiscOrFiles();
                }
            };

            AmsAgent.Start(Job);
        }

        /// <summary>
        /// Every field is cleared first, so a null info leaves the panel blank. The index is shown
        /// exactly as the agent reports it.
        /// </summary>
        private void DisplayCurrentJobItem(int index, int count, ImportInformation info)
        {
            #region Clear Display
            txtbJob.Text = "";
            txtbTitle.Text = "";
            txtbTitleSub.Text = "";
            imageCoverArt.Source = null;

            txtbFormat.Text = "Format: ";

            txtbLevelDescription.Text = "Source: ";
            txtbFusionIDv1.Text = "ID v1:";
            txtbFusionIDv3.Text = "ID v3:";
            txtbMicrosoftID.Text = "MS ID:";

            txtbDestination.Text = "";
            #endregion

            if (info == null) return;

            #region Update Display
            txtbJob.Text = "Importing " + index + " of " + count + "...";

            txtbTitle.Text = info.TitleDisplay;
            txtbTitleSub.Text = info.Detail;
            imageCoverArt.Source = info.IdentificationInfo.GetCoverArt(info.ArtMD5);

            txtbFormat.Text = "Format: " + EltaTo.Media.Generic.MediumKindHelper.ToString(info.MediumKind);

            txtbLevelDescription.Text = "Source: " + info.MetadataSource;
            // Each matching ID overwrites its label, so when several IDs share a kind the last one
            // is shown.
            foreach (var id in info.SourceInfo.IDs)
            {
                if (id.Kind == EltaTo.Media.Video.DiscIDKind.FusionIDv1)
                    txtbFusionIDv1.Text = "ID v1: " + id.Identifier;
                if (id.Kind == EltaTo.Media.Video.DiscIDKind.FusionIDv3)
                    txtbFusionIDv3.Text = "ID v3: " + id.Identifier;
                if (id.Kind == EltaTo.Media.Video.DiscIDKind.Microsoft)
                    txtbMicrosoftID.Text = "MS ID: " + id.Identifier;
            }

            txtbDestination.Text = info.DestinationDescription(Core.ServerAddress);
            #endregion
        }

        /// <summary>
        /// Progress is read as hundredths of a percent in the range 0 to 10000; values outside it
        /// reset the bar and clear the text. For example, 5025 sets the bar to 50.25 and the text
        /// to "50.25%".
        /// </summary>
        private void DisplayProgress(double progress)
        {
            if (progress < 0 || progress > 10000)
            {
                progbarTransfer.Value = 0;
                txtbTransferProgress.Text = "";
            }
            else
            {
                progbarTransfer.Value = progress / 100;
                txtbTransferProgress.Text = string.Format("{0:0.00}", (progress / 100)) + "%";
            }
        }

        #region Error Reporting
        /// <summary>
        /// An empty title or headline falls back to a default. A non-null error adds a blank line
        /// and its message and switches the icon from Exclamation to Error.
        /// </summary>
        private void ShowException(string headline, Exception error, string title = "")
        {
            if (string.IsNullOrEmpty(title))
                title = "Import Error";
            if (string.IsNullOrEmpty(headline))
                headline = "An unexpected error has ocurred.";

            MessageBoxImage image = MessageBoxImage.Exclamation;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine(headline);

            if (error != null)
            {
                sb.AppendLine("");
                sb.AppendLine("Error: " + error.Message);
                image = MessageBoxImage.Error;
            }

            MessageBox.Show(sb.ToString(), title, MessageBoxButton.OK, image);
        }
        #endregion
    }
}
