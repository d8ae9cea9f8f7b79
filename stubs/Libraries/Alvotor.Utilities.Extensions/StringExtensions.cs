// Stand-in for the Alvotor.Utilities.Extensions library: string and string-list helpers.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Alvotor.Utilities.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// True for null, "" and white space only.
        /// </summary>
        public static bool IsNullOrReallyEmpty(this string s)
        {
            return string.IsNullOrWhiteSpace(s);
        }

        /// <summary>
        /// The integer the text holds, or defaultValue when it holds none.
        /// </summary>
        public static int ToIntDef(this string s, int defaultValue)
        {
            int result;
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        /// <summary>
        /// Joins the entries with separator; lineLimit &gt; 0 keeps that many and ends with "..."
        /// when there were more; skipEmpty leaves out blank entries.
        /// </summary>
        public static string ToString_SeparatedBy(this IEnumerable<string> list, string separator, int lineLimit, bool skipEmpty)
        {
            if (list == null)
            {
                return "";
            }
            List<string> items = list.Where(s => !skipEmpty || !s.IsNullOrReallyEmpty()).ToList();
            if (lineLimit > 0 && items.Count > lineLimit)
            {
                items = items.Take(lineLimit).Append("...").ToList();
            }
            return string.Join(separator, items);
        }
    }
}
