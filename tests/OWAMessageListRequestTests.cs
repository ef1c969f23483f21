/*
 * Provides the StandIn fixture and checks what OWAMessageListRequest reads from it. StandIn writes
 * the given lines to a temporary mailbox file, picks a free local port and builds an OWAServer
 * with fixed credentials. Start begins serving and Dispose stops the server and deletes the file.
 * The assembly attribute makes xUnit run all tests one after another, so tests that touch shared
 * UI state such as NewMessageForm.Instance, Cursor.Position and
 * Control.CheckForIllegalCrossThreadCalls never overlap.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using OWANotifier;
using OWAStubServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Sets up the stand-in OWA server on a free local port over a mailbox file that the test writes.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates an empty file and returns its name. The constructor then
        /// overwrites that file with the given lines.
        /// </summary>
        public readonly string Mailbox = Path.GetTempFileName();
        public readonly string Prefix;
        readonly OWAServer server;

        public StandIn(params string[] mailboxLines)
        {
            File.WriteAllLines(this.Mailbox, mailboxLines);
            // Binding to port 0 lets the system choose a free loopback port. The port is read, and
            // the probe is stopped to release it for the HttpListener prefix.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            this.Prefix = "http://localhost:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            this.server = new OWAServer(this.Prefix, this.Mailbox, "EXAMPLE\\jdoe", "secret");
        }

        public StandIn Start()
        {
            this.server.Start();
            return this;
        }

        public Uri Inbox
        {
            // The path ends in "/Inbox/" and carries Cmd=contents, the two things OWAServer.Serve
            // checks before it returns the inbox page.
            get { return new Uri(this.Prefix + "exchange/jdoe/Inbox/?Cmd=contents"); }
        }

        public OWAMessageListRequest Request(string password)
        {
            // With the password the server was built with, the request is answered. Any other
            // password gets a 401, as the second test checks.
            return new OWAMessageListRequest { Uri = this.Inbox, User = "jdoe", Domain = "EXAMPLE", Password = password };
        }

        public void Dispose()
        {
            this.server.Stop();
            File.Delete(this.Mailbox);
        }
    }

    public class OWAMessageListRequestTests
    {
        [Fact]
        public void RequestReturnsTheInboxNewestFirst()
        {
            // The file lists the messages as oldest, newest, middle, and includes one read
            // message.
            using (var standIn = new StandIn(
                "2026-12-10 09:15\tAlice <alice@example.com>\tFigures\t12 KB\tattachment\tbody",
                "2026-12-12 11:45\tCarol & Sons\tOffer: 2 < 3\t5 KB\tunread,high\tbody",
                "2026-12-11 14:02\tBob\tLunch\t2 KB\tunread\tbody").Start())
            {
                var messages = standIn.Request("secret").Request();

                // The result is ordered newest first and, unlike the notifier's poll, still
                // includes the read message.
                Assert.Equal(new[] { "Carol & Sons", "Bob", "Alice <alice@example.com>" }, messages.Select(m => m.From));
                var carol = messages[0];
                Assert.Equal("Offer: 2 < 3", carol.Subject);
                Assert.True(carol.Unread);
                Assert.False(carol.HasAttachments);
                Assert.Equal("high", carol.Importance);
                Assert.Equal(new DateTime(2026, 12, 12, 11, 45, 0), carol.Received);
                Assert.Equal("5 KB", carol.Size);
                // The newest message is the file's second line, so its link is 2.EML. The id comes
                // from the line's place in the file, not from its place in the sorted list.
                Assert.Equal(standIn.Prefix + "exchange/jdoe/Inbox/2.EML?Cmd=open", carol.Url);
                var alice = messages[2];
                Assert.False(alice.Unread);
                Assert.True(alice.HasAttachments);
                Assert.Equal("", alice.Importance);
                // WebClient answers the server's Basic challenge with these credentials. The
                // message page must show the subject HTML-encoded. Opening it also drops the
                // unread flag in the mailbox file.
                Assert.Contains("Offer: 2 &lt; 3", new WebClient { Credentials = new NetworkCredential("jdoe", "secret", "EXAMPLE") }.DownloadString(carol.Url));
            }
        }

        [Fact]
        public void RequestWithAWrongPasswordFailsWith401()
        {
            using (var standIn = new StandIn("2026-12-10 09:15\tAlice\tFigures\t12 KB\tunread\tbody").Start())
            {
                // The 401 reaches the caller as a WebException whose Response carries the status
                // code.
                var ex = Assert.Throws<WebException>(() => standIn.Request("wrong").Request());
                Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)ex.Response).StatusCode);
            }
        }
    }
}
