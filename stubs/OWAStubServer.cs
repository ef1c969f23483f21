// Stand-in for an Outlook Web Access server, which can't be had here: it serves the inbox list
// page and the message pages that OWAMessageListRequest reads, behind HTTP Basic credentials,
// computed from a mailbox file that is read again at each request.
// Mailbox file: one message a line, tab-separated: received, from, subject, size, flags
// (comma-separated: unread, high, attachment), body.
namespace OWAStubServer
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;

    public class OWAServer
    {
        readonly HttpListener listener = new HttpListener();
        readonly string mailbox;
        readonly string credentials;

        /// <summary>
        /// Serves on the prefix, e.g. http://localhost:8080/, accepting DOMAIN\user and password.
        /// </summary>
        public OWAServer(string prefix, string mailbox, string user, string password)
        {
            this.listener.Prefixes.Add(prefix);
            this.mailbox = mailbox;
            this.credentials = user + ":" + password;
        }

        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:8080/";
            var server = new OWAServer(prefix, args.Length > 1 ? args[1] : "mailbox.txt",
                args.Length > 2 ? args[2] : "EXAMPLE\\jdoe", args.Length > 3 ? args[3] : "secret");
            server.Start();
            Console.WriteLine("OWA stand-in serving on " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            this.listener.Start();
            new Thread(() =>
            {
                while (this.listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = this.listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    this.Serve(context);
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            this.listener.Close();
        }

        void Serve(HttpListenerContext context)
        {
            var response = context.Response;
            string auth = context.Request.Headers["Authorization"] ?? "";
            string sent = auth.StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6))) : null;
            string path = context.Request.Url.AbsolutePath;
            string cmd = context.Request.QueryString["Cmd"];
            string page = null;
            if (sent != this.credentials)
            {
                response.StatusCode = 401;
                response.AddHeader("WWW-Authenticate", "Basic realm=\"OWA\"");
            }
            else if (path.EndsWith("/Inbox/") && cmd == "contents")
            {
                page = this.InboxPage();
            }
            else if (path.EndsWith(".EML") && path.Contains("/Inbox/") && cmd == "open")
            {
                page = this.MessagePage(path.Substring(path.LastIndexOf('/') + 1).Replace(".EML", ""));
            }
            if (page == null && response.StatusCode != 401)
            {
                response.StatusCode = 404;
            }
            byte[] body = Encoding.UTF8.GetBytes(page ?? "");
            response.ContentType = "text/html; charset=utf-8";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        string[][] ReadMailbox()
        {
            return File.ReadAllLines(this.mailbox).Where(l => l.Trim().Length > 0).Select(l => l.Split('\t')).ToArray();
        }

        static string Cell(string html)
        {
            return "<TD>" + html + "</TD>";
        }

        static string Enc(string text)
        {
            return WebUtility.HtmlEncode(text);
        }

        string InboxPage()
        {
            var page = new StringBuilder("<HTML><HEAD><TITLE>Inbox</TITLE></HEAD><BODY>\r\n<H1>Inbox</H1>\r\n\r\n<TABLE class=\"lvw\">\r\n");
            page.Append("<TR><TH></TH><TH></TH><TH></TH><TH></TH><TH></TH><TH>From</TH><TH>Subject</TH><TH>Received</TH><TH>Size</TH></TR>\r\n");
            var messages = this.ReadMailbox();
            for (int i = 0; i < messages.Length; i++)
            {
                string[] m = messages[i];
                string flags = m[4];
                page.Append("<TR>")
                    .Append(Cell("<INPUT type=\"checkbox\" name=\"MsgID\" value=\"" + (i + 1) + "\">"))
                    .Append(Cell(flags.Contains("high") ? "<IMG src=\"imp-high.gif\">" : ""))
                    .Append(Cell("<IMG src=\"" + (flags.Contains("unread") ? "msg-unread.gif" : "msg-read.gif") + "\">"))
                    .Append(Cell(""))
                    .Append(Cell(flags.Contains("attachment") ? "<IMG src=\"paperclip.gif\">" : ""))
                    .Append(Cell(Enc(m[1])))
                    .Append(Cell("<A href=\"Inbox/" + (i + 1) + ".EML?Cmd=open\">" + Enc(m[2]) + "</A>"))
                    .Append(Cell(DateTime.Parse(m[0], CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)))
                    .Append(Cell(Enc(m[3])))
                    .Append("</TR>\r\n");
            }
            return page.Append("</TABLE>\r\n</BODY></HTML>\r\n").ToString();
        }

        /// <summary>
        /// The message with the 1-based id, which is marked read in the mailbox file.
        /// </summary>
        string MessagePage(string id)
        {
            int index;
            var messages = this.ReadMailbox();
            if (!int.TryParse(id, out index) || index < 1 || index > messages.Length)
                return null;
            string[] m = messages[index - 1];
            m[4] = string.Join(",", m[4].Split(',').Where(f => f.Trim() != "unread"));
            File.WriteAllLines(this.mailbox, messages.Select(l => string.Join("\t", l)));
            return "<HTML><HEAD><TITLE>" + Enc(m[2]) + "</TITLE></HEAD><BODY>\r\n<P>From: " + Enc(m[1]) + "<BR>Subject: " + Enc(m[2])
                + "<BR>Received: " + Enc(m[0]) + "</P>\r\n<P>" + Enc(m.Length > 5 ? m[5] : "") + "</P>\r\n</BODY></HTML>\r\n";
        }
    }
}
