// Stand-in for the Alvotor.Utilities.ConfigurationSerializer library: saves and loads a settings object as XML, reading tolerantly.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Alvotor.Utilities.ConfigurationSerializer
{
    public static class ConfigurationTool<T>
    {
        private static readonly PropertyInfo[] Members = typeof(T)
            .GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(p => p.IsDefined(typeof(RobustConfigurationMemberAttribute), true))
            .ToArray();

        private static XNamespace Ns
        {
            get { return Contract?.Namespace ?? ""; }
        }

        private static RobustConfigurationContractAttribute Contract
        {
            get { return typeof(T).GetCustomAttribute<RobustConfigurationContractAttribute>(); }
        }

        /// <summary>
        /// Writes one element per member; null values are left out (they load as the default).
        /// </summary>
        public static void SaveToRobustFile(FileInfo file, T item)
        {
            var root = new XElement(Ns + (Contract?.Name ?? typeof(T).Name));
            foreach (PropertyInfo p in Members)
            {
                object value = p.GetValue(item);
                if (value != null)
                {
                    root.Add(new XElement(Ns + p.Name, Format(value)));
                }
            }
            new XDocument(root).Save(file.FullName);
        }

        /// <summary>
        /// Reads a file written by SaveToRobustFile: unknown elements are ignored, missing or
        /// unreadable values keep the default. A missing file or one that is not such XML throws.
        /// </summary>
        public static T LoadFromRobustFile(FileInfo file)
        {
            XElement root = XDocument.Load(file.FullName).Root;
            string name = Contract?.Name ?? typeof(T).Name;
            if (root == null || root.Name.LocalName != name)
            {
                throw new InvalidDataException(file.FullName + " holds no " + name + ".");
            }
            T item = (T)Activator.CreateInstance(typeof(T), true);
            foreach (PropertyInfo p in Members)
            {
                XElement e = root.Elements().FirstOrDefault(x => x.Name.LocalName == p.Name);
                if (e == null || !p.CanWrite)
                {
                    continue;
                }
                try
                {
                    p.SetValue(item, Parse(p.PropertyType, e.Value));
                }
                catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException || ex is InvalidCastException)
                {
                }
            }
            return item;
        }

        private static string Format(object value)
        {
            FileInfo f = value as FileInfo;
            if (f != null)
            {
                return f.FullName;
            }
            IFormattable fm = value as IFormattable;
            return fm != null ? fm.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }

        private static object Parse(Type t, string s)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            if (t == typeof(string))
            {
                return s;
            }
            if (t == typeof(FileInfo))
            {
                return s.Trim().Length == 0 ? null : new FileInfo(s.Trim());
            }
            if (t.IsEnum)
            {
                return Enum.Parse(t, s.Trim(), true);
            }
            if (t == typeof(Guid))
            {
                return Guid.Parse(s);
            }
            return Convert.ChangeType(s.Trim(), t, CultureInfo.InvariantCulture);
        }
    }
}
