// Stand-in for the Alvotor.Utilities.Internationalization library: the language manager (lists, loads and looks up language files).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace Alvotor.Utilities.Internationalization
{
    /// <summary>
    /// Singleton holding the languages folder and the selected language. Without a selected file
    /// the built-in language is used: every key is its own text.
    /// </summary>
    public class LanguageManager
    {
        private static readonly object _instanceLock = new object();
        private static LanguageManager _instance;

        private readonly object _lock = new object();
        private DirectoryInfo _folder;
        private LanguageFileInformation _selected;
        private Dictionary<string, string> _texts = new Dictionary<string, string>();

        private LanguageManager()
        {
        }

        /// <summary>The one instance; the first call with a folder sets the languages folder.</summary>
        public static LanguageManager GetInstance(DirectoryInfo languagesLocation = null)
        {
            lock (_instanceLock)
            {
                if (_instance == null) _instance = new LanguageManager();
                if (_instance._folder == null && languagesLocation != null) _instance._folder = languagesLocation;
                return _instance;
            }
        }

        /// <summary>True whenever the program runs; false only inside a designer.</summary>
        public bool PerformTranslation
        {
            get { return LicenseManager.UsageMode == LicenseUsageMode.Runtime; }
        }

        /// <summary>The selected language's text for the key, or the key itself.</summary>
        public string Lookup(string key)
        {
            if (key == null) return null;
            lock (_lock)
            {
                string text;
                return _texts.TryGetValue(key, out text) && !string.IsNullOrEmpty(text) ? text : key;
            }
        }

        /// <summary>Loads a language file and makes it the selected language (null: the built-in one). Throws on an unreadable file.</summary>
        public void Select(FileInfo languageFile)
        {
            Dictionary<string, string> texts = new Dictionary<string, string>();
            LanguageFileInformation information = languageFile == null ? null : LanguageFileInformation.Read(languageFile, texts);
            lock (_lock)
            {
                _selected = information;
                _texts = texts;
            }
        }

        /// <summary>The languages folder (null until set).</summary>
        internal DirectoryInfo Folder
        {
            get { lock (_instanceLock) return _folder; }
        }

        /// <summary>The selected language (null for the built-in one).</summary>
        internal LanguageFileInformation Selected
        {
            get { lock (_lock) return _selected; }
        }

        /// <summary>The language files of the folder, by name; files that are not language files are left out.</summary>
        internal List<LanguageFileInformation> Languages()
        {
            List<LanguageFileInformation> list = new List<LanguageFileInformation>();
            DirectoryInfo folder = Folder;
            if (folder == null || !Directory.Exists(folder.FullName)) return list;
            foreach (FileInfo file in folder.GetFiles("*.xml"))
            {
                try
                {
                    list.Add(LanguageFileInformation.Read(file, null));
                }
                catch (Exception)
                {
                    // not a readable language file
                }
            }
            return list.OrderBy(i => i.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
        }
    }
}
