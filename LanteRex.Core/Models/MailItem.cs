/*
 * Holds one mail message as plain properties: its file id, name and version, addresses, subject,
 * body, dates kept as strings, a saved flag and its attachments as file items.
 */
using System.Collections.Generic;
namespace LanteRex.Core.Models
{
    public class MailItem
    {
        public int FileId { get; set; }
        public string FileName { get; set; }
        public int Version { get; set; }
        public string Date { get; set; }
        public string ReceivedDate { get; set; }
        public string To { get; set; }
        public string From { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string Cc { get; set; }

        public bool Saved { get; set; }
        public IEnumerable<FileItem> Attachments { get; set; }

    }
}
