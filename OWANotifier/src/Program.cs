namespace OWANotifier
{
    using System;
    using System.Collections.Specialized;
    using System.Configuration;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// The tray program: polls the inbox list on a timer and shows new unread mail in NewMessageForm.
    /// </summary>
    public class Program
    {
        public readonly NotifyIcon NotifyIcon = new NotifyIcon();
        readonly OWAMessageListRequest request = new OWAMessageListRequest();
        readonly Timer timer = new Timer();
        DateTime lastShown = DateTime.MinValue;

        public Program(NameValueCollection settings)
        {
            this.request.Uri = new Uri(settings["Uri"]);
            this.request.User = settings["User"];
            this.request.Domain = settings["Domain"];
            this.request.Password = settings["Password"];
            this.request.X509CertificateFilename = settings["X509CertificateFilename"];
            this.NotifyIcon.Icon = SystemIcons.Information;
            this.NotifyIcon.Text = "Mail";
            this.NotifyIcon.ContextMenu = new ContextMenu(new[] { new MenuItem("Exit", (s, e) => Application.Exit()) });
            this.NotifyIcon.Visible = true;
            this.timer.Interval = int.Parse(settings["PollInterval"]) * 1000;
            this.timer.Tick += (s, e) => this.Poll();
        }

        /// <summary>
        /// Requests the inbox list once; shows its unread messages when the newest of them is later
        /// than any shown before, and reports a failure in a balloon tip.
        /// </summary>
        public void Poll()
        {
            try
            {
                var unread = this.request.Request().Where(m => m.Unread).ToList();
                if (unread.Count > 0 && unread[0].Received > this.lastShown)
                {
                    this.lastShown = unread[0].Received;
                    var form = NewMessageForm.NewInstance;
                    form.Messages = unread;
                    form.Show();
                }
            }
            catch (Exception ex)
            {
                this.NotifyIcon.BalloonTipIcon = ToolTipIcon.Error;
                this.NotifyIcon.BalloonTipText = ex.Message;
                this.NotifyIcon.ShowBalloonTip(5000);
            }
        }

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            var program = new Program(ConfigurationManager.AppSettings);
            program.timer.Start();
            program.Poll();
            Application.Run();
            program.NotifyIcon.Dispose();
        }
    }
}
