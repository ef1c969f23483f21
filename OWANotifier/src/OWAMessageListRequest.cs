namespace OWANotifier
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Security.Cryptography.X509Certificates;
    using System.Data;
    using System.Text.RegularExpressions;
    using System.ComponentModel;

    public class OWAMessageListRequest
    {
        /// <summary>
        /// Gets the X509 certificate filename.
        /// </summary>
        /// <value>The X509 certificate filename.</value>
        public string X509CertificateFilename { get ; set; }
        /// <summary>
        /// Gets the URI.
        /// </summary>
        /// <value>The URI.</value>
        public Uri Uri { get; set; }
        /// <summary>
        /// User name.
        /// </summary>
        /// <value>The user.</value>
        public string User { get; set; }
        /// <summary>
        /// Target domain.
        /// </summary>
        /// <value>The domain.</value>
        public string Domain { get; set; }
        /// <summary>
        /// Password.
        /// </summary>
        /// <value>The password.</value>
        public string Password { get; set; }

        /// <summary>
        /// Requests this instance.
        /// </summary>
        /// <returns>IList{Message}.</returns>
        public IList<Message> Request()
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(this.Uri);
            if (!string.IsNullOrEmpty(this.X509CertificateFilename))
            {
                var cert = new X509Certificate(this.X509CertificateFilename);
                webRequest.ClientCertificates.Add(cert);
            }
            webRequest.PreAuthenticate = true;
            webRequest.Credentials = new NetworkCredential(this.User, this.Password, this.Domain);
            webRequest.CookieContainer = new CookieContainer();
            string text;
            using (var webResponse = webRequest.GetResponse())
            {
                using (var stream = new StreamReader(webResponse.GetResponseStream()))
                {
                    text = stream.ReadToEnd();
                }
            }

            // The message list is taken to be the first table that follows a blank line in the
            // page; if none is found, startOfTable is -1 and the Substring below throws.
            int startOfTable = text.IndexOf("\r\n\r\n<TABLE");
            // Converts the end index into a length for Substring, e.g. a table starting at 100
            // whose closing tag starts at 500 gives 500 + 8 - 100 = 408.
            int lengthOfTable = text.IndexOf("</TABLE>", startOfTable + 1) + "</TABLE>".Length - startOfTable;
            text = text.Substring(startOfTable, lengthOfTable);
            var dt = HtmlTableParser.TableToDataSet(text, false).Tables[0];
            // The first five columns get fixed names by position; the From, Subject, Received
            // and Size columns read later must already carry those names from the table
            // itself.
            dt.Columns[0].ColumnName = "Link";
            dt.Columns[1].ColumnName = "Importance";
            dt.Columns[2].ColumnName = "Status";
            dt.Columns[3].ColumnName = "Flag";
            dt.Columns[4].ColumnName = "Attachments";

            // The status, importance and attachment cells are reduced to fixed markers because
            // the Message mapping below compares against exactly these strings.
            foreach (DataRow dr in dt.Rows)
            {
                if (dr["Status"].ToString().Contains("msg-unread"))
                    dr["Status"] = "unread";
                else
                    dr["Status"] = "";

                if (dr["Importance"].ToString().Contains("imp-high"))
                    dr["Importance"] = "high";
                else
                    dr["Importance"] = "";

                if (dr["Attachments"].ToString().Contains("paperclip"))
                    dr["Attachments"] = "attachments";
                else
                    dr["Attachments"] = "";

                var re = new Regex("href=\\\"Inbox/.*Cmd=open\\\"");
                if (re.Match(dr[6].ToString()).Success)
                {         
                    // Pulls the relative Inbox link out of the seventh cell's markup, dropping
                    // "href=" and the quotes, then resolves it one level above the request
                    // URI.
                    dr["Link"] = re.Match(dr[6].ToString()).Value.Substring("href=".Length).Trim('"');
                    dr["Link"] = new Uri(this.Uri, "..\\" + dr["Link"].ToString()).ToString();
                }

                // Strips the markup from every cell, including those already rewritten, so the
                // values passed to Message are plain text.
                for (int i = 0; i < dr.ItemArray.Length; i++)
                {
                    dr[i] = HtmlTableParser.ParsePlainText(dr[i].ToString());
                }
            }


            // Newest messages come first; DateTime.Parse uses the current culture, so an
            // unparsable Received value throws and no list is returned.
            return new BindingList<Message>(dt.AsEnumerable().Select(dr =>
                                      new Message()
                {
                    Unread = dr["Status"].ToString() == "unread",
                    HasAttachments = dr["Attachments"].ToString() == "attachments",
                    From = dr["From"].ToString(),
                    Subject = dr["Subject"].ToString(),
                    Importance = dr["Importance"].ToString(),
                    Received = DateTime.Parse(dr["Received"].ToString()),
                    Size = dr["Size"].ToString(),
                    Url = dr["Link"].ToString()
                }).OrderByDescending(m => m.Received).ToList());
        }
    }
}
