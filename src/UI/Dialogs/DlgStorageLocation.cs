/*
 * Lets the user choose where imported media are stored: the first location the media server
 * offers, another offered location, or a folder of their own. Execute records the server address,
 * media size and configuration, then either shows a no-server warning panel or starts a
 * StorageAgent query. The agent's OnLocationsSelected result goes through the Locations setter,
 * which fills the choices, and OnComplete restores the controls. OK resolves the choice to a path,
 * authenticates it and proves it writable with a test file; assigning LocationPath then closes the
 * dialog with true. _storageAgent is set while a query runs, and Initializing keeps CheckOK idle
 * during construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using Alvotor.Utilities.Internationalization;
using Alvotor.Utilities.Extensions;
using Alvotor.WPF.Internationalization;
using EltaTo.AMS.ClientTools;
using EltaTo.AMS.ClientTools.Agent.Storage;
using EltaTo.Storage;

namespace EltaTo.AMS.VideoImportUtility2.UI.Dialogs
{
    public partial class DlgStorageLocation : IInternationalizable
    {
        #region Constructors

        public DlgStorageLocation()
        {
            InitializeComponent();
            Initializing = false;
        }

        #endregion

        #region Internationalization

        public string L(string key)
        {
            if (key.IsNullOrReallyEmpty())
            {
                return "";
            }

            return LanguageManager.GetInstance().Lookup(key);
        }

        /// <summary>
        /// Lists the window's own texts plus the strings this code passes to L at run time, so they
        /// can be gathered for translation.
        /// </summary>
        public List<string> InternationalizationKeys()
        {
            var keys = this.WhatToTranslateInThisWindow();
            keys.Add("Please select where to store the media.");
            keys.Add("Please wait while assessing storage options...");
            keys.Add("Please select where to store the media.");
            keys.Add("Please select a folder to store the media in.");
            keys.Add("The Media Server has not been found.");
            keys.Add("This may be because it is off, or not available on the network.");
            keys.Add("To re-assess the local server availability, restart the import from the beginning.");

            keys.Add("Network Storage");
            keys.Add("Internal Storage");
            keys.Add("Error");
            keys.Add("Storage Location Error");
            keys.Add("This is a temporary file created by the Cybevan Media Server.");
            keys.Add("This is used only for testing by the server while running.");
            keys.Add("It may be safely deleted if the server is not running.");
            return keys;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Keeps CheckOK idle until the constructor has finished InitializeComponent.
        /// </summary>
        bool Initializing = true;
        string _locationPath = "";

        private Configuration _config;
        public Configuration Config
        {
            get { return _config; }
            private set { _config = value; }
        }

        private AMSServerAddress _amsServerAddress;
        public AMSServerAddress AmsServerAddress
        {
            get { return _amsServerAddress; }
            private set { _amsServerAddress = value; }
        }

        private long _mediaSizeInBytes;
        public long MediaSizeInBytes
        {
            get { return _mediaSizeInBytes; }
            private set { _mediaSizeInBytes = value; }
        }

        private List<StorageLocation> _locations;
        public List<StorageLocation> Locations
        {
            get { return _locations; }
            // Rebuilds the choice controls from the server's answer. Index 0 is the preferred
            // location, and every location is also added to lstSelect in list order with itself as
            // Tag; btnOK_Click relies on that order when it indexes Locations by the list
            // position. With null or no locations, only the user folder option remains, already
            // checked.
            private set
            {
                _locations = value;

                if (Locations != null && Locations.Count > 0)
                {
                    // Choosing from the list only makes sense when there is more than the
                    // preferred location to choose from.
                    optSelect.IsEnabled = Locations.Count > 1;

                    foreach (var location in Locations)
                    {
                        lstSelect.Items.Add(new ComboBoxItem()
                        { 
                            Content = StorageLocationDisplay(location),
                            Tag = location
                        });
                    }

                    lstSelect.SelectedIndex = 0;

                    optPreferred.IsEnabled = true;
                    // This is checked after the list selection, which checks optSelect through
                    // lstSelect_SelectionChanged. optPreferred_Checked then unchecks optSelect, so
                    // the preferred location ends up as the active choice.
                    optPreferred.IsChecked = true;
                    txtbPreferred.Text = StorageLocationDisplay(Locations[0]);
                    txtbPreferred.Tag = Locations[0];

                    optUser.IsEnabled = true;

                    btnUser.IsEnabled = true;
                }
                else
                {
                    optPreferred.IsEnabled = false;
                    txtbPreferred.Text = "";

                    optSelect.IsEnabled = false;
                    lstSelect.Items.Clear();

                    optUser.IsEnabled = true;
                    optUser.IsChecked = true;

                    btnUser.IsEnabled = true;
                }

                CheckOK();
            }
        }

        private StorageLocation _location;
        public StorageLocation Location
        {
            get { return _location; }
            private set { _location = value; }
        }

        public string LocationPath
        {
            get { return _locationPath; }
            // Any non-empty path closes the dialog with true, so this is assigned last, after
            // Location.
            private set
            {
                _locationPath = value;

                if (!String.IsNullOrEmpty(LocationPath))
                {
                    DialogResult = true;
                }
            }
        }

        /// <summary>
        /// Set while a location query is outstanding; GetStorageOptions and btnCancel_Click use it
        /// to tell whether one is running.
        /// </summary>
        StorageAgent _storageAgent;

        #endregion
        
        #region Execute

        /// <summary>
        /// Starts one location query. It returns early without a server address or while
        /// _storageAgent is set, so pressing Refresh repeatedly starts only one query.
        /// </summary>
        private void GetStorageOptions()
        {
            if (AmsServerAddress == null)
                return;

            if (_storageAgent != null)
                return;

            txtbInfo.Text = L("Please wait while assessing storage options...");

            optPreferred.IsEnabled = false;
            txtbPreferred.Text = "";

            optSelect.IsEnabled = false;
            lstSelect.Items.Clear();

            optUser.IsEnabled = false;
            btnUser.IsEnabled = false;

            // All choices and OK stay disabled until the agent reports back.
            btnOK.IsEnabled = false;

            _storageAgent = new StorageAgent(AmsServerAddress);

            _storageAgent.OnComplete += (sender, cancelled, error) =>
            {
                // Clearing the field first lets Refresh start a new query after this one ends.
                _storageAgent = null;

                // A cancelled query closes the dialog with false. Closing the window detaches this
                // handler before it cancels.
                if (cancelled)
                {
                    DialogResult = false;
                    return;
                }

                // After a failed query a user folder can still be chosen.
                if (error != null)
                {
                    ShowError(error);
                    optUser.IsEnabled = true;
                    btnUser.IsEnabled = true;
                }

                txtbInfo.Text = L("Please select where to store the media.");
                CheckOK();
            };

            _storageAgent.OnLocationsSelected += (sender, locations) =>
            {
                Locations = locations;
            };

            // The signed size is cast to ulong; under the default unchecked context a negative
            // size would become a very large value, so the size must not be negative.
            _storageAgent.SelectLocations(MediaKind.Disk, (ulong)MediaSizeInBytes);
        }

        public bool Execute(AMSServerAddress amsServerAddress, long mediaSizeInBytes, string defaultLocation, Configuration config)
        {
            Config = config;
            AmsServerAddress = amsServerAddress;
            MediaSizeInBytes = mediaSizeInBytes;

            // A default folder pre-selects the user option; CheckOK enables OK only if that folder
            // already exists.
            if (!String.IsNullOrWhiteSpace(defaultLocation))
            {
                optUser.IsChecked = true;
                txtbUser.Text = defaultLocation;

                CheckOK();
            }

            // Without a server there is nothing to refresh. The warning is shown unless the
            // configuration turned it off; with no configuration it is always shown.
            if (AmsServerAddress == null)
            {
                btnRefresh.Visibility = Visibility.Hidden;

                var showWarning = true;
                if (Config != null)
                {
                    showWarning = Config.Warning_DlgStorageLocation_NoAmsServer;
                }
                if (showWarning)
                {
                    DisplayWarning();
                }
            }
            else
            {
                GetStorageOptions();
            }

            var result = ShowDialog();
            return result != null && result.Value;
        }


        #endregion
        
        #region Events
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Translation
            this.TranslateWindow(LanguageManager.GetInstance());
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            // Stop AMS
            if (_storageAgent != null)
            {
                // Closing the window while a query runs stops the agent. Its handlers are detached
                // first, so none of them reaches the closed window.
                _storageAgent.OnComplete -= null;
                _storageAgent.OnLocationsSelected -= null;
                _storageAgent.Cancel();
            }
        }

        // Refresh
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            GetStorageOptions();
        }

        // Preferred
        private void optPreferred_Checked(object sender, RoutedEventArgs e)
        {
            optSelect.IsChecked = false;
            optUser.IsChecked = false;
            CheckOK();
        }

        // Select
        private void optSelect_Checked(object sender, RoutedEventArgs e)
        {
            optPreferred.IsChecked = false;
            optUser.IsChecked = false;
            CheckOK();
        }
        private void lstSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            optSelect.IsChecked = true;
            CheckOK();
        }

        // User
        private void optUser_Checked(object sender, RoutedEventArgs e)
        {
            optSelect.IsChecked = false;
            optPreferred.IsChecked = false;
            CheckOK();
        }

        /// <summary>
        /// Starts the folder browser at the current text; cancelling keeps the previous folder and
        /// option.
        /// </summary>
        private void btnUser_Click(object sender, RoutedEventArgs e)
        {
            // Select directory
            using (FolderBrowserDialog folderBrowser = new FolderBrowserDialog())
            {
                folderBrowser.Description = L("Please select a folder to store the media in.");
                folderBrowser.SelectedPath = txtbUser.Text;
                folderBrowser.ShowNewFolderButton = true;
                if (folderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    optUser.IsChecked = true;
                    txtbUser.Text = folderBrowser.SelectedPath;
                }
            }

            CheckOK();
        }

        // Buttons
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // While a query runs, only the agent is cancelled here. IsCancel then closes the
            // dialog with false.
            if (_storageAgent != null)
            {
                // If still looking for AMS, stop it
                _storageAgent.Cancel();
            }
            else
            {
                // Send back the cancel
                DialogResult = false;
            }
        }
        /// <summary>
        /// Resolves the checked option to a path and location in two guarded stages, so both a bad
        /// choice and an unusable folder are reported without closing the dialog.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string path = "";
            StorageLocation location = null;

            try
            {
                // AMS
                if (AmsServerAddress != null)
                {
                    // Both server options read Locations, so they only succeed once a query has
                    // filled it. A missing list or a list index of -1 throws, and the catch below
                    // reports it.
                    if (optPreferred.IsChecked.Value)
                    {
                        location = Locations[0];
                        path = AmsServerAddress.UNCPath(location);
                    }
                    if (optSelect.IsChecked.Value)
                    {
                        location = Locations[lstSelect.SelectedIndex];
                        path = AmsServerAddress.UNCPath(location);
                    }
                }

                // User path
                if (optUser.IsChecked.Value)
                {
                    // The path always ends with a separator, so "D:\Media" becomes "D:\Media\",
                    // and the new location's Guid is set to Guid.Empty.
                    path = txtbUser.Text;
                    if (!path.EndsWith("" + Path.DirectorySeparatorChar))
                        path += Path.DirectorySeparatorChar;
                    location = new StorageLocation(path);
                    location.Guid = Guid.Empty;
                }
            }
            catch (Exception err)
            {
                ShowError(err);
                return;
            }

            // Any failure in authentication or the write test is shown and leaves the dialog open
            // with no result set.
            try
            {
                // If there's anything protected, we need authentification
                StorageLocation.Authenticate(location, new DirectoryInfo(path));

                TestLocation(path);

                Location = location;
                LocationPath = path;
            }
            catch(Exception err)
            {
                ShowError(err);
            }
        }
        
        #endregion

        #region Misc

        /// <summary>
        /// Builds the caption for a location. Local ones show their address and folder joined by
        /// the volume separator, and network ones show the UNC path from the server address. Null,
        /// unknown kinds or a network location without a server give an empty string.
        /// </summary>
        public string StorageLocationDisplay(StorageLocation storageLocation)
        {
            if (storageLocation == null)
                return "";

            switch(storageLocation.Kind)
            {
                case LocationKind.Local:
                    return 
                        L("Internal Storage") + 
                        " (" + storageLocation.Address + Path.VolumeSeparatorChar + storageLocation.Folder + ")";
                case LocationKind.Network:
                    if (AmsServerAddress == null)
                        return "";
                    return 
                        L("Network Storage") + 
                        " (" + AmsServerAddress.UNCPath(storageLocation) + ")";
            }
            return "";
        }

        /// <summary>
        /// OK is enabled when the preferred option is checked, when the list option has a
        /// selection, or when the user option names an existing folder. Text that DirectoryInfo
        /// rejects leaves dir null and so counts as no folder.
        /// </summary>
        void CheckOK()
        {
            if (Initializing)
                return;

            DirectoryInfo dir = null;
            try
            {
                dir = new DirectoryInfo(txtbUser.Text);
            }
            catch
            {
                // Ignore
            }
            btnOK.IsEnabled =
                optPreferred.IsChecked.Value ||
                (optSelect.IsChecked.Value && lstSelect.SelectedIndex > -1) ||
                (optUser.IsChecked.Value && dir != null && dir.Exists);
        }

        void ShowError(Exception error)
        {
            // Prefixes the exception message with the translated word for error, giving "Error: "
            // followed by the message in English.
            System.Windows.MessageBox.Show(
                string.Format(L("Error") + ": {0}", error.Message), 
                L("Storage Location Error"), 
                MessageBoxButton.OK, 
                MessageBoxImage.Error
            );
        }

        /// <summary>
        /// Proves a folder usable by writing a short localized note to a temporary file in it,
        /// reading it back, then deleting the file.
        /// </summary>
        void TestLocation(string locationPath)
        {
            // Throws for an empty path, or when the test file cannot be written or read back.
            // Failures to create the folder or delete the file are ignored below.
            if (String.IsNullOrEmpty(locationPath))
                throw new ArgumentNullException("locationPath");

            DirectoryInfo dir = new DirectoryInfo(locationPath);
            // Creation failures are ignored here because the write below then fails on the missing
            // folder and reports it.
            if (!dir.Exists)
            {
                try
                {
                    dir.Create();
                }
                catch (Exception)
                {
                    // Ignore errors
                }
            }

            FileInfo file = new FileInfo(Path.Combine(dir.FullName, "$$amsTest.tmp"));
            // A leftover test file is deleted first. If that fails, the failure is ignored and the
            // write below either overwrites the file or throws.
            if (file.Exists)
            {
                try
                {
                    file.Delete();
                }
                catch (Exception)
                {
                    // Ignore errors
                }
            }

            var message = "";

            try
            {
                var builder = new StringBuilder();
                builder.AppendLine(L("This is a temporary file created by the Cybevan Media Server."));
                builder.AppendLine(L("This is used only for testing by the server while running."));
                builder.AppendLine(L("It may be safely deleted if the server is not running."));
                message = builder.ToString();

                try
                {
                    using (TextWriter writer = new StreamWriter(file.FullName))
                    {
                        writer.Write(message);
                    }
                }
                catch (Exception)
                {
                    throw;
                }

                try
                {
                    using (TextReader reader = new StreamReader(file.FullName))
                    {
                        reader.ReadToEnd();
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
            finally
            {
                // The test file is removed whether the write and read succeeded or not.
                try
                {
                    file.Delete();
                }
                catch (Exception)
                {
                    // Ignore errors
                }
            }
        }

        /// <summary>
        /// Replaces the main panel with the warning panel until btnWarningClose_Click swaps them
        /// back.
        /// </summary>
        void DisplayWarning()
        {
            var builder = new StringBuilder();
            builder.AppendLine(L("The Media Server has not been found."));
            builder.AppendLine(L("This may be because it is off, or not available on the network."));
            builder.AppendLine("");
            builder.AppendLine(L("To re-assess the local server availability, restart the import from the beginning."));

            txtbWarning.Text = builder.ToString();

            gridWarning.Visibility = Visibility.Visible;
            pnlMain.Visibility = Visibility.Hidden;
        }


        #endregion

        #region Warning

        private void cbxWarningDoNotShow_Checked(object sender, RoutedEventArgs e)
        {
            if (Config != null)
            {
                // The setting records whether to keep showing the warning, so it holds the inverse
                // of the checkbox. Without a configuration the choice is not kept.
                Config.Warning_DlgStorageLocation_NoAmsServer = !cbxWarningDoNotShow.IsChecked.GetValueOrDefault();
            }
        }

        private void btnWarningClose_Click(object sender, RoutedEventArgs e)
        {
            gridWarning.Visibility = Visibility.Hidden;
            pnlMain.Visibility = Visibility.Visible;
        }

        #endregion
    }
}
