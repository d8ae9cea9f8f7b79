// Stand-in for the Alvotor.Utilities.Internationalization library: a language file and its XML format.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Alvotor.Utilities.Internationalization
{
    /// <summary>
    /// One language: its file and display name. A language file is XML:
    /// &lt;Language Name="Deutsch"&gt;&lt;Text Key="Cancel"&gt;Abbrechen&lt;/Text&gt;...&lt;/Language&gt;
    /// </summary>
    public class LanguageFileInformation
    {
        internal LanguageFileInformation(FileInfo file, string name)
        {
            File = file;
            Name = name;
        }

        /// <summary>The language file; null for the built-in language.</summary>
        public FileInfo File { get; private set; }

        /// <summary>The display name (the file's Name attribute, else its file name).</summary>
        public string Name { get; private set; }

        /// <summary>Reads a language file, filling texts (key -> text) when given; throws when it is not one.</summary>
        internal static LanguageFileInformation Read(FileInfo file, Dictionary<string, string> texts)
        {
            XElement root = XDocument.Load(file.FullName).Root;
            if (root.Name.LocalName != "Language")
            {
                throw new InvalidDataException(file.FullName + " is not a language file.");
            }
            if (texts != null)
            {
                foreach (XElement text in root.Elements("Text"))
                {
                    string key = (string)text.Attribute("Key");
                    if (key != null) texts[key] = text.Value;
                }
            }
            string name = (string)root.Attribute("Name");
            return new LanguageFileInformation(file, string.IsNullOrWhiteSpace(name) ? Path.GetFileNameWithoutExtension(file.Name) : name);
        }

        /// <summary>Writes a language file whose texts equal their keys, for a translator to fill.</summary>
        internal static void Write(FileInfo file, string name, IEnumerable<string> keys)
        {
            new XDocument(new XElement("Language", new XAttribute("Name", name),
                keys.Select(key => new XElement("Text", new XAttribute("Key", key), key)))).Save(file.FullName);
        }
    }
}
