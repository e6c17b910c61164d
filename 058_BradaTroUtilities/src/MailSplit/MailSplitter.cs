using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MimeKit;

namespace BradaTro.Utilities.MailSplit
{
    /// <summary>
    /// Splits a stored MIME message (the .eml source of an archived mail) into its internet
    /// headers, its body and its attachments, handing the MIME parsing on to MimeKit. The source
    /// stream is read from its current position on first use and is left open: it belongs to the
    /// caller. Attachments are numbered from 0 in the order MimeKit lists them
    /// (MimeMessage.Attachments), the order in which the archive numbers them.
    /// </summary>
    public class MailSplitter
    {
        private const string _cat = "MailSplitter";

        private Stream source;
        private MimeMessage message;

        public MailSplitter(Stream source)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            this.source = source;
        }

        /// <summary>
        /// The message's header block as it stands in the source, folded lines kept, without the
        /// blank line that ends it.
        /// </summary>
        public string Headers
        {
            get
            {
                using (MemoryStream buffer = new MemoryStream())
                {
                    Message.Headers.WriteTo(FormatOptions.Default, buffer);
                    string headers = buffer.Length == 0 ? string.Empty : System.Text.Encoding.UTF8.GetString(buffer.GetBuffer(), 0, (int)buffer.Length);
                    return headers.TrimEnd('\r', '\n');
                }
            }
        }

        /// <summary>
        /// Writes the message body to destination, transfer-decoded and in its own charset: the
        /// HTML part when there is one, otherwise the plain text part. A message with neither
        /// writes nothing.
        /// </summary>
        public void GetBody(Stream destination)
        {
            if (destination == null)
                throw new ArgumentNullException("destination");

            List<TextPart> parts = Message.BodyParts.OfType<TextPart>().Where(p => !p.IsAttachment).ToList();
            TextPart body = parts.FirstOrDefault(p => p.IsHtml) ?? parts.FirstOrDefault(p => p.IsPlain) ?? parts.FirstOrDefault();
            if (body == null || body.Content == null)
            {
                Trace.WriteLine("GetBody: the message has no body part", _cat);
                return;
            }
            body.Content.DecodeTo(destination);
        }

        /// <summary>
        /// Writes attachment number attachmentId (from 0) to destination, transfer-decoded; an
        /// attached message is written as its MIME source.
        /// </summary>
        public void GetAttachment(int attachmentId, Stream destination)
        {
            if (destination == null)
                throw new ArgumentNullException("destination");

            List<MimeEntity> attachments = Message.Attachments.ToList();
            if (attachmentId < 0 || attachmentId >= attachments.Count)
                throw new ArgumentOutOfRangeException("attachmentId", attachmentId, String.Format("The message has {0} attachment(s).", attachments.Count));

            MimeEntity entity = attachments[attachmentId];
            MimePart part = entity as MimePart;
            if (part != null)
            {
                if (part.Content != null)
                    part.Content.DecodeTo(destination);
                return;
            }
            MessagePart attached = entity as MessagePart;
            if (attached != null && attached.Message != null)
            {
                attached.Message.WriteTo(destination);
                return;
            }
            entity.WriteTo(destination, true);
        }

        /// <summary>
        /// Releases the parsed message. The source stream stays open.
        /// </summary>
        public void Close()
        {
            if (message != null)
            {
                message.Dispose();
                message = null;
            }
            source = null;
        }

        private MimeMessage Message
        {
            get
            {
                if (message == null)
                {
                    if (source == null)
                        throw new ObjectDisposedException(_cat);
                    message = MimeMessage.Load(source, false);
                }
                return message;
            }
        }
    }
}
