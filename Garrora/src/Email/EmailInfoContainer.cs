using System.Collections.Generic;

namespace Garrora.Email
{
    /// <summary>
    /// One email to send: who it goes to, what it says and what is attached, either as files on
    /// disk or as streams held in memory.
    /// </summary>
    public class EmailInfoContainer
    {
        public string Sender { get; set; }
        public List<string> Recipients { get; set; } = new List<string>();
        public List<string> CC { get; set; } = new List<string>();
        public List<string> BCC { get; set; } = new List<string>();
        public string Subject { get; set; }
        public string Message { get; set; }
        public List<string> AttachmentFilenames { get; set; }
        public List<StreamAttachment> StreamAttachments { get; set; }
    }
}
