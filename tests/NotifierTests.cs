/*
 * Holds UI.Pump, the helper every UI test here uses to let the message loop run until a condition
 * holds. NotifierTests builds a Program from settings that point at a StandIn server and checks
 * what a poll shows, including a poll that fails first. NewMessageFormTests drives
 * NewMessageForm's links through reflection and reads its controls by name.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using OWANotifier;
using Xunit;
using Message = OWANotifier.Message;

namespace Tests
{
    public static class UI
    {
        /// <summary>
        /// Pumps messages until the condition holds or the seconds run out; returns the condition.
        /// </summary>
        public static bool Pump(Func<bool> until, double seconds = 10)
        {
            // The deadline uses wall-clock time, so the wait lasts about the given number of
            // seconds however long each pass of the loop takes.
            var end = DateTime.Now.AddSeconds(seconds);
            while (!until() && DateTime.Now < end)
            {
                // DoEvents handles pending window messages, including Windows Forms timer ticks,
                // which lets toaster animations advance on the test thread.
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // The condition is checked once more after the loop, so a condition that became true
            // during the last pass still counts.
            return until();
        }
    }

    public class NotifierTests
    {
        static NameValueCollection Settings(StandIn standIn)
        {
            // Uri, User, Domain and Password match the address and credentials the StandIn server
            // is built with. The certificate filename is left empty.
            return new NameValueCollection
            {
                { "Uri", standIn.Inbox.ToString() }, { "User", "jdoe" }, { "Domain", "EXAMPLE" }, { "Password", "secret" },
                { "X509CertificateFilename", "" }, { "PollInterval", "60" }
            };
        }

        [Fact]
        public void APollShowsTheUnreadMessagesNewestFirst()
        {
            // Two of the three mailbox lines carry the unread flag; the read line is the oldest.
            using (var standIn = new StandIn(
                "2026-12-11 14:02\tBob\tLunch\t2 KB\tunread\tbody",
                "2026-12-10 09:15\tAlice\tFigures\t12 KB\t\tbody",
                "2026-12-12 11:45\tCarol\tOffer\t5 KB\tunread\tbody").Start())
            {
                var program = new Program(Settings(standIn));
                program.Poll();
                // The form is taken from NewMessageForm.Instance after the poll, so it is the one
                // that poll showed.
                var form = NewMessageForm.Instance;

                Assert.True(UI.Pump(() => form.FormToaster.CompletelyShown));
                Assert.True(form.Visible);
                // Only the two unread lines appear, the newer of the two first; the read line is
                // left out.
                Assert.Equal(new[] { "Carol", "Bob" }, form.Messages.Select(m => m.From));
                // Disposing the NotifyIcon removes the icon from the tray before the StandIn
                // server is disposed.
                program.NotifyIcon.Dispose();
            }
        }

        [Fact]
        public void AFailedPollIsReportedAndTheNextPollRuns()
        {
            // The StandIn is built but not started, so nothing listens on its port and the first
            // poll fails.
            using (var standIn = new StandIn("2026-12-13 08:00\tDave\tNews\t1 KB\tunread\tbody"))
            {
                var program = new Program(Settings(standIn));
                program.Poll();

                // The failure is expected to surface as an error balloon tip with some text.
                Assert.Equal(ToolTipIcon.Error, program.NotifyIcon.BalloonTipIcon);
                Assert.NotEmpty(program.NotifyIcon.BalloonTipText);

                // Starting the server before polling again shows that a failed poll leaves the
                // program able to poll once more.
                standIn.Start();
                program.Poll();
                var form = NewMessageForm.Instance;
                Assert.True(UI.Pump(() => form.FormToaster.CompletelyShown));
                Assert.Equal("Dave", form.Messages.Single().From);
                program.NotifyIcon.Dispose();
            }
        }
    }

    public class NewMessageFormTests
    {
        /// <summary>
        /// OnLinkClicked is protected, so it is invoked through reflection with the link's first
        /// Link to stand for a user's click.
        /// </summary>
        static void Click(Form form, string linkName)
        {
            var link = (LinkLabel)form.Controls[linkName];
            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
        }

        static NewMessageForm Show(params Message[] messages)
        {
            // NewInstance is used here, unlike the Instance property read in NotifierTests. The
            // last test relies on it when it checks the earlier form's timer.
            var form = NewMessageForm.NewInstance;
            form.Messages = messages.ToList();
            form.Show();
            UI.Pump(() => form.FormToaster.CompletelyShown);
            return form;
        }

        static bool ShowsUnreadEnvelope(Form form)
        {
            // An opaque top-left pixel in the "pic" image is taken to mean the unread envelope; a
            // read message's image is expected to be transparent there.
            return ((Bitmap)((PictureBox)form.Controls["pic"]).Image).GetPixel(0, 0).A == 255;
        }

        [Fact]
        public void ArrowsMoveThroughTheMessagesAndTheEnvelopeFollowsTheList()
        {
            var received = new DateTime(2026, 12, 13, 9, 0, 0);
            var form = Show(
                new Message { From = "A", Subject = "one", Unread = true, Received = received },
                new Message { From = "B", Subject = "two", Unread = true, Received = received },
                new Message { From = "C", Subject = "three", Unread = true, Received = received });
            Control count = form.Controls["lblCount"], prev = form.Controls["lnkPrev"], next = form.Controls["lnkNext"];

            // The count is 1-based. Prev is disabled on the first message and Next on the last.
            Assert.Equal("1 of 3", count.Text);
            Assert.False(prev.Enabled);
            Assert.True(next.Enabled);
            Assert.True(ShowsUnreadEnvelope(form));

            Click(form, "lnkNext");
            Click(form, "lnkNext");
            Assert.Equal("3 of 3", count.Text);
            Assert.Equal("C", form.Controls["lblFrom"].Text);
            Assert.True(prev.Enabled);
            Assert.False(next.Enabled);

            Click(form, "lnkPrev");
            Assert.Equal("2 of 3", count.Text);
            Assert.True(prev.Enabled && next.Enabled);

            // rollTimer is private, so it is read through reflection before the next Show.
            // Afterwards the test checks that the earlier form's timer has been disposed.
            var rolling = (WinFormsUtil.SimpleTimer)typeof(NewMessageForm).GetField("rollTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            form = Show(new Message { From = "D", Subject = "read", Unread = false, Received = received });
            Assert.True(rolling.Disposed);
            // The only message is read, so the corner pixel is not opaque.
            Assert.False(ShowsUnreadEnvelope(form));
            Assert.Equal("1 of 1", form.Controls["lblCount"].Text);
        }
    }
}
