/*
 * Checks HtmlTableParser on a small inbox-style table whose tags are written in mixed case. Header
 * cells name the DataTable's columns. The boolean argument chooses between each cell's raw markup
 * and its plain text. ParsePlainText strips tags, decodes entities, trims, and leaves markup-free
 * strings unchanged.
 */
using System.Data;
using System.Linq;
using OWANotifier;
using Xunit;

namespace Tests
{
    public class HtmlTableParserTests
    {
        /// <summary>
        /// The header's first cell is empty and its second wraps the name in &lt;b&gt;, while the
        /// data rows mix &lt;TR&gt;, &lt;Td&gt;, &lt;/tD&gt; and lower-case tags.
        /// </summary>
        const string Table = "<table class=\"lvw\">\r\n<tr><th></th><TH><b>From</b></TH><th>Subject</th></tr>\r\n"
            + "<TR><td><img src=\"msg-unread.gif\"></td><Td>Carol &amp; Sons</tD><TD><A href=\"Inbox/1.EML?Cmd=open\">2 &lt; 3</A></TD></TR>\r\n"
            + "<tr><td></td><td>Bob</td><td>Lunch</td></tr>\r\n</table>";

        [Fact]
        public void HeaderCellsNameTheColumnsAndEmptyOnesTakeTheDefaultName()
        {
            var dt = HtmlTableParser.TableToDataSet(Table, false).Tables[0];

            // The empty header cell falls back to "Column1", and the <b> around "From" is dropped
            // even with plain text off. The two data rows give two DataRows.
            Assert.Equal(new[] { "Column1", "From", "Subject" }, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(2, dt.Rows.Count);
        }

        [Fact]
        public void FalseKeepsEachCellsMarkupAndTrueGivesItsPlainText()
        {
            var raw = HtmlTableParser.TableToDataSet(Table, false).Tables[0].Rows[0];
            var plain = HtmlTableParser.TableToDataSet(Table, true).Tables[0].Rows[0];

            Assert.Equal("<img src=\"msg-unread.gif\">", raw[0]);
            Assert.Equal("<A href=\"Inbox/1.EML?Cmd=open\">2 &lt; 3</A>", raw["Subject"]);
            // In plain mode the image-only cell becomes an empty string, and the &amp; and &lt;
            // entities are decoded.
            Assert.Equal("", plain[0]);
            Assert.Equal("Carol & Sons", plain["From"]);
            Assert.Equal("2 < 3", plain["Subject"]);
        }

        [Fact]
        public void ParsePlainTextDropsTagsDecodesEntitiesAndLeavesPlainStringsAlone()
        {
            Assert.Equal("Tom & Jerry <tj@example.com>\u00a0\u00e9", HtmlTableParser.ParsePlainText(" <b>Tom &amp; Jerry</b> &lt;tj@example.com&gt;&nbsp;&eacute;&nbsp; "));
            // A URL with no tags or entities must come back character for character.
            Assert.Equal("http://localhost:8080/exchange/jdoe/Inbox/1.EML?Cmd=open", HtmlTableParser.ParsePlainText("http://localhost:8080/exchange/jdoe/Inbox/1.EML?Cmd=open"));
        }
    }
}
