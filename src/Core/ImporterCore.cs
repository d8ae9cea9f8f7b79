/*
 * Acts as the shared hub for a Dispatcher-based importer client. It finds a media server over
 * SNEBS, keeps the current server address, and mirrors that server's storage report and its
 * category, genre, participant and video-series lists into observable collections. SNEBS join,
 * update and leave callbacks marshal onto the supplied Dispatcher and set ServerAddress, whose
 * setter raises OnConnected or OnDisconnected and then starts or cancels one fetch agent per list
 * plus the storage agent. Messages from the current server refetch only the affected list, and
 * every message is forwarded to OnSNEBSEvent. The data locations given at creation decide where
 * the cover art cache, language files and XML configuration live, and the configuration is written
 * back whenever one of its properties changes.
 */
namespace EltaTo.AMS.VideoImportUtility2.Core
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Collections.ObjectModel;
    using System.Windows.Threading;
    using Alvotor.Logging;
    using Alvotor.Utilities.Extensions;
    using Alvotor.Utilities.Internationalization;
    using EltaTo.AMS.ClientTools;
    using EltaTo.AMS.ClientTools.Agent.Storage;
    using EltaTo.AMS.ClientTools.Agent.Video.Browser.List;
    using EltaTo.Media.Generic;
    using EltaTo.Media.Video;
    using EltaTo.SNEBS;
    using EltaTo.Storage;

    public class ImporterCore : IDisposable
    {
        public delegate void ConnectedDelegate(AMSServerAddress serverAddress);
        public delegate void DisconnectedDelegate();
        public delegate void SNEBSEventDelegate(SNEBSMessage message, Guid bodyGuid);
        public delegate void StorageEventDelegate(StorageLocationReport report);
        /// <summary>
        /// Each flag names which of the four mirrored collections was just cleared or refilled;
        /// every call made in this class sets exactly one of them to true.
        /// </summary>
        public delegate void LocalCollectionChangeEventDelegate(bool categories, bool genres, bool participants, bool vseries);

        /// <summary>
        /// Assigned only on the first GetInstance call and never reset afterwards, not even by
        /// Dispose.
        /// </summary>
        private static ImporterCore _singleton;

        #region Private Members
        private Dispatcher _dispatcher = null;

        /// <summary>
        /// Registered under the importer's own service class and ID; its join, update, message and
        /// leave events are wired in the constructor, and Start and Stop control it.
        /// </summary>
        SNEBSClient _snebsClient = new SNEBSClient(SNEBSConstants.SNEBS_SERVICE_CLASS_MEDIAIMPORTER, SNEBSConstants.SNEBS_SERVICE_ID_VIDEOIMPORTER);

        /// <devdoc>
        /// Set to true if SNEBS messages received from the activated server address 
        /// </devdoc>
        private bool _isReceivingSNEBS = false;

        /// <summary>
        /// Stays null unless a common data location was supplied, because only the
        /// CommonDataLocation setter creates it; GetVideoCoverArt depends on it.
        /// </summary>
        private CoverArtCache _coverArtCache = null;

        /// <summary>
        /// Assigned only through the ServerAddress property, so the connect and disconnect side
        /// effects always run; null means no media server is selected.
        /// </summary>
        private AMSServerAddress _serverAddress = null;

        /// <devdoc>
        /// The language manager (if and when created).
        /// </devdoc>
        LanguageManager _langman = null;

        /// <devdoc>
        /// Machine-wide data storage location.
        /// </devdoc>
        DirectoryInfo _commonDataLocation = null;

        /// <devdoc>
        /// User-specific data storage location.
        /// </devdoc>
        DirectoryInfo _userSpecificDataLocation = null;

        /// <devdoc>
        /// Storage Report.
        /// </devdoc>
        private StorageLocationReport _storageReport = null;

        /// <devdoc>
        /// Synchroniser for OnConnected.
        /// </devdoc>
        protected ConnectedDelegate _onConnected = null;

        /// <devdoc>
        /// Synchroniser for OnDisconnected.
        /// </devdoc>
        protected DisconnectedDelegate _onDisconnected = null;

        /// <devdoc>
        /// Synchroniser for OnSNEBSEvent.
        /// </devdoc>
        protected SNEBSEventDelegate _onSNEBSEvent = null;

        /// <devdoc>
        /// Synchroniser for OnStorageReport.
        /// </devdoc>
        protected StorageEventDelegate _onStorageReport = null;

        /// <devdoc>
        /// Synchroniser for OnLocalCollectionChange.
        /// </devdoc>
        protected LocalCollectionChangeEventDelegate _onLocalCollectionChange = null;
        #endregion

        #region Constructor
        /// <summary>
        /// The arguments are used only on the first call. Later calls return the existing instance
        /// and ignore the dispatcher and locations they pass: GetInstance(d1, dirA) followed by
        /// GetInstance(d2, dirB) returns the object bound to d1 and dirA both times.
        /// </summary>
        public static ImporterCore GetInstance(Dispatcher dispatcher, DirectoryInfo commonDataLocation = null, DirectoryInfo userSpecificDataLocation = null)
        {
            if (_singleton == null)
            {
                _singleton = new ImporterCore(dispatcher, commonDataLocation, userSpecificDataLocation);
            }
            return _singleton;
        }

        /// <summary>
        /// Order matters here: the common location is applied before the user location, so the
        /// language manager already exists when LoadConfiguration tries to select the configured
        /// language file. A null dispatcher is rejected because every SNEBS handler marshals
        /// through it.
        /// </summary>
        private ImporterCore(Dispatcher dispatcher, DirectoryInfo commonDataLocation, DirectoryInfo userSpecificDataLocation)
        {
            if (dispatcher == null)
            {
                throw new Exception("Dispatcher missing");
            }
            this.Dispatcher = dispatcher;
            if (commonDataLocation != null)
            {
                this.CommonDataLocation = commonDataLocation;
            }
            if (userSpecificDataLocation != null)
            {
                this.UserSpecificDataLocation = userSpecificDataLocation;
            }
            _snebsClient.NiceName = "Import Utility (2)";
            // Each of these handlers marshals onto the Dispatcher before it changes ServerAddress
            // or notifies listeners.
            _snebsClient.OnJoin += _snebsClient_OnJoin;
            _snebsClient.OnMessage += _snebsClient_OnMessage;
            _snebsClient.OnUpdate += _snebsClient_OnUpdate;
            _snebsClient.OnLeave += _snebsClient_OnLeave;
        }
        #endregion

        #region Destructor
        /// <summary>
        /// Only stops the SNEBS client; the singleton, the running fetch agents and the event
        /// subscriptions are left as they are.
        /// </summary>
        public void Dispose()
        {
            _snebsClient.Stop();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Set once in the constructor; every SNEBS-driven state change is run through it with
        /// Invoke.
        /// </summary>
        public Dispatcher Dispatcher
        {
            get { return _dispatcher; }
            private set { _dispatcher = value; }
        }

        public SNEBSClient SnebsClient
        {
            get { return _snebsClient; }
        }

        /// <summary>
        /// Read by SimulateSNEBSEvent; it becomes true on the first message from the selected
        /// server and false when that server leaves.
        /// </summary>
        public bool IsReceivingSNEBS
        {
            get { return _isReceivingSNEBS; }
            private set { _isReceivingSNEBS = value; }
        }

        public CoverArtCache CoverArtCache
        {
            get { return _coverArtCache; }
        }

        /// <summary>
        /// Every assignment reruns the full cycle, even when the value has not changed. Null raises
        /// OnDisconnected and cancels the storage and list fetches, which empties each collection
        /// and reports it. A non-null address raises OnConnected and then starts fresh fetches that
        /// replace any still running.
        /// </summary>
        public AMSServerAddress ServerAddress
        {
            get { return _serverAddress; }
            set
            {
                _serverAddress = value;
                if (_serverAddress == null)
                {
                    // Disconnect is announced first, so subscribers see OnDisconnected, then a
                    // null OnStorageReport, then four OnLocalCollectionChange calls, one per
                    // collection.
                    NotifyOnDisconnected();
                    GetStorageReport(true);
                    FetchVCategories(true);
                    FetchVGenres(true);
                    FetchVParticipants(true);
                    FetchVSeries(true);
                }
                else
                {
                    NotifyOnConnected(this.ServerAddress);
                    GetStorageReport();
                    FetchVCategories();
                    FetchVGenres();
                    FetchVParticipants();
                    FetchVSeries();
                }
            }
        }

        /// <summary>
        /// Null unless a common data location was supplied at creation.
        /// </summary>
        public LanguageManager LangMan
        {
            get { return _langman; }
        }

        public DirectoryInfo CommonDataLocation
        {
            get { return _commonDataLocation; }
            // Creates the folder if needed and builds both the cover art cache and the language
            // manager under it. With a null value it only logs an error, so CoverArtCache and
            // LangMan stay null.
            private set
            {
                _commonDataLocation = value;
                if (this.CommonDataLocation == null)
                {
                    this.Log("Data Location not specified on creation!", LogLevel.Error);
                }
                else
                {
                    if (!this.CommonDataLocation.ReallyExists())
                    {
                        this.CommonDataLocation.Create();
                    }

                    // Defaults to a CoverArtCache subfolder, but a non-blank CoverArtCacheLocation
                    // in the configuration replaces it entirely. During construction this runs
                    // before UserSpecificDataLocation loads the saved file, so Config here is the
                    // instance made by the field initializer.
                    DirectoryInfo coverArtCacheLocation = this.CommonDataLocation.GetDirectoryInfo("CoverArtCache");
                    String configuredLocation = this.Config.CoverArtCacheLocation;
                    if (!string.IsNullOrWhiteSpace(configuredLocation))
                    {
                        coverArtCacheLocation = new DirectoryInfo(configuredLocation);
                    }

                    if (!coverArtCacheLocation.ReallyExists())
                    {
                        coverArtCacheLocation.Create();
                    }
                    this._coverArtCache = new CoverArtCache(coverArtCacheLocation);

                    DirectoryInfo languagesLocation = this.CommonDataLocation.GetDirectoryInfo("Languages");
                    if (!languagesLocation.ReallyExists())
                    {
                        languagesLocation.Create();
                    }
                    // LoadConfiguration later selects the configured language file on this
                    // manager.
                    this._langman = LanguageManager.GetInstance(languagesLocation);
                }
            }
        }

        public DirectoryInfo UserSpecificDataLocation
        {
            get { return _userSpecificDataLocation; }
            // After making sure the folder exists, loads the XML configuration from it. With a
            // null value it logs an error and loads nothing, so Config stays a default instance
            // whose later changes are not saved.
            private set
            {
                _userSpecificDataLocation = value;
                if (this.UserSpecificDataLocation == null)
                {
                    this.Log("User Data Location not specified on creation!", LogLevel.Error);
                }
                else
                {
                    if (!this.UserSpecificDataLocation.ReallyExists())
                    {
                        this.UserSpecificDataLocation.Create();
                    }
                    try
                    {
                        this.LoadConfiguration(this.ConfigLocation);
                    }
                    catch (Exception e)
                    {
                        this.Log("Unable to load configuration (" + e.Message + ")", LogLevel.Warning);
                        this.SaveConfiguration();
                    }
                }
            }
        }

        /// <devdoc>
        /// Application configuration options.
        /// </devdoc>
        private Configuration _config = new Configuration();
        /// <summary>
        /// Recreates a default instance if the field is null, so this getter never returns null.
        /// </summary>
        public Configuration Config
        {
            get
            {
                if (this._config == null)
                {
                    this._config = new Configuration();
                }
                return this._config;
            }
        }

        /// <summary>
        /// Null whenever no user location was given, which turns LoadConfiguration into a no-op and
        /// makes SaveConfiguration return false.
        /// </summary>
        private FileInfo ConfigLocation
        {
            get
            {
                if (this.UserSpecificDataLocation == null)
                {
                    return null;
                }
                return this.UserSpecificDataLocation.GetFileInfo("\\AMSImportUtilityConfig2.xml");
            }
        }

        /// <summary>
        /// A file that cannot be loaded is replaced by a default Configuration, and the code tries
        /// to write that default to disk, ignoring any write error. The configuration that results
        /// then sets both log filters, selects the language file if a language manager exists, and
        /// gets the handler that saves later edits.
        /// </summary>
        private void LoadConfiguration(FileInfo location)
        {
            if (location == null)
            {
                return;
            }
            try
            {
                this._config = Configuration.LoadFromFile(location);
            }
            catch
            {
                this._config = new Configuration();
                try
                {
                    Configuration.SaveToFile(this.ConfigLocation, this.Config);
                }
                catch
                {
                }
            }
            this.LogFilter = this.Config.LogFilter;
            this.SnebsClient.LogFilter = this.Config.SnebsLogFilter;
            if ((this.LangMan != null) && (this.Config.InternationalizationFile != null))
            {
                this.LangMan.Select(this.Config.InternationalizationFile);
            }
            this.Config.PropertyChanged += Config_PropertyChanged;
        }

        /// <summary>
        /// On every property change, writes the whole configuration to the same file name
        /// ConfigLocation uses. It locks on the Config object so concurrent saves do not overlap,
        /// and write failures are dropped silently.
        /// </summary>
        void Config_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (this.UserSpecificDataLocation != null)
            {
                try
                {
                    lock (this.Config)
                    {
                        Configuration.SaveToFile(this.UserSpecificDataLocation.GetFileInfo("\\AMSImportUtilityConfig2.xml"), this.Config);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Returns true only after a successful write. False means either no user location was
        /// given or the save threw an exception, which is logged at Error level.
        /// </summary>
        public Boolean SaveConfiguration()
        {
            if (this.ConfigLocation == null)
            {
                return false;
            }
            if (this.Config == null)
            {
                return false;
            }
            try
            {
                this.Config.SaveToFile(this.ConfigLocation);
                return true;
            }
            catch (Exception e)
            {
                this.Log("Unable to save configuration (" + e.Message + ")", LogLevel.Error);
            }
            return false;
        }


        public StorageLocationReport StorageReport
        {
            get { return _storageReport; }
            // Raises OnStorageReport on every assignment, including null and repeated values; only
            // GetStorageReport and its agent callbacks write it.
            private set 
            { 
                _storageReport = value;
                NotifyOnStorageReport(_storageReport);
            }
        }

        /// <summary>
        /// The four collections below are cleared and refilled in place by the Fetch methods while
        /// locked on the collection itself, so bindings keep the same instance across reconnects.
        /// Categories, genres and participants get a placeholder first entry when filled; video
        /// series do not.
        /// </summary>
        private ObservableCollection<string> _vgenres = new ObservableCollection<string>();
        public ObservableCollection<string> VGenres
        {
            get { return _vgenres; }
        }

        private ObservableCollection<string> _vcategories = new ObservableCollection<string>();
        public ObservableCollection<string> VCategories
        {
            get { return _vcategories; }
        }

        private ObservableCollection<Participant> _vparticipants = new ObservableCollection<Participant>();
        public ObservableCollection<Participant> VParticipants
        {
            get { return _vparticipants; }
        }

        private ObservableCollection<VSeries> _vSeries = new ObservableCollection<VSeries>();
        public ObservableCollection<VSeries> VSeries
        {
            get { return _vSeries; }
        }
        #endregion

        #region Internals
        /// <summary>
        /// Source tag attached to every message this class logs.
        /// </summary>
        private LogMessageSource _logSource = new LogMessageSource(@"AMS/Manager", "Core");
        /// <summary>
        /// Log drops messages whose level is below this value; LoadConfiguration overwrites it from
        /// the configuration.
        /// </summary>
        public LogLevel _logFilter = LogLevel.Warning;

        /// <summary>
        /// Compares levels by their enum order, so only levels at or above _logFilter reach the
        /// shared Logger instance.
        /// </summary>
        protected void Log(string message, LogLevel level = LogLevel.Informational)
        {
            if (level < this._logFilter)
            {
                return;
            }
            Logger logger = Logger.GetInstance();
            logger.Log(new LogMessage(this._logSource, message, level));
        }

        public LogMessageSource LogSource
        {
            get { return _logSource; }
            set { _logSource = value; }
        }

        public LogLevel LogFilter
        {
            get { return _logFilter; }
            set { _logFilter = value; }
        }
        #endregion

        #region Events
        /// <summary>
        /// Serialises the add and remove accessors, which read and replace the delegate fields, and
        /// the snapshot taken in each Notify method.
        /// </summary>
        protected Object _eventLocker = new Object();
        /// <summary>
        /// Recreates the lock object if the field was set to null; the field is protected, so a
        /// derived class could clear it.
        /// </summary>
        protected Object EventLocker
        {
            get
            {
                if (this._eventLocker == null)
                {
                    this._eventLocker = new Object();
                }
                return this._eventLocker;
            }
        }

        /// <summary>
        /// Passing null to remove clears every handler at once; the other four events follow the
        /// same pattern.
        /// </summary>
        public event ConnectedDelegate OnConnected
        {
            add { lock (this.EventLocker) { this._onConnected += value; } }
            remove
            {
                lock (this.EventLocker)
                {
                    if (value == null)
                    {
                        this._onConnected = null;
                    }
                    else
                    {
                        this._onConnected -= value;
                    }
                }
            }
        }
        /// <summary>
        /// Copies the delegate under the lock and invokes it outside, so handlers run without
        /// holding EventLocker and other threads can subscribe meanwhile. A null address is never
        /// announced.
        /// </summary>
        protected virtual void NotifyOnConnected(AMSServerAddress serverAddress)
        {
            if (serverAddress == null)
            {
                return;
            }
            ConnectedDelegate onConnected;
            lock (this.EventLocker)
            {
                onConnected = this._onConnected;
            }
            if (onConnected != null)
            {
                onConnected(serverAddress);
            }
        }

        public event DisconnectedDelegate OnDisconnected
        {
            add { lock (this.EventLocker) { this._onDisconnected += value; } }
            remove
            {
                lock (this.EventLocker)
                {
                    if (value == null)
                    {
                        this._onDisconnected = null;
                    }
                    else
                    {
                        this._onDisconnected -= value;
                    }
                }
            }
        }
        protected virtual void NotifyOnDisconnected()
        {
            DisconnectedDelegate onDisconnected;
            lock (this.EventLocker)
            {
                onDisconnected = this._onDisconnected;
            }
            if (onDisconnected != null)
            {
                onDisconnected();
            }
        }

        public event SNEBSEventDelegate OnSNEBSEvent
        {
            add { lock (this.EventLocker) { this._onSNEBSEvent += value; } }
            remove
            {
                lock (this.EventLocker)
                {
                    if (value == null)
                    {
                        this._onSNEBSEvent = null;
                    }
                    else
                    {
                        this._onSNEBSEvent -= value;
                    }
                }
            }
        }
        /// <summary>
        /// Tries to parse the message body as a GUID. Any body that is not one, such as an empty
        /// string, yields Guid.Empty instead of an exception, so listeners should treat Guid.Empty
        /// as "no identifier".
        /// </summary>
        protected virtual void NotifyOnSNEBSEvent(SNEBSMessage message)
        {
            if (message == null)
            {
                return;
            }
            Guid bodyGuid = Guid.Empty;
            try
            {
                bodyGuid = new Guid(message.BodyAsString);
            }
            catch { }

            SNEBSEventDelegate onSNEBSEvent;
            lock (this.EventLocker)
            {
                onSNEBSEvent = this._onSNEBSEvent;
            }
            if (onSNEBSEvent != null)
            {
                onSNEBSEvent(message, bodyGuid);
            }
        }

        public event StorageEventDelegate OnStorageReport
        {
            add { lock (this.EventLocker) { this._onStorageReport += value; } }
            remove
            {
                lock (this.EventLocker)
                {
                    if (value == null)
                    {
                        this._onStorageReport = null;
                    }
                    else
                    {
                        this._onStorageReport -= value;
                    }
                }
            }
        }
        /// <summary>
        /// Null reports are forwarded too; this is how subscribers learn that the report was
        /// cleared.
        /// </summary>
        protected virtual void NotifyOnStorageReport(StorageLocationReport report)
        {
            StorageEventDelegate onStorageReport;
            lock (this.EventLocker)
            {
                onStorageReport = this._onStorageReport;
            }
            if (onStorageReport != null)
            {
                onStorageReport(report);
            }
        }

        public event LocalCollectionChangeEventDelegate OnLocalCollectionChange
        {
            add { lock (this.EventLocker) { this._onLocalCollectionChange += value; } }
            remove
            {
                lock (this.EventLocker)
                {
                    if (value == null)
                    {
                        this._onLocalCollectionChange = null;
                    }
                    else
                    {
                        this._onLocalCollectionChange -= value;
                    }
                }
            }
        }
        /// <summary>
        /// Every caller in this class invokes this while holding the lock on the affected
        /// collection, so handlers run inside that lock.
        /// </summary>
        protected virtual void NotifyOnLocalCollectionChange(bool categories, bool genres, bool participants, bool vseries)
        {
            LocalCollectionChangeEventDelegate onLocalCollectionChange;
            lock (this.EventLocker)
            {
                onLocalCollectionChange = this._onLocalCollectionChange;
            }
            if (onLocalCollectionChange != null)
            {
                onLocalCollectionChange(categories, genres, participants, vseries);
            }
        }
        #endregion

        #region SNEBS Monitor
        /// <summary>
        /// A stateless agent for the quesry of storage info.
        /// </summary>
        private object _storageAgentLocker = new Object();
        /// <summary>
        /// Holds the storage agent in flight. GetStorageReport replaces it under
        /// _storageAgentLocker, and the agent's completion callback sets it back to null.
        /// </summary>
        private StorageAgent _agentStorage;

        #region SNEBS handling
        /// <summary>
        /// Adopts a joining peer as the server only if it has the media server class and the
        /// specific server ID, and either no server is selected or the selected server's IP address
        /// differs. The port is not compared, so a server that comes back on the same IP with
        /// another port keeps the old address.
        /// </summary>
        private void _snebsClient_OnJoin(SNEBSPeer record)
        {
            if (record == null)
            {
                return;
            }

            if (record.IsSvcClassSameAs(SNEBSConstants.SNEBS_SERVICE_CLASS_MEDIASERVER))
            {
                if (record.IsSvcIDSameAs(SNEBSConstants.SNEBS_SERVICE_ID_AKEMISERVER))
                {
                    if (ServerAddress == null || (!ServerAddress.IPAddress.Equals(record.IPAddress)))
                    {
                        if (this.Dispatcher == null)
                        {
                            throw new Exception("Dispatcher required");
                        }
                        // Invoke blocks this callback until the dispatcher thread has run the
                        // setter, which raises OnConnected and starts all fetches.
                        this.Dispatcher.Invoke(new Action(() => { ServerAddress = new AMSServerAddress(record.IPAddress, record.SvcPort); }));
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same rule as the join handler, so an update from a matching server at a
        /// different IP switches the selection to that server.
        /// </summary>
        private void _snebsClient_OnUpdate(SNEBSPeer record)
        {
            if (record == null)
            {
                return;
            }

            if (record.IsSvcClassSameAs(SNEBSConstants.SNEBS_SERVICE_CLASS_MEDIASERVER))
            {
                if (record.IsSvcIDSameAs(SNEBSConstants.SNEBS_SERVICE_ID_AKEMISERVER))
                {
                    if (ServerAddress == null || (!ServerAddress.IPAddress.Equals(record.IPAddress)))
                    {
                        if (this.Dispatcher == null)
                        {
                            throw new Exception("Dispatcher required");
                        }
                        this.Dispatcher.Invoke(new Action(() => { ServerAddress = new AMSServerAddress(record.IPAddress, record.SvcPort); }));
                    }
                }
            }
        }

        /// <summary>
        /// Only messages from the selected server mark SNEBS as live and trigger refetches, but
        /// every message, from any peer, is passed to OnSNEBSEvent afterwards.
        /// </summary>
        private void _snebsClient_OnMessage(SNEBSMessage message)
        {
            if (message == null)
            {
                return;
            }

            if (message.From.IsSvcClassSameAs(SNEBSConstants.SNEBS_SERVICE_CLASS_MEDIASERVER) && (message.From.IsSvcIDSameAs(SNEBSConstants.SNEBS_SERVICE_ID_AKEMISERVER)) && (ServerAddress != null) && (message.From.IPAddress.Equals(ServerAddress.IPAddress)))
            {
                // Set outside the dispatcher thread and never reset here; once it is true,
                // SimulateSNEBSEvent does nothing until a leave from this server clears it.
                IsReceivingSNEBS = true;
                if (this.Dispatcher == null)
                {
                    throw new Exception("Dispatcher required");
                }
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // Each URI group refreshes only its own collection: an edited genre, for
                    // example, refetches genres and leaves categories, participants and series
                    // alone.
                    if ((message.URI == SNEBSURI.CATEGORY_ADDED) || (message.URI == SNEBSURI.CATEGORY_EDITED) || (message.URI == SNEBSURI.CATEGORY_REMOVED)) FetchVCategories();
                    if ((message.URI == SNEBSURI.GENRE_ADDED) || (message.URI == SNEBSURI.GENRE_EDITED) || (message.URI == SNEBSURI.GENRE_REMOVED)) FetchVGenres();
                    if ((message.URI == SNEBSURI.PARTICIPANT_ADDED) || (message.URI == SNEBSURI.PARTICIPANT_EDITED) || (message.URI == SNEBSURI.PARTICIPANT_REMOVED)) FetchVParticipants();
                    if ((message.URI == SNEBSURI.VIDEO_SERIES_ADDED) || (message.URI == SNEBSURI.VIDEO_SERIES_EDITED) || (message.URI == SNEBSURI.VIDEO_SERIES_REMOVED)) FetchVSeries();
                }));
            }
            if (this.Dispatcher == null)
            {
                throw new Exception("Dispatcher required");
            }
            // Runs after the refresh block, so OnSNEBSEvent listeners see the affected collection
            // already emptied and its new fetch already started.
            this.Dispatcher.Invoke(new Action(() => { this.NotifyOnSNEBSEvent(message); }));
        }

        /// <summary>
        /// A leave matters only when it comes from the media server whose IP is currently selected;
        /// leaves from other peers, or while no server is selected, are ignored.
        /// </summary>
        private void _snebsClient_OnLeave(SNEBSPeer record)
        {
            if (record == null)
            {
                return;
            }

            if (record.IsSvcClassSameAs(SNEBSConstants.SNEBS_SERVICE_CLASS_MEDIASERVER))
            {
                if (record.IsSvcIDSameAs(SNEBSConstants.SNEBS_SERVICE_ID_AKEMISERVER))
                {
                    if (ServerAddress != null && record.IPAddress.Equals(ServerAddress.IPAddress))
                    {
                        if (this.Dispatcher == null) throw new Exception("Dispatcher required");
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            // The address is cleared before the live flag, so the whole disconnect
                            // path in the setter runs while simulated events are still suppressed.
                            ServerAddress = null;
                            IsReceivingSNEBS = false;
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Starts the SNEBS client whose callbacks drive ServerAddress; ServerAddress can also be
        /// assigned directly.
        /// </summary>
        public void Start()
        {
            _snebsClient.Start();
        }

        /// <summary>
        /// Stops the SNEBS client but does not itself clear ServerAddress or the collections.
        /// </summary>
        public void Stop()
        {
            _snebsClient.Stop();
        }
        #endregion
        #endregion

        #region Business Methods
        /// <summary>
        /// Needs CoverArtCache, which exists only when a common data location was given, and passes
        /// the current ServerAddress, which may be null while disconnected.
        /// </summary>
        public FileInfo GetVideoCoverArt(String md5, int height, int width)
        {
            return this.CoverArtCache.GetFileInfo(this.ServerAddress, md5, MediaKind.Video, height, width);
        }

        /// <summary>
        /// Cancels any running storage agent first, so a newer request replaces an older one. When
        /// cancel is true or no server is selected, the report becomes null and listeners are told;
        /// otherwise a new agent is created and its result arrives later through OnReportAvailable.
        /// </summary>
        public void GetStorageReport(bool cancel = false)
        {
            lock (this._storageAgentLocker)
            {
                if (this._agentStorage != null)
                {
                    this._agentStorage.OnComplete -= null;
                    this._agentStorage.OnReportAvailable -= null;
                    this._agentStorage.Cancel();
                }
                if (cancel || (this.ServerAddress == null))
                {
                    this.StorageReport = null;
                    return;
                }
                try
                {
                    this._agentStorage = new StorageAgent(this.ServerAddress);
                    // On completion the field is released. A cancelled run also clears the report,
                    // while a failed run keeps whatever report was delivered last, because error
                    // is not inspected.
                    this._agentStorage.OnComplete += delegate(Object sndr, bool cancelled, Exception error)
                    {
                        this._agentStorage = null;
                        if (cancelled)
                        {
                            this.StorageReport = null;
                            return;
                        }
                    };
                    this._agentStorage.OnReportAvailable += delegate(Object sndr, StorageLocationReport report)
                    {
                        this.StorageReport = report;
                    };
                    this._agentStorage.FetchReport();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The category fetch in flight, cancelled and replaced on every call.
        /// </summary>
        ListVCategoryAgent _agentFetchVCategoryList;
        /// <summary>
        /// Empties VCategories and reports the change at once when cancelling or disconnected;
        /// otherwise the list stays empty until the agent's completion callback refills it.
        /// </summary>
        private void FetchVCategories(bool cancel = false)
        {
            lock (this.VCategories)
            {
                if (this._agentFetchVCategoryList != null)
                {
                    this._agentFetchVCategoryList.OnComplete -= null;
                    this._agentFetchVCategoryList.OnProgress -= null;
                    this._agentFetchVCategoryList.Cancel();
                }
                this.VCategories.Clear();

                if (cancel)
                {
                    NotifyOnLocalCollectionChange(true, false, false, false);
                    return;
                }
                if (this.ServerAddress == null)
                {
                    NotifyOnLocalCollectionChange(true, false, false, false);
                    return;
                }
                try
                {
                    this._agentFetchVCategoryList = new ListVCategoryAgent(this.ServerAddress);
                    this._agentFetchVCategoryList.OnComplete += delegate(Object sender, List<String> categories, int total, bool cancelled, Exception error)
                    {
                        lock (this.VCategories)
                        {
                            this.VCategories.Clear();
                            // The placeholder is added before the null check, so a null result
                            // still leaves one entry. Because the callback then returns early, no
                            // change notification is raised for that entry.
                            this.VCategories.Add(@"[none]");
                            if (categories == null)
                            {
                                return;
                            }
                            foreach (String category in categories)
                            {
                                this.VCategories.Add(category);
                            }
                            NotifyOnLocalCollectionChange(true, false, false, false);
                        }
                    };
                    this._agentFetchVCategoryList.Start(0, -1); // Get them all!
                }
                catch
                {
                }
            }
        }

        ListVGenreAgent _agentFetchVGenreList;

        /// <summary>
        /// Follows the same flow as FetchVCategories for genres, including the placeholder first
        /// entry and the immediate notification on cancel or disconnect.
        /// </summary>
        private void FetchVGenres(bool cancel = false)
        {
            lock (this.VGenres)
            {
                if (this._agentFetchVGenreList != null)
                {
                    this._agentFetchVGenreList.OnComplete -= null;
                    this._agentFetchVGenreList.OnProgress -= null;
                    this._agentFetchVGenreList.Cancel();
                }
                this.VGenres.Clear();

                if (cancel)
                {
                    NotifyOnLocalCollectionChange(false, true, false, false);
                    return;
                }
                if (this.ServerAddress == null)
                {
                    NotifyOnLocalCollectionChange(false, true, false, false);
                    return;
                }
                try
                {
                    this._agentFetchVGenreList = new ListVGenreAgent(this.ServerAddress);
                    this._agentFetchVGenreList.OnComplete += delegate(Object sender, List<String> genres, int total, bool cancelled, Exception error)
                    {
                        lock (this.VGenres)
                        {
                            this.VGenres.Clear();
                            this.VGenres.Add(@"[none]");
                            if (genres == null)
                            {
                                return;
                            }
                            foreach (String genre in genres)
                            {
                                VGenres.Add(genre);
                            }
                            NotifyOnLocalCollectionChange(false, true, false, false);
                        }
                    };
                    this._agentFetchVGenreList.Start(0, -1); // Get them all!
                }
                catch
                {
                }
            }
        }

        ListVParticipantAgent _agentFetchVParticipantList;
        /// <summary>
        /// Follows the same flow as the category fetch, with a placeholder Participant built from a
        /// string as the first entry.
        /// </summary>
        private void FetchVParticipants(bool cancel = false)
        {
            lock (this.VParticipants)
            {
                if (this._agentFetchVParticipantList != null)
                {
                    this._agentFetchVParticipantList.OnComplete -= null;
                    this._agentFetchVParticipantList.OnProgress -= null;
                    this._agentFetchVParticipantList.Cancel();
                }
                this.VParticipants.Clear();

                if (cancel)
                {
                    NotifyOnLocalCollectionChange(false, false, true, false);
                    return;
                }
                if (this.ServerAddress == null)
                {
                    NotifyOnLocalCollectionChange(false, false, true, false);
                    return;
                }
                try
                {
                    this._agentFetchVParticipantList = new ListVParticipantAgent(this.ServerAddress);
                    this._agentFetchVParticipantList.OnComplete += delegate(Object sender, List<Participant> participants, int total, bool cancelled, Exception error)
                    {
                        lock (this.VParticipants)
                        {
                            this.VParticipants.Clear();
                            this.VParticipants.Add(new Participant("[none];;;"));
                            if (participants == null)
                            {
                                return;
                            }
                            foreach (Participant participant in participants)
                            {
                                VParticipants.Add(participant);
                            }
                            NotifyOnLocalCollectionChange(false, false, true, false);
                        }
                    };
                    this._agentFetchVParticipantList.Start(0, -1); // Get them all!
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Unlike the other list agents, this one is set back to null inside its completion
        /// callback.
        /// </summary>
        ListVideoAgent<VSeries> _agentVSeries;
        /// <summary>
        /// Public, unlike the other list fetches, so callers can force a series refresh; the
        /// refilled list has no placeholder entry.
        /// </summary>
        public void FetchVSeries(bool cancel = false)
        {
            lock (this.VSeries)
            {
                if (this._agentVSeries != null)
                {
                    this._agentVSeries.OnComplete -= null;
                    this._agentVSeries.OnProgress -= null;
                    this._agentVSeries.Cancel();
                }
                this.VSeries.Clear();

                if (cancel)
                {
                    NotifyOnLocalCollectionChange(false, false, false, true);
                    return;
                }
                if (this.ServerAddress == null)
                {
                    NotifyOnLocalCollectionChange(false, false, false, true);
                    return;
                }
                try
                {
                    this._agentVSeries = new ListVideoAgent<VSeries>(this.ServerAddress, 100, true);
                    this._agentVSeries.OnComplete += delegate(Object sender, List<VSeries> items, int total, bool cancelled, Exception error, ListVideoAgent<VSeries>.PostFetchSelection postFetchSelection)
                    {
                        lock (this.VSeries)
                        {
                            this._agentVSeries = null;
                            this.VSeries.Clear();
                            // A null result leaves VSeries empty and raises no further
                            // notification, so listeners have only the empty-collection notice
                            // sent at the start of the call.
                            if (items == null)
                            {
                                return;
                            }
                            foreach (VSeries item in items)
                            {
                                this.VSeries.Add(item);
                            }
                            NotifyOnLocalCollectionChange(false, false, false, true);
                        }
                    };
                    this._agentVSeries.Start(0, -1, null, null, null, null, Guid.Empty, Guid.Empty, Guid.Empty, default(AudienceRating), true, null, true, 0); // Get them all!
                }
                catch
                {
                }
            }
        }
        #endregion

        #region Simulate SNEBS events.
        /// <summary>
        /// Lets callers drive OnSNEBSEvent listeners without a server, but only while no real
        /// message has come from the selected server. It calls NotifyOnSNEBSEvent directly on the
        /// caller's thread, so it refreshes no collection and does not go through the dispatcher.
        /// </summary>
        public void SimulateSNEBSEvent(String uri, String body)
        {
            if (this.IsReceivingSNEBS)
            {
                return;
            }
            this.Log("Simulated SNEBS event generated (" + uri + " : " + body + ")", LogLevel.Warning);
            // A GUID string as body lets NotifyOnSNEBSEvent parse it:
            // SimulateSNEBSEvent_AddSeries(g) sends g.ToString(), and listeners receive g as
            // bodyGuid.
            SNEBSMessage m = new SNEBSMessage(uri, null, body, "");
            this.NotifyOnSNEBSEvent(m);
        }
        /// <summary>
        /// The body is empty, so listeners receive Guid.Empty as the GUID.
        /// </summary>
        public void SimulateSNEBSEvent_StorageScanComplete()
        {
            this.SimulateSNEBSEvent(SNEBSURI.STORAGE_SCAN_COMPLETE, "");
        }
        /// <summary>
        /// The medium, program and series helpers all send the video-series URIs, so listeners see
        /// identical URIs for all three and can tell them apart only by the GUID.
        /// </summary>
        public void SimulateSNEBSEvent_AddMedium(Guid mediumGuid)
        {
            this.SimulateSNEBSEvent(SNEBSURI.VIDEO_SERIES_ADDED, mediumGuid.ToString());
        }
        public void SimulateSNEBSEvent_EditMedium(Guid mediumGuid)
        {
            this.SimulateSNEBSEvent(SNEBSURI.VIDEO_SERIES_EDITED, mediumGuid.ToString());
        }
        public void SimulateSNEBSEvent_DeleteMedium(Guid mediumGuid)
        {
            this.SimulateSNEBSEvent(SNEBSURI.VIDEO_SERIES_REMOVED, mediumGuid.ToString());
        }
        public void SimulateSNEBSEvent_AddProgram(Guid programGuid)
        {
            this.SimulateSNEBSEvent(SNEBSURI.VIDEO_SERIES_ADDED, programGuid.ToString());
        }
        public void SimulateSNEBSEvent_EditProgram(Guid programGuid)
        {
            this.SimulateSNEBSEvent(SNEBSURI.VIDEO_SERIES_EDITED, programGuid.ToString());
        }
        public void SimulateSNEBSEvent_DeleteProgram(Guid programGuid)
        {
            this.SimulateSNEBSEvent(SNEBSURI.VIDEO_SERIES_REMOVED, programGuid.ToString());
        }
        public void SimulateSNEBSEvent_AddSeries(Guid seriesGuid)
        {
            this.SimulateSNEBSEvent(SNEBSURI.VIDEO_SERIES_ADDED, seriesGuid.ToString());
        }
        public void SimulateSNEBSEvent_EditSeries(Guid seriesGuid)
        {
            this.SimulateSNEBSEvent(SNEBSURI.VIDEO_SERIES_EDITED, seriesGuid.ToString());
        }
        public void SimulateSNEBSEvent_DeleteSeries(Guid seriesGuid)
        {
            this.SimulateSNEBSEvent(SNEBSURI.VIDEO_SERIES_REMOVED, seriesGuid.ToString());
        }
        #endregion
    }
}
