/*
 * A modal WPF dialog that loads video series from the media server and lets the user pick one.
 * Window_Loaded translates the window, sets up the grid columns, subscribes to cover-art arrivals
 * and calls Fetch. Fetch starts a ListVideoAgent, and the agent's OnComplete callback fills the
 * VSeries collection that the list shows. The VSeriesAgent property also acts as the in-progress
 * flag: it is non-null from Fetch until completion. Execute returns true only after OK is accepted
 * with a series selected, and the nested converter turns each row's ArtMD5 into a cached image
 * file URI.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;

using System.Windows.Threading;

using Alvotor.Utilities.Extensions;
using Alvotor.Utilities.Internationalization;
using Alvotor.WPF.Internationalization;
using Alvotor.Utilities.Observables;
using EltaTo.AMS.ClientTools;
using EltaTo.AMS.ClientTools.Agent.Video.Browser.List;

using EltaTo.Media;
using EltaTo.Media.Video;
using EltaTo.Storage;
using EltaTo.AMS.VideoImportUtility2.Core;




namespace EltaTo.AMS.VideoImportUtility2.UI.Video
{
    public partial class DlgSelectExistingSeries : Window, IInternationalizable
    {
        /// <summary>
        /// Leaves Core unset and lvItems without an ItemsSource; only the public constructor wires
        /// both.
        /// </summary>
        private DlgSelectExistingSeries()
        {
            InitializeComponent();
        }

        public DlgSelectExistingSeries(ImporterCore core)
        {
            InitializeComponent();

            Core = core;
            // The list is bound once to this collection instance, which is only cleared and
            // refilled and never replaced, so the binding stays valid.
            lvItems.ItemsSource = VSeries;
        }

        #region Column Configuration Methods

        private void ListView_ConfigureGridView()
        {
            #region Covert Art MD5 to file path (as absolute in list)
            // Columns are found by their translated header text, so this lookup only matches after
            // TranslateWindow has run; a column that isn't found is left unchanged.
            GridViewColumn gridViewColumn = Tools.ListViewTool.GetColumn(lvItems, L("Art"));
            if (gridViewColumn != null)
            {
                // Height and width are passed as 0 and forwarded unchanged to
                // CoverArtCache.GetFileInfo for every row.
                Binding binding = new Binding("ArtMD5")
                {
                    Converter = new ArtMD5ToUriConverter(Core.ServerAddress, Core.CoverArtCache, 0, 0),
                    Mode = BindingMode.OneWay
                };

                // The cell template is built in code so that the converter can hold the Core's
                // server address and cache.
                FrameworkElementFactory imageFactory = new FrameworkElementFactory(typeof(Image));
                imageFactory.SetBinding(Image.SourceProperty, binding);
                DataTemplate cellTemplate = new DataTemplate();
                cellTemplate.VisualTree = imageFactory;

                gridViewColumn.CellTemplate = cellTemplate;
            }
            #endregion

            #region Series Title
            gridViewColumn = Tools.ListViewTool.GetColumn(lvItems, L("Series Title"));
            if (gridViewColumn != null)
            {
                gridViewColumn.DisplayMemberBinding = new Binding("Title");
            }
            #endregion

            #region Description
            gridViewColumn = Tools.ListViewTool.GetColumn(lvItems, L("Description"));
            if (gridViewColumn != null)
            {
                gridViewColumn.DisplayMemberBinding = new Binding("Description");
            }
            #endregion
        }

        #endregion


        #region Internationalization Methods
        public string L(string key)
        {
            // Null or empty keys return an empty string without consulting the LanguageManager.
            if (key.IsNullOrReallyEmpty())
                return "";
            return LanguageManager.GetInstance().Lookup(key);
        }

        public List<string> InternationalizationKeys()
        {
            // The keys below are used only from code, in Fetch and its callback, so they are
            // appended to the ones found in the window's markup.
            List<string> keys = InternationalizationTool.WhatToTranslateInThisWindow(this);

            keys.Add("Searching Series...");
            keys.Add("Unable to communicate with media (storage) server.");
            keys.Add("Error");
            keys.Add("Media Server Problem");
            keys.Add("{0} series found.");

            return keys;
        }
        #endregion

        #region Public Properties
        public ImporterCore Core
        {
            get { return _core; }
            private set { _core = value; }
        }

        public ObservableCollectionEx<VSeries> VSeries
        {
            get { return _vseries; }
        }

        public VSeries Selected
        {
            get { return _selected; }
            private set { _selected = value; }
        }
        #endregion

        #region Public Methods

        public bool Execute()
        {
            bool? result = ShowDialog();
            // A null result, from closing the window without setting DialogResult, counts as
            // false.
            return (result.HasValue) && (result.Value == true);
        }
        #endregion 


        #region Private Methods
        #region UI Methods

        private void Busy(bool isBusy = true)
        {
            if (isBusy == true)
            {
                gridBusy.Visibility = System.Windows.Visibility.Visible;
                gridMain.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                gridBusy.Visibility = System.Windows.Visibility.Hidden;
                gridMain.Visibility = System.Windows.Visibility.Visible;
            }
        }
        #endregion

        #endregion

        #region Events - Window Management
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InternationalizationTool.TranslateWindow(this, LanguageManager.GetInstance());
            // When translation is off, the method returns here, so the columns are not configured,
            // no cover-art handler is added and nothing is fetched.
            if (LanguageManager.GetInstance().PerformTranslation == false)
            {
                return;
            }

            ListView_ConfigureGridView();
            // Art the cache downloads later redraws the list; unsubscribed in Window_Closed.
            Core.CoverArtCache.OnCoverArtAvailable += HandleCoverArtAvailable;

            Fetch();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Stops any running fetch before the handler is removed.
            Cancel();
            Core.CoverArtCache.OnCoverArtAvailable -= HandleCoverArtAvailable;
        }
        #endregion


        #region Events - UI Controls
        private void lvItems_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Reuses the OK path with a null event argument, which btnOK_Click never reads; a
            // double-click with no selection does nothing.
            btnOK_Click(sender, null);
        }


        private void lvItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, for example after VSeries.Clear, so
            // that case and any index past the end both set Selected to null.
            if ((lvItems.SelectedIndex >= 0) &&
                (lvItems.SelectedIndex < VSeries.Count))
            {
                Selected = VSeries[lvItems.SelectedIndex];
            }
            else
            {
                Selected = null;
            }

            btnOK.IsEnabled = (Selected != null);
        }

        private void btnReload_Click(object sender, RoutedEventArgs e)
        {
            Fetch();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
            // Setting DialogResult on a window opened with ShowDialog closes it, and Execute then
            // returns false.
            DialogResult = false;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (Selected == null)
                return;

            // Only reached with a selection, so a caller seeing Execute return true can read a
            // non-null Selected.
            DialogResult = true;
        }
        #endregion

        #region Public Properties
        public ListVideoAgent<VSeries> VSeriesAgent
        {
            get { return _vseriesAgent; }
            private set { _vseriesAgent = value; }
        }
        #endregion

        #region Private Methods
        private void Fetch()
        {
            // A fetch already in progress is not restarted; the Reload button is also disabled
            // until the callback runs.
            if (VSeriesAgent != null)
                return;
            // Without a server address nothing is fetched and the list keeps its current contents.
            if (Core.ServerAddress == null)
                return;

            VSeries.Clear();
            txtbCount.Text = L("Searching Series...");
            btnReload.IsEnabled = false;
            btnOK.IsEnabled = false;

            // The meaning of the constructor arguments is defined by ListVideoAgent; the agent is
            // stored so Cancel and the guard above can see it.
            VSeriesAgent = new ListVideoAgent<VSeries>(Core.ServerAddress, 100, true);
            VSeriesAgent.OnComplete +=
                delegate(object sender, List<VSeries> items, int total, bool cancelled,
                         Exception error, ListVideoAgent<VSeries>.PostFetchSelection postFetchSelection)
                {
                    // Clearing the agent first re-arms Fetch, so Reload works again whatever the
                    // outcome below.
                    VSeriesAgent = null;
                    // The list is emptied on every outcome, so after a cancel or an error it stays
                    // empty and OK stays disabled.
                    VSeries.Clear();
                    btnReload.IsEnabled = true;

                    // On cancel, txtbCount keeps the "Searching Series..." text.
                    if (cancelled == true)
                        return;

                    if (error != null)
                    {
                        MessageBox.Show(L("Unable to communicate with media (storage) server.") + "\n\n" + 
                                        L("Error") + ": " + error.Message, 
                                        L("Media Server Problem"),
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Warning);                        
                    }
                    else
                    {
                        // Items are added one at a time; if three arrive, the count line reads "3
                        // series found." through the translated format string.
                        foreach (EltaTo.Media.Video.VSeries series in items)
                            VSeries.Add(series);

                        txtbCount.Text = string.Format(L("{0} series found."), VSeries.Count);
                    }
                };

            /// WE GET ALL, DON'T TOUCH ANYTHING IN THIS SENSE
            VSeriesAgent.Start(walkList_setMinAge: true
                               );
        }

        /// <summary>
        /// Does nothing when no fetch is running, so it is harmless from both Close and Cancel.
        /// </summary>
        private void Cancel()
        {
            if (VSeriesAgent != null)
                VSeriesAgent.Cancel();
        }

        private void HandleCoverArtAvailable(object sender, string md5, MediaKind kind,
                                             int height, int width, FileInfo location)
        {
            // Dispatcher.Invoke runs the reset on the dialog's thread and blocks the cache's
            // calling thread until it finishes; the reset lets rows rebind so the converter can
            // find newly cached art.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => VSeries.TriggerReset()));
        }
        #endregion

        #region Nested Types
        /// <summary>
        /// One-way converter from an ArtMD5 string to an image source, holding its server address,
        /// cache and size settings for the column's lifetime.
        /// </summary>
        public class ArtMD5ToUriConverter : IValueConverter
        {
            #region Constructor
            public ArtMD5ToUriConverter(AMSServerAddress amsServerAddress, CoverArtCache coverArtCache, int height, int width)
            {
                _amsServerAddress = amsServerAddress;
                _coverArtCache = coverArtCache;
                _height = height;
                _width = width;
            }
            #endregion

            #region Properties
            public CoverArtCache CoverArtCache
            {
                get { return _coverArtCache; }
            }

            public AMSServerAddress AmsServerAddress
            {
                get { return _amsServerAddress; }
            }

            public int Height
            {
                get { return _height; }
            }

            public int Width
            {
                get { return _width; }
            }
            #endregion

            #region Methods
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Null and non-string values both convert to an empty string.
                if (value == null)
                {
                    return "";
                }
                else if (value is string == false)
                {
                    return "";
                }

                string md5 = (string)value;

                if ((AmsServerAddress != null) && (CoverArtCache != null))
                {
                    // Every lookup asks for MediaKind.Movie with the stored size and a false final
                    // flag; a null result means the art is not cached locally.
                    FileInfo fi = CoverArtCache.GetFileInfo(AmsServerAddress, md5, MediaKind.Movie, Height, Width, false);

                    if (fi != null)
                    {
                        // The absolute path of the cached file becomes the image URI.
                        return new Uri(fi.FullName);
                    }
                }

                // When there is no server address, no cache or no cached file, the raw MD5 string
                // is returned as the source.
                return md5;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // The column binding is OneWay, so converting back is never needed.
                throw new NotSupportedException();
            }
            #endregion

            #region Private Fields
            private CoverArtCache _coverArtCache;
            private AMSServerAddress _amsServerAddress;
            private int _height;
            private int _width;
            #endregion
        }
        #endregion


        #region Private Fields
        private ImporterCore _core;

        /// <summary>
        /// Created once with the dialog; its instance is the list's ItemsSource for the dialog's
        /// whole life.
        /// </summary>
        private ObservableCollectionEx<VSeries> _vseries = new ObservableCollectionEx<VSeries>();
        private EltaTo.Media.Video.VSeries _selected;
        /// <summary>
        /// Non-null only while a fetch is running; Fetch and Cancel both test it.
        /// </summary>
        private ListVideoAgent<VSeries> _vseriesAgent;
        #endregion
    }
}
