using System;
using System.IO;
using System.Text;
using BradaTro.Utilities.MailSplit;
using Xunit;

namespace StoreDal.Tests
{
    public class MailSplitterTests
    {
        private const string Source =
            "From: Ann <ann@example.org>\r\n" +
            "To: Bob <bob@example.org>\r\n" +
            "Subject: Quarterly report\r\n" +
            "MIME-Version: 1.0\r\n" +
            "Content-Type: multipart/mixed; boundary=\"outer\"\r\n" +
            "\r\n" +
            "--outer\r\n" +
            "Content-Type: multipart/alternative; boundary=\"inner\"\r\n" +
            "\r\n" +
            "--inner\r\n" +
            "Content-Type: text/plain; charset=us-ascii\r\n" +
            "\r\n" +
            "Plain body\r\n" +
            "--inner\r\n" +
            "Content-Type: text/html; charset=us-ascii\r\n" +
            "Content-Transfer-Encoding: quoted-printable\r\n" +
            "\r\n" +
            "<p>HTML=20body</p>\r\n" +
            "--inner--\r\n" +
            "--outer\r\n" +
            "Content-Type: application/octet-stream; name=\"data.bin\"\r\n" +
            "Content-Disposition: attachment; filename=\"data.bin\"\r\n" +
            "Content-Transfer-Encoding: base64\r\n" +
            "\r\n" +
            "AAECAwQ=\r\n" +
            "--outer--\r\n";

        private static MemoryStream Open()
        {
            return new MemoryStream(Encoding.ASCII.GetBytes(Source));
        }

        [Fact]
        public void BodyIsTheDecodedHtmlPart()
        {
            MemoryStream body = new MemoryStream();
            MailSplitter splitter = new MailSplitter(Open());
            splitter.GetBody(body);
            splitter.Close();
            Assert.Equal("<p>HTML body</p>", Encoding.ASCII.GetString(body.ToArray()).TrimEnd());
        }

        [Fact]
        public void AttachmentIsDecodedAndCountedFromZero()
        {
            MemoryStream attachment = new MemoryStream();
            MailSplitter splitter = new MailSplitter(Open());
            splitter.GetAttachment(0, attachment);
            Assert.Equal(new byte[] { 0, 1, 2, 3, 4 }, attachment.ToArray());
            Assert.Throws<ArgumentOutOfRangeException>(() => splitter.GetAttachment(1, new MemoryStream()));
        }

        [Fact]
        public void HeadersEndBeforeTheBodyAndSourceStaysOpen()
        {
            MemoryStream source = Open();
            MailSplitter splitter = new MailSplitter(source);
            string headers = splitter.Headers;
            splitter.Close();
            Assert.StartsWith("From: Ann <ann@example.org>", headers);
            Assert.Contains("Subject: Quarterly report", headers);
            Assert.DoesNotContain("Plain body", headers);
            Assert.True(source.CanRead);
        }
    }
}
