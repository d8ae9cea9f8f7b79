// Stand-in for the Alvotor.Utilities.Extensions library: TimeSpan texts.
using System;
using System.Collections.Generic;

namespace Alvotor.Utilities.Extensions
{
    public static class TimeSpanExtensions
    {
        /// <summary>
        /// "1 h 5 min 3 s": the non-zero parts from days to seconds ("0 s" for less than one).
        /// </summary>
        public static string ToPrettyString(this TimeSpan ts)
        {
            var parts = new List<string>();
            if (ts.Days != 0) parts.Add(ts.Days + " d");
            if (ts.Hours != 0) parts.Add(ts.Hours + " h");
            if (ts.Minutes != 0) parts.Add(ts.Minutes + " min");
            if (ts.Seconds != 0 || parts.Count == 0) parts.Add(ts.Seconds + " s");
            return string.Join(" ", parts);
        }
    }
}
