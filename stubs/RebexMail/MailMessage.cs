// Stand-in for Rebex.Mail (a paid library): a message read from MIME bytes by MimeKit, with its
// addresses, dates, subject, bodies and attachments as LanteRex.Droid reads them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;
using MimeKit.Utils;
using Rebex.Mime.Headers;

namespace Rebex.Mime.Headers
{
    public class MailDateTime
    {
        public MailDateTime(DateTimeOffset date) { OriginalTime = date.DateTime; }

        /// <summary>The time as written by the sender, in the sender's time zone.</summary>
        public DateTime OriginalTime { get; }
    }
}

namespace Rebex.Mail
{
    public class MailMessage
    {
        private MimeMessage _message = new MimeMessage();

        /// <summary>Reads a message (an .eml file's bytes); throws on data that is no message.</summary>
        public void Load(byte[] data) => _message = MimeMessage.Load(new MemoryStream(data));

        public InternetAddressList From => _message.From;
        public InternetAddressList To => _message.To;
        public InternetAddressList CC => _message.Cc;
        public string Subject => _message.Subject;

        /// <summary>The Date header, or null without one.</summary>
        public MailDateTime Date => _message.Headers.Contains(HeaderId.Date) ? new MailDateTime(_message.Date) : null;

        /// <summary>The date the newest Received header ends with, or null.</summary>
        public MailDateTime ReceivedDate
        {
            get
            {
                var received = _message.Headers.FirstOrDefault(h => h.Id == HeaderId.Received)?.Value;
                return received != null && DateUtils.TryParse(received.Substring(received.LastIndexOf(';') + 1), out var date)
                    ? new MailDateTime(date)
                    : null;
            }
        }

        public bool HasBodyText => _message.TextBody != null;
        public string BodyText => _message.TextBody;
        public bool HasBodyHtml => _message.HtmlBody != null;
        public string BodyHtml => _message.HtmlBody;

        public IEnumerable<Attachment> Attachments => _message.Attachments.Select(a => new Attachment(a)).ToList();
    }

    public class Attachment
    {
        private readonly MimeEntity _entity;

        internal Attachment(MimeEntity entity) { _entity = entity; }

        public string FileName => (_entity as MimePart)?.FileName ?? _entity.ContentDisposition?.FileName ?? _entity.ContentType.Name ?? "message.eml";

        /// <summary>The decoded content's size in bytes.</summary>
        public long GetContentLength()
        {
            using (var content = new MemoryStream())
            {
                Write(content);
                return content.Length;
            }
        }

        /// <summary>Writes the decoded content to the file.</summary>
        public void Save(string path)
        {
            using (var file = File.Create(path))
                Write(file);
        }

        private void Write(Stream stream)
        {
            if (_entity is MessagePart attached)
                attached.Message.WriteTo(stream);
            else
                ((MimePart)_entity).Content.DecodeTo(stream);
        }
    }
}
