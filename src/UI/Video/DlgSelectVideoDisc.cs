/*
 * Runs a modal wizard that picks an optical disc, collects search parameters, looks the title up
 * on TheMovieDB and builds an ImportInformation that the caller reads once Execute returns true.
 * GotoStep shows one of five panels and records the step it left. Selecting a drive triggers a
 * background scan. The chosen disc becomes SourceInfo. A movie or TV search fills Movies or
 * TVShows. Fetching the chosen entry, or building a local home-movie bundle, produces ImportInfo.
 * Setting SelectedDrive clears SourceInfo, which clears ImportInfo, which raises PropertyChanged,
 * so the verify panel's converter bindings always show the current result. Window_Loaded must
 * translate the window before the columns are looked up, because they are found by translated
 * header text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel;

using Alvotor.AppCtrl.AnyDVD;
using Alvotor.AppCtrl.Passkey;
using Alvotor.MetadataServices.Generic;
using Alvotor.MetadataServices.TheMovieDB.org;
using Alvotor.Utilities.Extensions;
using Alvotor.Utilities.Internationalization;
using Alvotor.Utilities.MediaIDServices.DeductionTools;
using Alvotor.WPF.Internationalization;
using Alvotor.Win32.OpticalDrive.DiscID;

using EltaTo.AMS.ClientTools.Agent.Video.Import;
using EltaTo.AMS.VideoImportUtility2.Core;
using EltaTo.AMS.VideoImportUtility2.Fetchers;
using EltaTo.AMS.VideoImportUtility2.UI.ValueConverters;
using EltaTo.AMS.VideoImportUtility2.UI.Tools;
using EltaTo.Media.Generic;
using EltaTo.Media.Video;

namespace EltaTo.AMS.VideoImportUtility2.UI.Video
{
    public partial class DlgSelectVideoDisc : Window, INotifyPropertyChanged, IInternationalizable
    {
        #region Private members
        private ImporterCore _core = null;
        private TheMovieDBTool _tool = null;
        private ObservableCollection<SearchMovies_Entry> _movies = new ObservableCollection<SearchMovies_Entry>();
        private ObservableCollection<SearchTVShows_Entry> _tvShows = new ObservableCollection<SearchTVShows_Entry>();

        /// <summary>
        /// Holds the running search fetcher, of either type, and is null when no search is running.
        /// btnSearch_Next uses it to allow one search at a time, and CancelSearch uses it to reach
        /// that search.
        /// </summary>
        private object _fetcher = null;
        private DriveInfo _selectedDrive = null;

        private SourceInformation _sourceInfo = null;
        private ImportInformation _importInfo = null;

        /// <summary>
        /// Title of the previous search. btnSearch_Next compares it case-insensitively with the new
        /// title and passes the outcome as the last argument to the fetcher's Start.
        /// </summary>
        private string _lastSearchedFor = "";

        /// <summary>
        /// Subscribers of PropertyChanged. It is kept in a field so the add and remove accessors
        /// and NotifyOnPropertyChanged can share it under _eventLocker.
        /// </summary>
        protected PropertyChangedEventHandler _onPropertyChanged = null;
        protected object _eventLocker = new object();

        /// <summary>
        /// Non-null while a drive scan is running. ScanDrives returns early in that case, and the
        /// completion handler clears it.
        /// </summary>
        BackgroundWorker _scanner = null;
        /// <summary>
        /// Pending automatic rescan, started when a scan finds no ready drive. CancelScan stops it.
        /// </summary>
        DispatcherTimer _timer = null;

        enum Step { SelectDrive, Parameters, SelectMovie, SelectTVShow, VerifyMetadata };
        private Step _currentStep = Step.SelectDrive;
        /// <summary>
        /// One level of history. It is used only by the Back button on the verify panel, which
        /// returns to whichever list or parameter step led there.
        /// </summary>
        private Step _previousStep = Step.SelectDrive;

        /// <summary>
        /// List item for lstDrives. It pairs a DriveInfo with its readiness at scan time, and its
        /// ToString is the text the list shows.
        /// </summary>
        protected class ExtendedDriveInfo
        {
            private DriveInfo _driveInfo = null;
            private bool _wasReady = false;

            public DriveInfo DriveInfo { get { return _driveInfo; } private set { _driveInfo = value; } }
            public bool WasReady { get { return _wasReady; } private set { _wasReady = value; } }
            
            public ExtendedDriveInfo(DriveInfo driveInfo)
            {
                if (driveInfo == null)
                    throw new ArgumentNullException("driveInfo");
                DriveInfo = driveInfo;
                // This readiness snapshot is taken on the scan's worker thread. The completion
                // handler uses it for auto-selection instead of asking the drive again.
                WasReady = driveInfo.IsReady;
            }

            /// <summary>
            /// Reads IsReady again at display time, so the label appears only if a disc is present
            /// when the item is rendered, e.g. "D:\ [MYDISC]", otherwise just "D:\".
            /// </summary>
            public override string ToString()
            {
                StringBuilder buf = new StringBuilder();
                buf.Append(DriveInfo.Name);
                if (DriveInfo.IsReady)
                {
                    buf.Append(" [");
                    buf.Append(DriveInfo.VolumeLabel);
                    buf.Append("]");
                }
                return buf.ToString();
            }
        }

        /// <summary>
        /// Runs only InitializeComponent. Core and Tool stay null and the list views get no
        /// ItemsSource, so searching and fetching need the public constructor.
        /// </summary>
        private DlgSelectVideoDisc()
        {
            InitializeComponent();
        }

        public DlgSelectVideoDisc(ImporterCore core, TheMovieDBTool tool)
            : base()
        {
            InitializeComponent();

            this.Core = core;
            this.Tool = tool;

            // The list views are bound once to the observable collections. Search results are
            // later added to those collections instead of resetting ItemsSource.
            this.lvMovie_Items.ItemsSource = this.Movies;
            this.lvTVShow_Items.ItemsSource = this.TVShows;
        }

        /// <summary>
        /// Finds each column by its translated header text through L, so this must run after
        /// TranslateWindow. A header with no match gives a null column, and that column is left as
        /// it is.
        /// </summary>
        private void ListView_ConfigureGridView()
        {
            GridViewColumn gvc = null;

            gvc = ListViewTool.GetColumn(this.lvMovie_Items, L("Art"));
            if (gvc != null)
            {
                // The art column needs a cell template holding an Image bound to ArtUrl. A
                // DisplayMemberBinding would only show the URL as text.
                Binding binding = new Binding("ArtUrl");
                FrameworkElementFactory image = new FrameworkElementFactory(typeof(Image));
                image.SetBinding(Image.SourceProperty, binding);
                gvc.CellTemplate = new DataTemplate { VisualTree = image };
            }

            gvc = ListViewTool.GetColumn(this.lvMovie_Items, L("Movie Title"));
            if (gvc != null)
                gvc.DisplayMemberBinding = new Binding("Title");

            gvc = ListViewTool.GetColumn(this.lvMovie_Items, L("Release Date"));
            if (gvc != null)
                gvc.DisplayMemberBinding = new Binding("Date_Released");

            gvc = ListViewTool.GetColumn(this.lvMovie_Items, L("Adult"));
            if (gvc != null)
                gvc.DisplayMemberBinding = new Binding("Adult");

            gvc = ListViewTool.GetColumn(this.lvMovie_Items, L("Source"));
            if (gvc != null)
                gvc.DisplayMemberBinding = new Binding("Source_AsString");

            gvc = ListViewTool.GetColumn(this.lvTVShow_Items, L("Art"));
            if (gvc != null)
            {
                Binding binding = new Binding("ArtUrl");
                FrameworkElementFactory image = new FrameworkElementFactory(typeof(Image));
                image.SetBinding(Image.SourceProperty, binding);
                gvc.CellTemplate = new DataTemplate { VisualTree = image };
            }

            gvc = ListViewTool.GetColumn(this.lvTVShow_Items, L("Show Title"));
            if (gvc != null)
                gvc.DisplayMemberBinding = new Binding("Name");

            gvc = ListViewTool.GetColumn(this.lvTVShow_Items, L("First Air Date"));
            if (gvc != null)
                gvc.DisplayMemberBinding = new Binding("Date_FirstAired");

            gvc = ListViewTool.GetColumn(this.lvTVShow_Items, L("Country"));
            if (gvc != null)
                gvc.DisplayMemberBinding = new Binding("CountryOfOrigin");

            gvc = ListViewTool.GetColumn(this.lvTVShow_Items, L("Source"));
            if (gvc != null)
                gvc.DisplayMemberBinding = new Binding("Source_AsString");
        }

        /// <summary>
        /// Binds each verify-panel element to this window's ImportInfo through a converter set to
        /// one field. These bindings refresh only when NotifyOnPropertyChanged("ImportInfo") is
        /// raised. That is why both the ImportInfo setter and btnEdit_Click raise it. Changing
        /// ImportInfo's contents without raising it leaves the panel stale.
        /// </summary>
        private void Window_AssignBindings()
        {
            Binding binding = null;

            binding = new Binding("") { Converter = new ImportInformationFieldConverter(ImportInformationFieldConverter.FieldName.Art, "", "") };
            binding.Path = new PropertyPath("ImportInfo");
            binding.Source = this;
            BindingOperations.SetBinding(this.imgVM_Art, Image.SourceProperty, binding);

            binding = new Binding("") { Converter = new ImportInformationFieldConverter(ImportInformationFieldConverter.FieldName.DefectDescription, "", "\n") };
            binding.Path = new PropertyPath("ImportInfo");
            binding.Source = this;
            BindingOperations.SetBinding(this.txtbVM_Defects, TextBlock.TextProperty, binding);

            binding = new Binding("") { Converter = new ImportInformationFieldConverter(ImportInformationFieldConverter.FieldName.SeasonList, "", "\n") };
            binding.Path = new PropertyPath("ImportInfo");
            binding.Source = this;
            BindingOperations.SetBinding(this.txtbVM_Season, TextBlock.TextProperty, binding);

            binding = new Binding("") { Converter = new ImportInformationFieldConverter(ImportInformationFieldConverter.FieldName.EpisodeList, "", "\n") };
            binding.Path = new PropertyPath("ImportInfo");
            binding.Source = this;
            BindingOperations.SetBinding(this.txtbVM_Episode, TextBlock.TextProperty, binding);

            binding = new Binding("") { Converter = new ImportInformationFieldConverter(ImportInformationFieldConverter.FieldName.SeriesTitleDisplayList, "", "\n") };
            binding.Path = new PropertyPath("ImportInfo");
            binding.Source = this;
            BindingOperations.SetBinding(this.txtbVM_SeriesTitle, TextBlock.TextProperty, binding);

            binding = new Binding("") { Converter = new ImportInformationFieldConverter(ImportInformationFieldConverter.FieldName.ProgramTitleDisplayList, "", "\n") };
            binding.Path = new PropertyPath("ImportInfo");
            binding.Source = this;
            BindingOperations.SetBinding(this.txtbVM_ProgramTitle, TextBlock.TextProperty, binding);

            binding = new Binding("") { Converter = new ImportInformationFieldConverter(ImportInformationFieldConverter.FieldName.RunningTimeList, "", "\n") };
            binding.Path = new PropertyPath("ImportInfo");
            binding.Source = this;
            BindingOperations.SetBinding(this.txtbVM_RunningTime, TextBlock.TextProperty, binding);

            binding = new Binding("") { Converter = new ImportInformationFieldConverter(ImportInformationFieldConverter.FieldName.AspectRatioList, "", "\n") };
            binding.Path = new PropertyPath("ImportInfo");
            binding.Source = this;
            BindingOperations.SetBinding(this.txtbVM_AspectRatio, TextBlock.TextProperty, binding);

            binding = new Binding("") { Converter = new ImportInformationFieldConverter(ImportInformationFieldConverter.FieldName.AudienceRatingList, "", "\n") };
            binding.Path = new PropertyPath("ImportInfo");
            binding.Source = this;
            BindingOperations.SetBinding(this.txtbVM_AudienceRating, TextBlock.TextProperty, binding);

            binding = new Binding("") { Converter = new ImportInformationFieldConverter(ImportInformationFieldConverter.FieldName.ReleaseDateList, "", "\n") };
            binding.Path = new PropertyPath("ImportInfo");
            binding.Source = this;
            BindingOperations.SetBinding(this.txtbVM_ReleaseDate, TextBlock.TextProperty, binding);

            binding = new Binding("") { Converter = new ImportInformationFieldConverter(ImportInformationFieldConverter.FieldName.PlotSummaryList, "", "\n") };
            binding.Path = new PropertyPath("ImportInfo");
            binding.Source = this;
            BindingOperations.SetBinding(this.txtbVM_PlotSummary, TextBlock.TextProperty, binding);
        }
        #endregion


        #region API members
        /// <summary>
        /// Keys that IsNullOrReallyEmpty accepts give an empty string without a lookup. Every other
        /// key goes to the shared LanguageManager instance.
        /// </summary>
        public string L(string key)
        {
            if (key.IsNullOrReallyEmpty())
                return "";
            return LanguageManager.GetInstance(null).Lookup(key);
        }
        /// <summary>
        /// Gathers every key this window translates: those InternationalizationTool finds in the
        /// window, those of the field converter, and the literals this class passes to L in code. A
        /// new message passed to L should be added to this list as well.
        /// </summary>
        public List<string> InternationalizationKeys()
        {
            List<string> result = InternationalizationTool.WhatToTranslateInThisWindow(this);
            result.AddRange(ImportInformationFieldConverter.InternationalizationKeys());
            result.Add("There is no disc in the selected drive.");
            result.Add("The disc in the selected drive is not a DVD or Blu-ray.");
            result.Add("Please insert a DVD or Blu-ray disc and try again.");
            result.Add("Please wait while scanning drives...");
            result.Add("Please select the disc to import.");
            result.Add("No drives are available for use.");
            result.Add("Optical Drive Error");
            result.Add("Searching...");
            result.Add("One movie found");
            result.Add("{0} movies found");
            result.Add("One TV show found");
            result.Add("{0} TV shows found");
            result.Add("Metadata Error");
            return result;
        }
        #endregion

        #region Interface members
        public ImporterCore Core { get { return this._core; } private set { this._core = value; } }
        protected TheMovieDBTool Tool { get { return this._tool; } private set { this._tool = value; } }

        /// <summary>
        /// Trimmed, so a title of only spaces counts as empty in CheckSearchOK and
        /// btnSearch_HomeMovie_Click.
        /// </summary>
        public string SuggestedTitle { get { return this.txtTitle.Text.Trim(); } }
        /// <summary>
        /// False when neither radio button is checked. Type still reports Movie in that case, so
        /// callers check TypeSelected first.
        /// </summary>
        public bool TypeSelected { get { return this.optMovie.IsChecked.GetValueOrDefault() || this.optTVShow.IsChecked.GetValueOrDefault(); } }
        public MetadataType Type { get { return this.optTVShow.IsChecked.GetValueOrDefault() ? MetadataType.TVShow : MetadataType.Movie; } }
        /// <summary>
        /// These numeric fields parse through ToIntDef with a default of 0. CheckSearchOK treats 0
        /// as not entered.
        /// </summary>
        public int MovieYear { get { return this.txtMovieYear.Text.ToIntDef(0); } }
        public int TVSeason { get { return this.txtTVSeason.Text.ToIntDef(0); } }
        public int TVEpisode_First { get { return this.txtTVEpisode_First.Text.ToIntDef(0); } }
        public int TVEpisode_Last { get { return this.txtTVEpisode_Last.Text.ToIntDef(0); } }

        public ObservableCollection<SearchMovies_Entry> Movies { get { return this._movies; } }
        public ObservableCollection<SearchTVShows_Entry> TVShows { get { return this._tvShows; } }

        /// <summary>
        /// Every assignment, null included, clears SourceInfo and so ImportInfo. The disc-type
        /// check runs even when the readiness check already failed, and its message replaces the
        /// first one. Only one box is shown, and a rejected drive is stored as null while the list
        /// keeps its selection. The Next button is refreshed in every case.
        /// </summary>
        public DriveInfo SelectedDrive
        {
            get { return this._selectedDrive; }
            private set
            {
                this._selectedDrive = value;
                this.SourceInfo = null;
                if (this.SelectedDrive != null)
                {
                    string msg = null;
                    if (!this.SelectedDrive.IsReady)
                        msg = L("There is no disc in the selected drive.") + "\n" + L("Please insert a DVD or Blu-ray disc and try again.");
                    if (!FusionIDv1.IsDVD(this.SelectedDrive.Name) && !FusionIDv1.IsBD(this.SelectedDrive.Name))
                        msg = L("The disc in the selected drive is not a DVD or Blu-ray.") + "\n" + L("Please insert a DVD or Blu-ray disc and try again.");
                    if (msg != null)
                        MessageBox.Show(msg, L("Optical Drive Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                    if (msg != null)
                        this._selectedDrive = null;
                }
                SelectDrive_CheckOK();
            }
        }
        /// <summary>
        /// Replacing the source always drops any ImportInfo built from the previous one.
        /// </summary>
        public SourceInformation SourceInfo
        {
            get { return this._sourceInfo; }
            private set
            {
                this._sourceInfo = value;
                this.ImportInfo = null;
            }
        }
        /// <summary>
        /// Raises the notification that refreshes every binding made in Window_AssignBindings.
        /// </summary>
        public ImportInformation ImportInfo
        {
            get { return this._importInfo; }
            private set
            {
                this._importInfo = value;
                this.NotifyOnPropertyChanged("ImportInfo");
            }
        }

        /// <summary>
        /// Both accessors lock _eventLocker. Removing a null handler clears every subscriber
        /// instead of doing nothing.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { lock (this._eventLocker) { _onPropertyChanged += value; } }
            remove
            {
                lock (this._eventLocker)
                {
                    if (value == null)
                        _onPropertyChanged = null;
                    else
                        _onPropertyChanged -= value;
                }
            }
        }

        /// <summary>
        /// Copies the delegate under the lock and invokes it outside the lock. A handler that
        /// subscribes or unsubscribes during the call cannot block on the lock or change the list
        /// being invoked.
        /// </summary>
        protected virtual void NotifyOnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler onEvent = null;
            lock (this._eventLocker)
            {
                onEvent = _onPropertyChanged;
            }

            if (onEvent != null)
                onEvent(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Empties the drive list and clears the selection before starting the worker, so the list
        /// stays empty while the scan runs. Callers are the delayed timer in GotoStep, the Reload
        /// button and the automatic rescan timer.
        /// </summary>
        private void ScanDrives()
        {
            if (this._scanner != null)
                return;
            // A rescan still waiting on its timer is dropped; this scan replaces it.
            this.CancelScan();

            this.SelectedDrive = null;
            this.lstDrives.Items.Clear();
            this.txtbSelectDrive.Text = L("Please wait while scanning drives...");

            this._scanner = new BackgroundWorker();
            this._scanner.WorkerSupportsCancellation = true;
            this._scanner.DoWork += this._worker_DoWork;
            this._scanner.RunWorkerCompleted += this._worker_RunWorkerCompleted;

            this._scanner.RunWorkerAsync();
        }
        /// <summary>
        /// Runs on a worker thread and touches no UI. It keeps only CD-ROM drives. An exception
        /// raised while checking drives is swallowed, and the drives added before it are kept.
        /// </summary>
        private void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            List<ExtendedDriveInfo> result = new List<ExtendedDriveInfo>();
            DriveInfo[] drives = DriveInfo.GetDrives();
            try
            {
                foreach (DriveInfo driveInfo in drives)
                    if (driveInfo.DriveType == System.IO.DriveType.CDRom)
                        result.Add(new ExtendedDriveInfo(driveInfo));
            }
            catch
            {
            }
            // A scan cancelled by closing the window completes as cancelled.
            e.Cancel = (sender as BackgroundWorker).CancellationPending;
            e.Result = result;
        }

        /// <summary>
        /// Clears _scanner first so a later ScanDrives can start. An empty result shows an error
        /// and schedules no rescan.
        /// </summary>
        private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this._scanner = null;
            this.txtbSelectDrive.Text = L("Please select the disc to import.");

            if (e.Cancelled)
                return;

            List<ExtendedDriveInfo> drives = e.Result as List<ExtendedDriveInfo>;
            if (drives == null || drives.Count == 0)
            {
                MessageBox.Show(L("No drives are available for use."), L("Optical Drive Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            foreach (ExtendedDriveInfo cd in drives)
                this.lstDrives.Items.Add(cd);

            // The loop does not stop at the first match, so the last ready drive stays selected.
            // For example, with D: and E: both ready, E: ends up selected. Each assignment goes
            // through lstDrives_SelectionChanged and the SelectedDrive checks, which can show an
            // error box.
            bool selected = false;
            foreach (ExtendedDriveInfo cd in this.lstDrives.Items)
            {
                if (cd.WasReady)
                {
                    this.lstDrives.SelectedItem = cd;
                    selected = true;
                }
            }
            // With no disc ready, another scan runs after five seconds. It runs only if the user
            // has not picked a drive in the meantime.
            if (!selected)
            {
                this._timer = new DispatcherTimer();
                this._timer.Tick += (sender2, e2) =>
                {
                    this._timer.Stop();
                    this._timer = null;
                    if (this.SelectedDrive == null)
                        this.ScanDrives();
                };
                this._timer.Interval = TimeSpan.FromSeconds(5);
                this._timer.Start();
            }
            this.SelectDrive_CheckOK();
        }

        /// <summary>
        /// Stops a waiting rescan and asks a running worker to cancel. It does not wait for the
        /// worker. The worker reports cancellation only at its end, and the completion handler then
        /// returns early.
        /// </summary>
        private void CancelScan()
        {
            if (this._timer != null)
            {
                this._timer.Stop();
                this._timer = null;
            }
            if (this._scanner != null)
                this._scanner.CancelAsync();
        }


        /// <summary>
        /// ShowDialog returns true only after btnOK_Click sets DialogResult. Cancel or closing the
        /// window gives false.
        /// </summary>
        public bool Execute()
        {
            bool? res = this.ShowDialog();
            return res.HasValue && res.Value;
        }
        /// <summary>
        /// Reaches only the search stored in _fetcher. The identification fetchers started by the
        /// select handlers are not stored, so this does not cancel them.
        /// </summary>
        private void CancelSearch()
        {
            if (this._fetcher != null)
            {
                if (this._fetcher is Fetcher_SearchMovies_TheMovieDBorg)
                    ((Fetcher_SearchMovies_TheMovieDBorg)this._fetcher).Cancel();
                if (this._fetcher is Fetcher_SearchTVShows_TheMovieDBorg)
                    ((Fetcher_SearchTVShows_TheMovieDBorg)this._fetcher).Cancel();
            }
        }

        /// <summary>
        /// Makes exactly one of the five step panels visible. Every path ends by recording the
        /// previous step and removing the busy overlay.
        /// </summary>
        private void GotoStep(Step step)
        {
            switch (step)
            {
                case Step.SelectDrive:
                    this.gridSelectDrive.Visibility = Visibility.Visible;
                    this.gridSearch.Visibility = Visibility.Hidden;
                    this.gridResults_Movie.Visibility = Visibility.Hidden;
                    this.gridResults_TVShow.Visibility = Visibility.Hidden;
                    this.gridVerifyMetadata.Visibility = Visibility.Hidden;
                    // Clearing the drive also clears SourceInfo and ImportInfo. The scan then
                    // starts one second later through a local timer, which CancelScan does not
                    // stop.
                    this.SelectedDrive = null;
                    DispatcherTimer timer = new DispatcherTimer();
                    timer.Tick += (sender, e) =>
                    {
                        timer.Stop();
                        this.ScanDrives();
                    };
                    timer.Interval = TimeSpan.FromSeconds(1);
                    timer.Start();
                    break;
                case Step.Parameters:
                    this.gridSelectDrive.Visibility = Visibility.Hidden;
                    this.gridSearch.Visibility = Visibility.Visible;
                    this.gridResults_Movie.Visibility = Visibility.Hidden;
                    this.gridResults_TVShow.Visibility = Visibility.Hidden;
                    this.gridVerifyMetadata.Visibility = Visibility.Hidden;
                    this.txtTitle.Focus();
                    break;
                case Step.SelectMovie:
                    this.gridSelectDrive.Visibility = Visibility.Hidden;
                    this.gridSearch.Visibility = Visibility.Hidden;
                    this.gridResults_Movie.Visibility = Visibility.Visible;
                    this.gridResults_TVShow.Visibility = Visibility.Hidden;
                    this.gridVerifyMetadata.Visibility = Visibility.Hidden;
                    this.lvMovie_Items.Focus();
                    // A single result is selected at once. That fires the SelectionChanged
                    // handler, which enables the Select button.
                    if (this.lvMovie_Items.Items.Count == 1)
                        this.lvMovie_Items.SelectedIndex = 0;
                    break;
                case Step.SelectTVShow:
                    this.gridSelectDrive.Visibility = Visibility.Hidden;
                    this.gridSearch.Visibility = Visibility.Hidden;
                    this.gridResults_Movie.Visibility = Visibility.Hidden;
                    this.gridResults_TVShow.Visibility = Visibility.Visible;
                    this.gridVerifyMetadata.Visibility = Visibility.Hidden;
                    this.lvTVShow_Items.Focus();
                    if (this.lvTVShow_Items.Items.Count == 1)
                        this.lvTVShow_Items.SelectedIndex = 0;
                    break;
                case Step.VerifyMetadata:
                    this.gridSelectDrive.Visibility = Visibility.Hidden;
                    this.gridSearch.Visibility = Visibility.Hidden;
                    this.gridResults_Movie.Visibility = Visibility.Hidden;
                    this.gridResults_TVShow.Visibility = Visibility.Hidden;
                    this.gridVerifyMetadata.Visibility = Visibility.Visible;
                    break;
            }
            // Recorded even when the step does not change, so only the most recent transition is
            // remembered.
            this._previousStep = this._currentStep;
            this._currentStep = step;
            Busy(false);
        }
        /// <summary>
        /// Swaps the whole main grid for the busy grid instead of disabling controls. The default
        /// argument makes Busy() mean busy.
        /// </summary>
        private void Busy(bool isBusy=true)
        {
            if (isBusy)
            {
                this.gridBusy.Visibility = Visibility.Visible;
                this.gridMain.Visibility = Visibility.Hidden;
            }
            else
            {
                this.gridBusy.Visibility = Visibility.Hidden;
                this.gridMain.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Translation runs before the column lookup, which depends on translated headers. When
        /// PerformTranslation is false the method stops here, and the columns, bindings and first
        /// drive scan are not set up.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InternationalizationTool.TranslateWindow(this, LanguageManager.GetInstance(null));
            if (!LanguageManager.GetInstance(null).PerformTranslation)
                return;

            this.ListView_ConfigureGridView();
            this.Window_AssignBindings();

            GotoStep(Step.SelectDrive);
        }

        /// <summary>
        /// Cancelled scans and searches complete with their cancelled flag set, and their handlers
        /// return without changing step.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            this.CancelScan();
            this.CancelSearch();
        }
        #endregion

        #region Step 1 - Select Drive
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.CancelScan();
            this.CancelSearch();
            // Setting DialogResult on a modal window closes it, so Execute returns false.
            this.DialogResult = false;
        }

        private void SelectDrive_CheckOK()
        {
            // A drive is non-null here only after it passed the SelectedDrive checks.
            this.btnSelectDrive_Next.IsEnabled = (this.SelectedDrive != null);
        }

        private void lstDrives_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.lstDrives.SelectedItem == null)
            {
                this.SelectedDrive = null;
                return;
            }
            // SelectedItem is null when the list is cleared during a rescan. That path clears the
            // drive instead of casting.
            this.SelectedDrive = (this.lstDrives.SelectedItem as ExtendedDriveInfo).DriveInfo;
        }

        private void btnReload_Click(object sender, RoutedEventArgs e)
        {
            this.ScanDrives();
        }

        /// <summary>
        /// Offers the volume label as the first title. When the config asks for it, each decryptor
        /// device that is available is disabled while SourceInformation reads the disc. Afterwards
        /// only devices that were enabled before are switched back on. Any failure shows its
        /// message and leaves the wizard on the drive step.
        /// </summary>
        private void btnSelectDrive_Next_Click(object sender, RoutedEventArgs e)
        {
            bool anyDVD_wasEnabled = false;
            bool passkey_wasEnabled = false;
            string suggestedTitle = "";
            try
            {
                if (this.SelectedDrive != null)
                    suggestedTitle = this.SelectedDrive.VolumeLabel;
                if (this.Core.Config.UseDecryptor)
                {
                    if (AnyDVDDevice.GetInstance().Available)
                    {
                        anyDVD_wasEnabled = AnyDVDDevice.GetInstance().Enabled;
                        AnyDVDDevice.GetInstance().Enabled = false;
                    }
                    if (PasskeyDevice.GetInstance().Available)
                    {
                        passkey_wasEnabled = PasskeyDevice.GetInstance().Enabled;
                        PasskeyDevice.GetInstance().Enabled = false;
                    }
                }

                this.SourceInfo = new SourceInformation(this.SelectedDrive);

                if (anyDVD_wasEnabled)
                    AnyDVDDevice.GetInstance().Enabled = true;
                if (passkey_wasEnabled)
                    PasskeyDevice.GetInstance().Enabled = true;

                this.GotoStep(Step.Parameters);
                // Set after GotoStep, so the title box already has focus when the label appears.
                this.txtTitle.Text = suggestedTitle;
            }
            catch (Exception exc)
            {
                Console.WriteLine("Something went wrong in selecting the drive: " + exc.Message);
                MessageBox.Show(exc.Message, L("Optical Drive Error"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        #region Step 2 - Parameters
        /// <summary>
        /// A TV search needs a season and a first episode above zero, and the last episode may stay
        /// 0. A movie year must be 0 or above 1900: "1985" passes, "85" gives 85 and fails, and an
        /// empty box gives 0 and passes. A non-empty title is always required.
        /// </summary>
        private void CheckSearchOK()
        {
            bool okTV = this.TypeSelected && this.Type==MetadataType.TVShow && this.TVSeason>0 && this.TVEpisode_First>0;
            bool okMovie = this.TypeSelected && this.Type==MetadataType.Movie && (this.MovieYear==0 || this.MovieYear>1900);
            this.btnSearch_Next.IsEnabled = !this.SuggestedTitle.IsNullOrReallyEmpty() && (okTV | okMovie);
        }

        /// <summary>
        /// Only Ctrl+Enter with no other modifier triggers this, because Modifiers must equal
        /// Control exactly. The title is parsed as a file name and replaced with the deduced title.
        /// Numbers deduced as 0 leave their boxes unchanged, so older values stay. Marking the key
        /// handled stops the default Enter behaviour.
        /// </summary>
        private void txtTitle_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                {
                    string title = "";
                    bool isTv = false;
                    int year =0;
                    int seas=0;
                    int firstEpis=0;
                    int lastEpis=0;
                    DeductionTool_ForFiles.Deduce_FromFileName(this.txtTitle.Text, out title, out isTv, out year, out seas, out firstEpis, out lastEpis);
                    this.txtTitle.Text = title;
                    this.optMovie.IsChecked=!isTv;
                    if (year>0)
                        this.txtMovieYear.Text = year.ToString();
                    // The season and episode boxes are written after both radio buttons are set.
                    // When guiParameter_TextChanged handles those boxes, it checks the TV option
                    // again.
                    this.optTVShow.IsChecked=isTv;
                    if (seas>0)
                        this.txtTVSeason.Text = seas.ToString();
                    if (firstEpis>0)
                        this.txtTVEpisode_First.Text = firstEpis.ToString();
                    if (lastEpis>0)
                        this.txtTVEpisode_Last.Text = lastEpis.ToString();
                    CheckSearchOK();
                    e.Handled = true;
                }
            }
        }
        private void guiParameter_Checked(object sender, RoutedEventArgs e)
        {
            CheckSearchOK();
        }
        /// <summary>
        /// Typing a year selects the movie option, and typing a season or episode selects the TV
        /// option. The button state is then checked again with the new type.
        /// </summary>
        private void guiParameter_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender == this.txtMovieYear)
                this.optMovie.IsChecked = true;
            if (sender == this.txtTVSeason)
                this.optTVShow.IsChecked = true;
            if (sender == this.txtTVEpisode_First)
                this.optTVShow.IsChecked = true;
            if (sender == this.txtTVEpisode_Last)
                this.optTVShow.IsChecked = true;
            CheckSearchOK();
        }

        private void btnSearch_Prev_Click(object sender, RoutedEventArgs e)
        {
            this.CancelSearch();
            // Returning to the drive step clears the drive and its source and rescans after a
            // delay.
            GotoStep(Step.SelectDrive);
        }
        /// <summary>
        /// Builds an import locally with no online lookup. It skips CheckSearchOK, so the year may
        /// be 0. The series, program and medium are linked by fresh Guids: the program's Series
        /// holds the series Guid, and the medium's Programs holds the program Guid. The verify
        /// step's Back then returns to Parameters.
        /// </summary>
        private void btnSearch_HomeMovie_Click(object sender, RoutedEventArgs e)
        {
            if (this.SourceInfo == null)
            {
                Console.WriteLine("They selected a Movie, but the SourceInfo is null!!!");
                return;
            }
            VSeries vs = new VSeries("","");
            vs.Title = "Home Movies";
            vs.TitleDisplay = vs.Title;
            vs.Guid = Guid.NewGuid();
            VProgram vp = new VProgram();
            // SuggestedTitle is trimmed, so a title of only spaces also gets the default program
            // title. The medium title below stays empty in that case.
            if (this.SuggestedTitle=="")
                vp.TitleDisplay = "Home Movie";
            else
                vp.TitleDisplay = this.SuggestedTitle;
            vp.TitleSort = vp.TitleDisplay;
            vp.Guid = Guid.NewGuid();
            vp.ReleaseDate.Year = this.MovieYear;
            vp.AudienceRating = AudienceRating.G;
            vp.AudienceRatingUser = vp.AudienceRating;
            vp.CategoryAdd("Home Movies", 0);
            vp.Created = DateTime.Now;
            vp.DiscAspectRatio = AspectRatio.Digital;
            vp.VideoAspectRatio = AspectRatio.Digital;
            vp.Episode = 1;
            vp.RunningTime = 0;
            vp.Season = 0;
            vp.Series = vs.Guid;
            VMedium vm = new VMedium("","");
            vm.Title = this.SuggestedTitle;
            vm.TitleDisplay = vm.Title;
            vm.Guid = Guid.NewGuid();
            vm.Programs.Add(vp.Guid);

            VMediumBundle bundle = new VMediumBundle { Medium = vm, Programs = { vp }, Series = { vs } };
            IdentificationInformation info = new IdentificationInformation(bundle, null, "None");
            // The parameter fields are copied onto SourceInfo at this moment, so ImportInformation
            // sees the values shown on screen.
            this.SourceInfo.DeducedTitle = this.SuggestedTitle;
            this.SourceInfo.DeducedIsTV = (this.Type == MetadataType.TVShow);
            this.SourceInfo.DeducedMovieYear = this.MovieYear;
            this.SourceInfo.DeducedTVSeason = this.TVSeason;
            this.SourceInfo.DeducedTVEpisode_First = this.TVEpisode_First;
            this.SourceInfo.DeducedTVEpisode_Last = this.TVEpisode_Last;
            this.ImportInfo = new ImportInformation(this.SourceInfo, info, null);
            GotoStep(Step.VerifyMetadata);
        }
        /// <summary>
        /// Shows the busy overlay until a completion handler changes step. Only one search runs at
        /// a time because _fetcher is non-null until a completion handler clears it.
        /// </summary>
        private void btnSearch_Next_Click(object sender, RoutedEventArgs e)
        {
            if (this._fetcher != null)
                return;
            Busy(true);
            switch (this.Type)
            {
                case MetadataType.Movie:
                    this.Movies.Clear();
                    this.btnMovie_Select.IsEnabled = false;
                    this.txtbMovie_Count.Text = L("Searching...");
                    this._fetcher = new Fetcher_SearchMovies_TheMovieDBorg();
                    ((Fetcher_SearchMovies_TheMovieDBorg)this._fetcher).OnComplete += (sender2, results, time, cancelled, error) =>
                        {
                            // Cleared first, so a search that failed or returned results can be
                            // followed by another one.
                            this._fetcher = null;
                            // A search is cancelled only when the dialog closes. A failed one is
                            // shown and goes back to the parameters.
                            if (cancelled)
                                return;
                            if (error != null)
                            {
                                MessageBox.Show(error.Message, L("Metadata Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                                GotoStep(Step.Parameters);
                                return;
                            }
                            foreach (SearchMovies_Entry sme in results)
                            {
                                this.Movies.Add(sme);
                            }
                            // The count text uses a separate key for one result. Any other count,
                            // zero included, goes through the format key, e.g. "0 movies found".
                            if (this.Movies.Count == 1)
                                this.txtbMovie_Count.Text = L("One movie found");
                            else
                                this.txtbMovie_Count.Text = String.Format(L("{0} movies found"), this.Movies.Count);
                            GotoStep(Step.SelectMovie);
                        };
                    ((Fetcher_SearchMovies_TheMovieDBorg)this._fetcher).Start(this.Tool, SuggestedTitle, MovieYear, SuggestedTitle.Equals(this._lastSearchedFor, StringComparison.OrdinalIgnoreCase));
                    break;
                case MetadataType.TVShow:
                    this.TVShows.Clear();
                    this.btnTVShow_Select.IsEnabled = false;
                    this.txtbTVShow_Count.Text = L("Searching...");
                    this._fetcher = new Fetcher_SearchTVShows_TheMovieDBorg();
                    ((Fetcher_SearchTVShows_TheMovieDBorg)this._fetcher).OnComplete += (sender2, results, time, cancelled, error) =>
                        {
                            this._fetcher = null;
                            if (cancelled)
                                return;
                            if (error != null)
                            {
                                MessageBox.Show(error.Message, L("Metadata Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                                GotoStep(Step.Parameters);
                                return;
                            }
                            foreach (SearchTVShows_Entry se in results)
                            {
                                this.TVShows.Add(se);
                            }
                            if (this.TVShows.Count == 1)
                                this.txtbTVShow_Count.Text = L("One TV show found");
                            else
                                this.txtbTVShow_Count.Text = String.Format(L("{0} TV shows found"), this.TVShows.Count);
                            GotoStep(Step.SelectTVShow);
                        };
                    ((Fetcher_SearchTVShows_TheMovieDBorg)this._fetcher).Start(this.Tool, SuggestedTitle, 0, SuggestedTitle.Equals(this._lastSearchedFor, StringComparison.OrdinalIgnoreCase));
                    break;
            }
            // Updated as soon as the search starts, not when it completes, so a failed search
            // still counts as the previous title.
            this._lastSearchedFor = this.SuggestedTitle;
        }
        #endregion

        #region Step 3/4 - Select Metadata
        private void lvMovie_Items_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Reuses the Select handler with null arguments. It returns quietly when nothing is
            // selected.
            this.btnMovie_Select_Click(sender, null);
        }
        private void lvMovie_Items_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.btnMovie_Select.IsEnabled = (this.lvMovie_Items.SelectedIndex > -1);
        }
        /// <summary>
        /// Dropping ImportInfo here means the verify panel never shows results from an earlier
        /// selection.
        /// </summary>
        private void btnMovie_Prev_Click(object sender, RoutedEventArgs e)
        {
            this.CancelSearch();
            this.ImportInfo = null;
            GotoStep(Step.Parameters);
        }
        /// <summary>
        /// The selected index can be used on Movies because the list view's ItemsSource is that
        /// collection. This fetcher is local and not kept in _fetcher, so CancelSearch and
        /// Window_Closed do not reach it.
        /// </summary>
        private void btnMovie_Select_Click(object sender, RoutedEventArgs e)
        {
            SearchMovies_Entry sme = null;
            if (this.lvMovie_Items.SelectedIndex > -1 && this.lvMovie_Items.SelectedIndex < this.Movies.Count)
                sme = this.Movies[this.lvMovie_Items.SelectedIndex];
            if (sme == null)
                return;

            Fetcher_IdentificationInformation_TheMovieDBorg fetcher = new Fetcher_IdentificationInformation_TheMovieDBorg();
            fetcher.OnComplete += (sender2, result, time, cancelled, error) =>
                {
                    // Cancelled or failed lookups return to the result list so another entry can
                    // be chosen. A null result or missing SourceInfo returns without changing
                    // step.
                    if (cancelled)
                    {
                        GotoStep(Step.SelectMovie);
                        return;
                    }
                    if (error != null)
                    {
                        MessageBox.Show(error.Message, L("Metadata Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                        GotoStep(Step.SelectMovie);
                        return;
                    }
                    
                    if (result == null)
                        return;
                    if (this.SourceInfo == null)
                    {
                        Console.WriteLine("They selected a Movie, but the SourceInfo is null!!!");
                        return;
                    }
                    this.SourceInfo.DeducedTitle = this.SuggestedTitle;
                    this.SourceInfo.DeducedIsTV = (this.Type == MetadataType.TVShow);
                    this.SourceInfo.DeducedMovieYear = this.MovieYear;
                    this.SourceInfo.DeducedTVSeason = this.TVSeason;
                    this.SourceInfo.DeducedTVEpisode_First = this.TVEpisode_First;
                    this.SourceInfo.DeducedTVEpisode_Last = this.TVEpisode_Last;
                    this.ImportInfo = new ImportInformation(this.SourceInfo, result, null);
                    GotoStep(Step.VerifyMetadata);
                };
            fetcher.Start(this.Tool, sme.Id);
            Busy(true);
        }

        private void lvTVShow_Items_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.btnTVShow_Select_Click(sender, null);
        }
        private void lvTVShow_Items_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.btnTVShow_Select.IsEnabled = (this.lvTVShow_Items.SelectedIndex > -1);
        }
        private void btnTVShow_Prev_Click(object sender, RoutedEventArgs e)
        {
            this.CancelSearch();
            this.ImportInfo = null;
            GotoStep(Step.Parameters);
        }
        /// <summary>
        /// Unlike the movie lookup, this passes the season and episode range. TVEpisode_Last is 0
        /// when its box is empty or does not parse.
        /// </summary>
        private void btnTVShow_Select_Click(object sender, RoutedEventArgs e)
        {
            SearchTVShows_Entry sse = null;
            if (this.lvTVShow_Items.SelectedIndex > -1 && this.lvTVShow_Items.SelectedIndex < this.TVShows.Count)
                sse = this.TVShows[this.lvTVShow_Items.SelectedIndex];
            if (sse == null)
                return;

            Fetcher_IdentificationInformation_TheMovieDBorg fetcher = new Fetcher_IdentificationInformation_TheMovieDBorg();
            fetcher.OnComplete += (sender2, result, time, cancelled, error) =>
            {
                if (cancelled)
                {
                    GotoStep(Step.SelectTVShow);
                    return;
                }
                if (error != null)
                {
                    MessageBox.Show(error.Message, L("Metadata Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                    GotoStep(Step.SelectTVShow);
                    return;
                }

                if (result == null)
                    return;
                if (this.SourceInfo == null)
                {
                    Console.WriteLine("They selected a TV Show, but the SourceInfo is null!!!");
                    return;
                }
                this.SourceInfo.DeducedTitle = this.SuggestedTitle;
                this.SourceInfo.DeducedIsTV = (this.Type == MetadataType.TVShow);
                this.SourceInfo.DeducedMovieYear = this.MovieYear;
                this.SourceInfo.DeducedTVSeason = this.TVSeason;
                this.SourceInfo.DeducedTVEpisode_First = this.TVEpisode_First;
                this.SourceInfo.DeducedTVEpisode_Last = this.TVEpisode_Last;
                this.ImportInfo = new ImportInformation(this.SourceInfo, result, null);
                GotoStep(Step.VerifyMetadata);
            };
            fetcher.Start(this.Tool, sse.Id, this.TVSeason, this.TVEpisode_First, this.TVEpisode_Last);
            Busy(true);
        }

        /// <summary>
        /// Returns to the step that led here, SelectMovie, SelectTVShow or Parameters, and keeps
        /// ImportInfo.
        /// </summary>
        private void btnVM_Back_Click(object sender, RoutedEventArgs e)
        {
            GotoStep(this._previousStep);
        }
        /// <summary>
        /// Meant for the verify step, where ImportInfo has been built. The edited identification
        /// replaces the old one inside the same ImportInfo. The setter does not run, so the
        /// notification is raised here to refresh the panel.
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            DlgEditVMedium dlg = new DlgEditVMedium(this.Core);
            dlg.Owner = this;
            if (dlg.Execute(this.ImportInfo.IdentificationInfo))
            {
                this.ImportInfo.IdentificationInfo = dlg.Info;
                this.NotifyOnPropertyChanged("ImportInfo");
            }
        }
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Closes the modal dialog with a true result, and Execute returns true. The caller
            // then reads ImportInfo.
            this.DialogResult = true;
        }
        #endregion
    }
}
