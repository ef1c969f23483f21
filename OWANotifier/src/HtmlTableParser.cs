namespace OWANotifier
{
    using System.Data;
    using System.Net;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Turns one HTML table into a DataTable: the first row names the columns, each further row
    /// becomes a data row.
    /// </summary>
    public static class HtmlTableParser
    {
        static readonly Regex RowRegex = new Regex("<TR[^>]*>(.*?)</TR>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex CellRegex = new Regex("<T[HD][^>]*>(.*?)</T[HD]>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex TagRegex = new Regex("<[^>]*>", RegexOptions.Singleline);

        /// <summary>
        /// Parses the table in the html; with plainText false each cell keeps its inner HTML,
        /// with true it holds the cell's plain text.
        /// </summary>
        public static DataSet TableToDataSet(string html, bool plainText)
        {
            var ds = new DataSet();
            var dt = ds.Tables.Add();
            foreach (Match row in RowRegex.Matches(html))
            {
                var cells = CellRegex.Matches(row.Groups[1].Value);
                if (dt.Columns.Count == 0)
                {
                    // An empty header name makes DataTable give the column its default name.
                    foreach (Match cell in cells)
                        dt.Columns.Add(ParsePlainText(cell.Groups[1].Value));
                    continue;
                }

                var dr = dt.NewRow();
                for (int i = 0; i < cells.Count && i < dt.Columns.Count; i++)
                {
                    string value = cells[i].Groups[1].Value;
                    dr[i] = plainText ? ParsePlainText(value) : value;
                }
                dt.Rows.Add(dr);
            }
            return ds;
        }

        /// <summary>
        /// Drops the tags, decodes the entities and trims the text.
        /// </summary>
        public static string ParsePlainText(string html)
        {
            return WebUtility.HtmlDecode(TagRegex.Replace(html, "")).Trim();
        }
    }
}
