/*
 * A modal WPF dialog that searches TheMovieDB for a movie or TV show and returns identification
 * information for the entry the user picks. Execute fills the search fields from deduced source
 * data and shows the window. GotoStep moves the window between the parameter panel and the movie
 * or TV result lists, and Busy shows a busy panel in place of the main grid while a request runs.
 * Next starts a search fetcher kept in _fetcher; its completion callback fills the Movies or
 * TVShows collection that the list views are bound to. Picking an entry starts an identification
 * fetch, whose result is stored in Info before DialogResult is set to true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Alvotor.MetadataServices.Generic;
using Alvotor.MetadataServices.TheMovieDB.org;
using Alvotor.Utilities.Extensions;
using Alvotor.Utilities.Internationalization;
using Alvotor.Utilities.MediaIDServices.DeductionTools;
using Alvotor.WPF.Internationalization;
using EltaTo.AMS.ClientTools.Agent.Video.Import;
using EltaTo.AMS.VideoImportUtility2.Fetchers;
using EltaTo.AMS.VideoImportUtility2.UI.Tools;

namespace EltaTo.AMS.VideoImportUtility2.UI.Video
{
    /// <summary>
    /// Interaction logic for DlgSearchMetadata.xaml
    /// </summary>
    public partial class DlgSearchMetadata : Window, IInternationalizable
    {
        #region Variables

        /// <summary>
        /// The three panels the dialog can show. GotoStep switches between them and records the
        /// current one in _currentStep.
        /// </summary>
        private enum Step
        {
            Parameters,
            SelectMovie,
            SelectTVShow
        }

        private TheMovieDBTool _tool = null;

        /// <summary>
        /// These collections are set as ItemsSource in the public constructor, so adding to them or
        /// clearing them updates the lists directly.
        /// </summary>
        private ObservableCollection<SearchMovies_Entry> _movies = new ObservableCollection<SearchMovies_Entry>();
        private ObservableCollection<SearchTVShows_Entry> _tvShows = new ObservableCollection<SearchTVShows_Entry>();

        private IdentificationInformation _info = null;

        /// <summary>
        /// Holds the running search fetcher, either the movie type or the TV type, or null when no
        /// search is running. btnNext_Click will not start a new search while it is non-null, and
        /// each completion callback resets it to null.
        /// </summary>
        object _fetcher = null;

        private Step _currentStep = Step.Parameters;
        /// <summary>
        /// The title of the previous search. It lets the next search pass true as its last argument
        /// when the same title is searched again, ignoring case.
        /// </summary>
        private string _lastSearchedFor = "";

        #endregion

        #region Constructor

        /// <summary>
        /// Only builds the XAML tree. The public constructor chains to it and supplies the tool and
        /// the list bindings.
        /// </summary>
        private DlgSearchMetadata()
        {
            InitializeComponent();
        }

        public DlgSearchMetadata(TheMovieDBTool tool)
            : this()
        {
            Tool = tool;

            lvMovie_Items.ItemsSource = Movies;
            lvTVShow_Items.ItemsSource = TVShows;
        }

        /// <summary>
        /// Columns are found by their translated header text, so each lookup uses the same L key as
        /// the XAML header. If no header matches, that column is left unchanged. Each Art column
        /// gets an Image cell bound to ArtUrl, and the other columns get plain member bindings.
        /// </summary>
        private void ListView_ConfigureGridView()
        {
            GridViewColumn col;

            col = ListViewTool.GetColumn(lvMovie_Items, L("Art"));
            if (col != null)
            {
                Binding b = new Binding("ArtUrl");
                
                FrameworkElementFactory s = new FrameworkElementFactory(typeof(Image));
                s.SetBinding(Image.SourceProperty, b);
                
                DataTemplate t = new DataTemplate();
                t.VisualTree = s;

                col.CellTemplate = t;
            }

            col = ListViewTool.GetColumn(lvMovie_Items, L("Movie Title"));
            if (col != null)
            {
                col.DisplayMemberBinding = new Binding("Title");
            }

            col = ListViewTool.GetColumn(lvMovie_Items, L("Release Date"));
            if (col != null)
            {
                col.DisplayMemberBinding = new Binding("Date_Released");
            }

            col = ListViewTool.GetColumn(lvMovie_Items, L("Adult"));
            if (col != null)
            {
                col.DisplayMemberBinding = new Binding("Adult");
            }

            col = ListViewTool.GetColumn(lvMovie_Items, L("Source"));
            if (col != null)
            {
                col.DisplayMemberBinding = new Binding("Source_AsString");
            }


            // Same setup as the movie list above, but bound to the TV entry's properties (Name,
            // Date_FirstAired, CountryOfOrigin).
            col = ListViewTool.GetColumn(lvTVShow_Items, L("Art"));
            if (col != null)
            {
                Binding b = new Binding("ArtUrl");
                
                FrameworkElementFactory s = new FrameworkElementFactory(typeof(Image));
                s.SetBinding(Image.SourceProperty, b);
                
                DataTemplate t = new DataTemplate();
                t.VisualTree = s;

                col.CellTemplate = t;
            }

            col = ListViewTool.GetColumn(lvTVShow_Items, L("Show Title"));
            if (col != null)
            {
                col.DisplayMemberBinding = new Binding("Name");
            }

            col = ListViewTool.GetColumn(lvTVShow_Items, L("First Air Date"));
            if (col != null)
            {
                col.DisplayMemberBinding = new Binding("Date_FirstAired");
            }

            col = ListViewTool.GetColumn(lvTVShow_Items, L("Country"));
            if (col != null)
            {
                col.DisplayMemberBinding = new Binding("CountryOfOrigin");
            }

            col = ListViewTool.GetColumn(lvTVShow_Items, L("Source"));
            if (col != null)
            {
                col.DisplayMemberBinding = new Binding("Source_AsString");
            }
        }
        #endregion

        #region Internationalization

        public string L(string key)
        {
            // A key that IsNullOrReallyEmpty rejects returns an empty string without consulting
            // the language manager.
            if (key.IsNullOrReallyEmpty()) return "";

            return LanguageManager.GetInstance().Lookup(key);
        }

        /// <summary>
        /// Lists the keys the window's own controls need, plus the strings that are only set from
        /// code (captions, counts, the error title) and so cannot be found by scanning the window.
        /// </summary>
        public List<string> InternationalizationKeys()
        {
            List<string> k = InternationalizationTool.WhatToTranslateInThisWindow(this);

            k.Add("Search for...");
            k.Add("Search for Movie");
            k.Add("Search for TV Show");
            k.Add("Searching...");
            k.Add("One movie found");
            k.Add("{0} movies found");
            k.Add("One TV show found");
            k.Add("{0} TV shows found");
            k.Add("Metadata Error");

            return k;
        }
        #endregion

        #region Property

        protected TheMovieDBTool Tool
        {
            get { return _tool; }
            private set { _tool = value; }
        }

        /// <summary>
        /// Hides Window.Title so that callers get the trimmed search text. GotoStep writes the
        /// caption through base.Title.
        /// </summary>
        public new string Title
        {
            get { return txtTitle.Text.Trim(); }
        }

        public bool TypeSelected
        {
            // Both options can be unchecked, so this is checked before Type is trusted. Type
            // itself reports Movie whenever the TV option is not checked.
            get { return optMovie.IsChecked.GetValueOrDefault() || optTVShow.IsChecked.GetValueOrDefault(); }
        }
        public MetadataType Type
        {
            get
            {
                return (optTVShow.IsChecked.GetValueOrDefault()) ? MetadataType.TVShow : MetadataType.Movie;
            }
        }
        public int MovieYear
        {
            // ToIntDef is given 0 as its default, and 0 is treated as "not given" elsewhere. For
            // example, CheckNext rejects a TV search whose season is 0.
            get { return txtMovieYear.Text.ToIntDef(0); }
        }
        public int TVSeason
        {
            get { return txtTVSeason.Text.ToIntDef(0); }
        }
        public int TVEpisode_First
        {
            get { return txtTVEpisode_First.Text.ToIntDef(0); }
        }
        public int TVEpisode_Last
        {
            get { return txtTVEpisode_Last.Text.ToIntDef(0); }
        }

        public ObservableCollection<SearchMovies_Entry> Movies
        {
            get { return _movies; }
        }
        public ObservableCollection<SearchTVShows_Entry> TVShows
        {
            get { return _tvShows; }
        }

        public IdentificationInformation Info
        {
            get { return _info; }
            private set { _info = value; }
        }
        #endregion

        #region Public method

        /// <summary>
        /// Returns false at once for null input. Otherwise it returns true only when the dialog
        /// ends with DialogResult true, which happens only after Info has been set, so the caller
        /// can read Info whenever this returns true.
        /// </summary>
        public bool Execute(SourceInformation sourceInfo)
        {
            if (sourceInfo == null) return false;

            txtTitle.Text = sourceInfo.DeducedTitle;

            optMovie.IsChecked = !sourceInfo.DeducedIsTV;
            txtMovieYear.Text = "";
            // Deduced numbers are written only when positive. Otherwise the field is cleared, so
            // values left over from an earlier use of the dialog do not carry over.
            if (sourceInfo.DeducedMovieYear > 0) txtMovieYear.Text = sourceInfo.DeducedMovieYear.ToString();

            optTVShow.IsChecked = sourceInfo.DeducedIsTV;
            txtTVSeason.Text = "";
            if (sourceInfo.DeducedTVSeason > 0) txtTVSeason.Text = sourceInfo.DeducedTVSeason.ToString();

            txtTVEpisode_First.Text = "";
            if (sourceInfo.DeducedTVEpisode_First > 0) txtTVEpisode_First.Text = sourceInfo.DeducedTVEpisode_First.ToString();

            txtTVEpisode_Last.Text = "";
            if (sourceInfo.DeducedTVEpisode_Last > 0) txtTVEpisode_Last.Text = sourceInfo.DeducedTVEpisode_Last.ToString();

            bool? ret = this.ShowDialog();

            return ret.HasValue && ret.Value;
        }
        #endregion

        #region Private method

        /// <summary>
        /// Only the search fetcher held in _fetcher is cancelled here. The identification fetchers
        /// in the select handlers are held only in local variables.
        /// </summary>
        private void CancelSearch()
        {
            if (_fetcher != null)
            {
                if (_fetcher is Fetcher_SearchMovies_TheMovieDBorg) ((Fetcher_SearchMovies_TheMovieDBorg)_fetcher).Cancel();
                if (_fetcher is Fetcher_SearchTVShows_TheMovieDBorg) ((Fetcher_SearchTVShows_TheMovieDBorg)_fetcher).Cancel();
            }
        }
        /// <summary>
        /// Each step shows exactly one of the three grids and sets the caption and focus. It always
        /// ends with Busy(false), so it also closes the busy panel that btnNext_Click and the
        /// select handlers open.
        /// </summary>
        private void GotoStep(Step step)
        {
            switch (step)
            {
                case Step.Parameters:
                    base.Title = L("Search for...");
                    gridSearch.Visibility = Visibility.Visible;
                    gridResults_Movie.Visibility = Visibility.Hidden;
                    gridResults_TVShow.Visibility = Visibility.Hidden;
                    txtTitle.Focus();
                    break;
                case Step.SelectMovie:
                    base.Title = L("Search for Movie");
                    gridSearch.Visibility = Visibility.Hidden;
                    gridResults_Movie.Visibility = Visibility.Visible;
                    gridResults_TVShow.Visibility = Visibility.Hidden;
                    lvMovie_Items.Focus();
                    // Selecting the only result raises SelectionChanged, which enables the Select
                    // button. The user can then confirm at once.
                    if (lvMovie_Items.Items.Count == 1) lvMovie_Items.SelectedIndex = 0;
                    break;
                case Step.SelectTVShow:
                    base.Title = L("Search for TV Show");
                    gridSearch.Visibility = Visibility.Hidden;
                    gridResults_Movie.Visibility = Visibility.Hidden;
                    gridResults_TVShow.Visibility = Visibility.Visible;
                    lvTVShow_Items.Focus();
                    if (lvTVShow_Items.Items.Count == 1) lvTVShow_Items.SelectedIndex = 0;
                    break;
            }

            _currentStep = step;

            Busy(false);
        }
        /// <summary>
        /// Called with no argument, it shows the busy panel. The busy panel and the main grid are
        /// never shown together.
        /// </summary>
        private void Busy(bool isBusy = true)
        {
            if (isBusy)
            {
                gridBusy.Visibility = Visibility.Visible;
                gridMain.Visibility = Visibility.Hidden;
            }
            else
            {
                gridBusy.Visibility = Visibility.Hidden;
                gridMain.Visibility = Visibility.Visible;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Apply internationalization			        
            this.TranslateWindow(LanguageManager.GetInstance());

            // When the language manager's PerformTranslation flag is false, the method returns
            // here, so ListView_ConfigureGridView and GotoStep(Step.Parameters) do not run.
            if (!LanguageManager.GetInstance().PerformTranslation) return;

            ListView_ConfigureGridView();

            GotoStep(Step.Parameters);
        }

        /// <summary>
        /// Cancelling here lets a pending search report cancelled, so its callback returns without
        /// touching the closed window.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            CancelSearch();
        }

        /// <summary>
        /// Next is enabled only when there is a non-empty title and a chosen type. A TV search also
        /// needs a season and a first episode, while the last episode is optional. For example,
        /// "Friends", TV, season 2, first episode 0 leaves Next disabled, and setting the first
        /// episode to 1 enables it.
        /// </summary>
        private void CheckNext()
        {
            // Check TV SHow case
            bool tvcheck = TypeSelected && Type == MetadataType.TVShow && TVSeason > 0 && TVEpisode_First > 0;
            bool movcheck = TypeSelected && Type == MetadataType.Movie;

            btnNext.IsEnabled = !Title.IsNullOrReallyEmpty() && (tvcheck || movcheck);
        }

        private void txtTitle_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                // Ctrl+Enter re-deduces everything from the title text, such as a pasted file
                // name. Plain Enter is left to normal handling.
                if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                {
                    // Deduce from title
                    string title = "";
                    bool isTV = false;
                    int year = 0;
                    int season = 0;
                    int episodeFirst = 0;
                    int episodeLast = 0;

                    DeductionTool_ForFiles.Deduce_FromFileName(txtTitle.Text, out title, out isTV, out year, out season, out episodeFirst, out episodeLast);

                    // Only positive deduced values overwrite the number fields, so a value the
                    // user typed earlier stays when the deduction finds nothing for that field.
                    txtTitle.Text = title;
                    optMovie.IsChecked = !isTV;
                    if (year > 0) txtMovieYear.Text = year.ToString();
                    optTVShow.IsChecked = isTV;
                    if (season > 0) txtTVSeason.Text = season.ToString();
                    if (episodeFirst > 0) txtTVEpisode_First.Text = episodeFirst.ToString();
                    if (episodeLast > 0) txtTVEpisode_Last.Text = episodeLast.ToString();

                    CheckNext();

                    e.Handled = true;
                }
            }
        }

        private void guiParameter_Checked(object sender, RoutedEventArgs e)
        {
            CheckNext();
        }
        /// <summary>
        /// Typing into a type-specific field selects the matching type. For example, entering a
        /// year switches to Movie, and entering a season switches to TV.
        /// </summary>
        private void guiParameter_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender == txtMovieYear) optMovie.IsChecked = true;

            if (sender == txtTVSeason) optTVShow.IsChecked = true;
            if (sender == txtTVEpisode_First) optTVShow.IsChecked = true;
            if (sender == txtTVEpisode_Last) optTVShow.IsChecked = true;

            CheckNext();
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CancelSearch();
            this.DialogResult = false;
        }
        /// <summary>
        /// This guard prevents a second search from starting while one is still pending, for
        /// example after a double click on Next.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (_fetcher != null) return;

            Busy();

            switch (Type)
            {
                case MetadataType.Movie:
                    {
                        // Results from an earlier search are cleared, and Select is disabled until
                        // a row is selected in the new results.
                        Movies.Clear();
                        btnMovie_Select.IsEnabled = false;
                        txtbMovie_Count.Text = L("Searching...");

                        _fetcher = new Fetcher_SearchMovies_TheMovieDBorg();
                        ((Fetcher_SearchMovies_TheMovieDBorg)_fetcher).OnComplete += delegate(object sender2, List<SearchMovies_Entry> results, TimeSpan time, bool cancelled, Exception error)
                        {
                            // This is cleared first so that Next can start a new search on every
                            // path out of this callback, including errors.
                            _fetcher = null;

                            // A search is cancelled only when the dialog closes. A failed one is
                            // shown and goes back to the parameters.
                            if (cancelled) return;
                            if (error != null)
                            {
                                MessageBox.Show(error.Message, L("Metadata Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                                GotoStep(Step.Parameters);
                                return;
                            }

                            foreach (SearchMovies_Entry r in results)
                                Movies.Add(r);

                            if (Movies.Count == 1)
                                txtbMovie_Count.Text = L("One movie found");
                            else
                                txtbMovie_Count.Text = string.Format(L("{0} movies found"), Movies.Count);

                            GotoStep(Step.SelectMovie);
                        };
                        ((Fetcher_SearchMovies_TheMovieDBorg)_fetcher).Start(Tool, Title, MovieYear, Title.Equals(_lastSearchedFor, StringComparison.OrdinalIgnoreCase));
                    }
                    break;
                case MetadataType.TVShow:
                    {
                        TVShows.Clear();
                        btnTVShow_Select.IsEnabled = false;
                        txtbTVShow_Count.Text = L("Searching...");

                        _fetcher = new Fetcher_SearchTVShows_TheMovieDBorg();
                        ((Fetcher_SearchTVShows_TheMovieDBorg)_fetcher).OnComplete += delegate(object sender2, List<SearchTVShows_Entry> results, TimeSpan time, bool cancelled, Exception error)
                        {
                            _fetcher = null;

                            // Same handling as the movie search: a cancelled search does nothing,
                            // and an error is shown and the dialog returns to the parameters.
                            if (cancelled) return;
                            if (error != null)
                            {
                                MessageBox.Show(error.Message, L("Metadata Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                                GotoStep(Step.Parameters);
                                return;
                            }

                            foreach (SearchTVShows_Entry r in results)
                                TVShows.Add(r);

                            if (TVShows.Count == 1)
                                txtbTVShow_Count.Text = L("One TV show found");
                            else
                                txtbTVShow_Count.Text = string.Format(L("{0} TV shows found"), TVShows.Count);

                            GotoStep(Step.SelectTVShow);
                        };
                        ((Fetcher_SearchTVShows_TheMovieDBorg)_fetcher).Start(Tool, Title, 0, Title.Equals(_lastSearchedFor, StringComparison.OrdinalIgnoreCase));
                    }
                    break;
            }

            // This is recorded after the fetcher has started, so the comparison above always uses
            // the title from the previous search.
            _lastSearchedFor = Title;
        }

        private void lvMovie_Items_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A null event argument is passed because the select handler does not read its
            // arguments.
            btnMovie_Select_Click(sender, null);
        }
        private void lvMovie_Items_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnMovie_Select.IsEnabled = lvMovie_Items.SelectedIndex > -1;
        }
        private void btnMovie_Prev_Click(object sender, RoutedEventArgs e)
        {
            // Going back clears Info, so a caller never sees a result from an abandoned selection.
            CancelSearch();

            Info = null;
            GotoStep(Step.Parameters);
        }
        private void btnMovie_Select_Click(object sender, RoutedEventArgs e)
        {
            SearchMovies_Entry sme = null;

            // The index is checked against Movies as well as the list, so an empty or changed list
            // gives no entry and nothing happens.
            if (lvMovie_Items.SelectedIndex >= 0 && lvMovie_Items.SelectedIndex < Movies.Count) sme = Movies[lvMovie_Items.SelectedIndex];
            if (sme == null) return;

            Fetcher_IdentificationInformation_TheMovieDBorg fetcher_info = new Fetcher_IdentificationInformation_TheMovieDBorg();
            fetcher_info.OnComplete += delegate(object sender2, IdentificationInformation result, TimeSpan time, bool cancelled, Exception error)
            {
                // A cancelled or failed identification returns to the movie list with the earlier
                // results still there, so the user can pick again.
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
                // When the fetch returns no result and no error, the handler returns without
                // changing the step.
                if (result == null) return;

                Info = result;
                // Info is set before DialogResult, because setting DialogResult closes the window
                // and makes Execute return.
                DialogResult = true;
            };

            fetcher_info.Start(Tool, sme.Id);
            // The busy panel is shown after the fetch starts. GotoStep hides it again on cancel or
            // error, and a successful result closes the dialog.
            Busy();
        }

        private void lvTVShow_Items_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            btnTVShow_Select_Click(sender, null);
        }
        private void lvTVShow_Items_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnTVShow_Select.IsEnabled = lvTVShow_Items.SelectedIndex > -1;
        }
        private void btnTVShow_Prev_Click(object sender, RoutedEventArgs e)
        {
            CancelSearch();

            Info = null;
            GotoStep(Step.Parameters);
        }
        private void btnTVShow_Select_Click(object sender, RoutedEventArgs e)
        {
            SearchTVShows_Entry ste = null;

            // This mirrors the movie selection. The index must fall inside TVShows, otherwise the
            // handler does nothing.
            if (lvTVShow_Items.SelectedIndex >= 0 && lvTVShow_Items.SelectedIndex < TVShows.Count) ste = TVShows[lvTVShow_Items.SelectedIndex];
            if (ste == null) return;

            Fetcher_IdentificationInformation_TheMovieDBorg fetcher_info = new Fetcher_IdentificationInformation_TheMovieDBorg();
            fetcher_info.OnComplete += delegate(object sender2, IdentificationInformation result, TimeSpan time, bool cancelled, Exception error)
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
                if (result == null) return;

                Info = result;
                DialogResult = true;
            };

            // Unlike the movie case, this fetch also takes the season and the episode range from
            // the parameter fields. The last episode can be 0 when it was left empty.
            fetcher_info.Start(Tool, ste.Id, TVSeason, TVEpisode_First, TVEpisode_Last);
            Busy();
        }
        #endregion
    }
}
