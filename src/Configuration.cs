/*
 * Holds a set of settings that are saved to and loaded from a file through the generic robust
 * configuration tool. Each public property wraps a backing field, and its setter calls
 * NotifyOnPropertyChanged from the base class with the property's name, so observers can follow
 * edits. The fields carry default values, so a newly constructed instance already has working
 * settings before any file is read. The save and load methods at the end hand the whole object to
 * the tool.
 */
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

using System.IO;

using EltaTo.Config;
using Alvotor.Logging;
using Alvotor.Utilities.ConfigurationSerializer;
using EltaTo.AMS.ClientTools.Agent.Video.ImportEx;


namespace EltaTo.AMS.VideoImportUtility2
{
    /// <summary>
    /// The contract name and namespace given here identify this class to the robust configuration
    /// serializer. Each property marked as a member below takes part in saving and loading.
    /// </summary>
    [RobustConfigurationContract(Name = "Configuration", Namespace = "http://www.alvotor.com/ams/2012")]
    public class Configuration
        : ConfigurationBase
    {
        [RobustConfigurationMember]
        public string CoverArtCacheLocation
        {
            get
            {
                return _coverArtCacheLocation;
            }
            set
            {
                _coverArtCacheLocation = value;
                // Each setter stores the value before it notifies, so a handler that reads the
                // property sees the new value. There is no equality check, so assigning the same
                // value still raises a notification.
                NotifyOnPropertyChanged("CoverArtCacheLocation");
            }
        }
        private string _coverArtCacheLocation;

        [RobustConfigurationMember]
        public bool UseDecryptor
        {
            get
            {
                return _useDecryptor;
            }
            // Code outside this class can read UseDecryptor but cannot assign it through this
            // setter.
            private set
            {
                _useDecryptor = value; NotifyOnPropertyChanged("UseDecryptor");
            }
        }
        /// <summary>
        /// The default is true, so a new instance has the decryptor turned on.
        /// </summary>
        private bool _useDecryptor = true;

        [RobustConfigurationMember]
        public string MetadataLanguage
        {
            get
            {
                return _metadataLanguage;
            }
            set
            {
                _metadataLanguage = value;
                NotifyOnPropertyChanged("MetadataLanguage");
            }
        }
        /// <summary>
        /// The default metadata language is "en" until it is assigned.
        /// </summary>
        private string _metadataLanguage = "en";


        [RobustConfigurationMember]
        public FileInfo InternationalizationFile
        {
            get
            {
                return _internationalizationFile;
            }
            set
            {
                _internationalizationFile = value;
                NotifyOnPropertyChanged("InternationalizationFile");
            }
        }
        /// <summary>
        /// This field has no initializer, so the property returns null until a value is set.
        /// </summary>
        FileInfo _internationalizationFile;


        [RobustConfigurationMember]
        public MediaTransferMode PreferredTransferMode
        {
            get
            {
                return _preferredTransferMode;
            }
            set
            {
                _preferredTransferMode = value;
                NotifyOnPropertyChanged("PreferredTransferMode");
            }
        }
        /// <summary>
        /// This field has no initializer, so it starts at the enum's default value, which is zero.
        /// </summary>
        MediaTransferMode _preferredTransferMode;


        [RobustConfigurationMember]
        public string PreferredLocationPath
        {
            get
            {
                return _preferredLocationPath;
            }
            set
            {
                _preferredLocationPath = value;
                NotifyOnPropertyChanged("PreferredLocationPath");
            }
        }
        private string _preferredLocationPath = "";


        [RobustConfigurationMember]
        public bool Warning_DlgStorageLocation_NoAmsServer
        {
            get
            {
                return _warning_DlgStorageLocation_NoAmsServer;
            }
            set
            {
                _warning_DlgStorageLocation_NoAmsServer = value;
                NotifyOnPropertyChanged("Warning_DlgStorageLocation_NoAmsServer");
            }
        }
        /// <summary>
        /// The default is true for a new instance.
        /// </summary>
        private bool _warning_DlgStorageLocation_NoAmsServer = true;


        [RobustConfigurationMember]
        public LogLevel LogFilter
        {
            get
            {
                return _logFilter;
            }
            set
            {
                _logFilter = value;
                NotifyOnPropertyChanged("LogFilter");
            }
        }
        /// <summary>
        /// LogFilter and SnebsLogFilter both start at LogLevel.Warning and can be changed
        /// separately.
        /// </summary>
        LogLevel _logFilter = LogLevel.Warning;


        [RobustConfigurationMember]
        public LogLevel SnebsLogFilter
        {
            get
            {
                return _snebsLogFilter;
            }
            set
            {
                _snebsLogFilter = value;
                NotifyOnPropertyChanged("SnebsLogFilter");
            }
        }
        LogLevel _snebsLogFilter = LogLevel.Warning;


        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        public Configuration()
        {
        }


        /// <summary>
        /// Passes this instance to the static overload, so both ways of saving use the same code
        /// path.
        /// </summary>
        public void SaveToFile(FileInfo fileInfo)
        {
            SaveToFile(fileInfo, this);
        }


        public static void SaveToFile(FileInfo fileInfo, Configuration item)
        {
            // save configuration to the local file
            ConfigurationTool<Configuration>.SaveToRobustFile(fileInfo, item);
        }


        /// <summary>
        /// Returns whatever instance the tool builds from the file, with no extra checks.
        /// </summary>
        public static Configuration LoadFromFile(FileInfo fileInfo)
        {
            // load configuration from the local file
            Configuration result = ConfigurationTool<Configuration>.LoadFromRobustFile(fileInfo);

            // return result
            return result;
        }
    }
}
