namespace EltaTo.AMS.VideoImportUtility2.UI.Tools
{
    using System;
    using System.Windows.Controls;

    /// <summary>The list view tool.</summary>
    public static class ListViewTool
    {
        /// <summary>Get a column with its header as content text.</summary>
        /// <param name="lv">The lv.</param>
        /// <param name="content">The content.</param>
        /// <returns>The column.</returns>
        public static GridViewColumn GetColumn(ListView lv, string content)
        {
            if (lv == null)
            {
                throw new ArgumentNullException("listview");
            }

            var view = lv.View as GridView;
            if (view == null)
            {
                throw new ArgumentException("Listview view must be a Gridview");
            }

            foreach (GridViewColumn column in view.Columns)
            {
                // A header that is the string itself matches, as does a GridViewColumnHeader
                // whose Content is that string.
                if (Equals(column.Header, content))
                {
                    return column;
                }

                var header = column.Header as GridViewColumnHeader;
                if (header != null)
                {
                    // The static Equals compares strings by value, and a null content matches a
                    // header whose Content is null.
                    if (Equals(header.Content, content))
                    {
                        return column;
                    }
                }
            }

            // The first matching column is returned. A null result means no column matched; it is
            // not an error.
            return null;
        }

        /// <summary>The get column.</summary>
        /// <param name="lv">The lv.</param>
        /// <param name="content">The content.</param>
        /// <param name="header">The header.</param>
        /// <returns>The column given the content.</returns>
        public static GridViewColumn GetColumn(ListView lv, string content, out GridViewColumnHeader header)
        {
            if (lv == null)
            {
                throw new ArgumentNullException("listview");
            }

            var view = lv.View as GridView;
            if (view == null)
            {
                throw new ArgumentException("Listview view must be a Gridview");
            }

            // header stays null unless a column matches.
            header = null;
            foreach (GridViewColumn column in view.Columns)
            {
                var columnHeader = column.Header as GridViewColumnHeader;
                if (columnHeader != null)
                {
                    if (Equals(columnHeader.Content, content))
                    {
                        header = columnHeader;
                        return column;
                    }
                }
            }

            header = null;
            return null;
        }
    }
}
