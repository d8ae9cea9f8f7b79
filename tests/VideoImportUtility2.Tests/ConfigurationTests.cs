using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Alvotor.Logging;
using EltaTo.AMS.ClientTools.Agent.Video.ImportEx;
using Xunit;

namespace EltaTo.AMS.VideoImportUtility2.Tests
{
    /// <summary>
    /// Round-trips a Configuration through its XML file in a temp folder: one test changes many
    /// settings, saves them, edits the saved UseDecryptor element by hand, loads and resaves, then
    /// checks that each value came back. The other test checks that loading a file that does not
    /// exist throws.
    /// </summary>
    public class ConfigurationTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets its own folder. The
        /// GUID in its name keeps parallel runs and leftovers from colliding, and Dispose deletes
        /// the folder with everything in it.
        /// </summary>
        private readonly DirectoryInfo _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "vi2-config-" + Guid.NewGuid().ToString("N")));

        public void Dispose()
        {
            _folder.Delete(true);
        }

        [Fact]
        public void EveryChangedSettingSavesAndLoadsBack()
        {
            Configuration config = new Configuration()
            {
                CoverArtCacheLocation = "/tmp/art-cache",
                MetadataLanguage = "de",
                InternationalizationFile = new FileInfo(Path.Combine(_folder.FullName, "Deutsch.xml")),
                PreferredTransferMode = MediaTransferMode.MakeIndex,
                PreferredLocationPath = "Movies/New",
                Warning_DlgStorageLocation_NoAmsServer = false,
                LogFilter = LogLevel.Error,
                SnebsLogFilter = LogLevel.MEDIUM,
            };
            FileInfo file = new FileInfo(Path.Combine(_folder.FullName, "config.xml"));
            config.SaveToFile(file);

            // UseDecryptor has a private setter: the program changes it only through the file it
            // loads, so the test edits the saved file, loads it, and saves and loads it once more.
            XDocument xml = XDocument.Load(file.FullName);
            // Single throws unless the saved XML holds exactly one element whose local name is
            // UseDecryptor, whatever its namespace.
            xml.Descendants().Single(e => e.Name.LocalName == "UseDecryptor").Value = "false";
            xml.Save(file.FullName);
            // The extra load and save checks that the edited value also survives being written
            // back by Configuration itself, not only read.
            Configuration.LoadFromFile(file).SaveToFile(file);
            Configuration loaded = Configuration.LoadFromFile(file);

            Assert.False(loaded.UseDecryptor);
            Assert.Equal(config.CoverArtCacheLocation, loaded.CoverArtCacheLocation);
            Assert.Equal(config.MetadataLanguage, loaded.MetadataLanguage);
            // Compared by FullName because FileInfo has no value equality; two FileInfo objects
            // for the same path are not Equal.
            Assert.Equal(config.InternationalizationFile.FullName, loaded.InternationalizationFile.FullName);
            Assert.Equal(config.PreferredTransferMode, loaded.PreferredTransferMode);
            Assert.Equal(config.PreferredLocationPath, loaded.PreferredLocationPath);
            Assert.Equal(config.Warning_DlgStorageLocation_NoAmsServer, loaded.Warning_DlgStorageLocation_NoAmsServer);
            Assert.Equal(config.LogFilter, loaded.LogFilter);
            Assert.Equal(config.SnebsLogFilter, loaded.SnebsLogFilter);
        }

        [Fact]
        public void LoadingAMissingFileThrows()
        {
            // ThrowsAny passes for any exception type or subclass, so the test fixes only that
            // loading fails, not which error it raises.
            Assert.ThrowsAny<Exception>(() => Configuration.LoadFromFile(new FileInfo(Path.Combine(_folder.FullName, "missing.xml"))));
        }
    }
}
