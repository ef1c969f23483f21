namespace OWANotifier
{
    using System;

    /// <summary>
    /// One row of the OWA inbox list, as OWAMessageListRequest builds it and NewMessageForm binds it.
    /// </summary>
    public class Message
    {
        public bool Unread { get; set; }
        public bool HasAttachments { get; set; }
        public string From { get; set; }
        public string Subject { get; set; }
        public string Importance { get; set; }
        public DateTime Received { get; set; }
        public string Size { get; set; }
        public string Url { get; set; }

        /// <summary>
        /// True when the message has a link to open it.
        /// </summary>
        public bool HasUrl
        {
            get { return !string.IsNullOrEmpty(this.Url); }
        }
    }
}
