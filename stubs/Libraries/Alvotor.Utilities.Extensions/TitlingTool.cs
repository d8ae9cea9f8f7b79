// Stand-in for the titling part of the Alvotor.Utilities.Extensions library: sort titles.
using System;

namespace Alvotor.Utilities.Extensions
{
    public static class TitlingTool
    {
        private static readonly string[] Articles = { "The", "A", "An" };

        /// <summary>The sort title of a display title: a leading English article moves to the end ("The Matrix" -> "Matrix, The").</summary>
        public static string StrU_ForSortingPurposes(string title)
        {
            if (title == null) return null;
            string trimmed = title.Trim();
            foreach (string article in Articles)
            {
                if (trimmed.Length > article.Length + 1
                    && trimmed.StartsWith(article + " ", StringComparison.OrdinalIgnoreCase))
                {
                    return trimmed.Substring(article.Length + 1).TrimStart() + ", " + trimmed.Substring(0, article.Length);
                }
            }
            return trimmed;
        }
    }
}
