using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using ML.NS;
using MimeKit;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MailOut.Tests
{
	public class NotificationTests
	{
		public NotificationTests()
		{
			QueueFile.ClearPickup();
		}

		[Fact]
		public void TestMailFromTemplateIsQueuedForTheSmtpSender()
		{
			Hashtable parameters = new Hashtable();
			parameters.Add("[ADDRESS]", "admin@example.test");
			using (NotificationObject not = new NotificationObject("http://templates.landetro.com/mailarchiver/testsuccessful"))
			{
				MessageEnvelope env = new MessageEnvelope();
				env.Sender = "admin@example.test";
				env.AddRecipient("admin@example.test");
				not.ResolveTemplates(parameters);
				not.Submit(env);
			}

			string data;
			var commands = QueueFile.Parse(QueueFile.Single(), out data);
			Assert.Equal(new[] { "MAIL FROM: <admin@example.test>", "RCPT TO: <admin@example.test>", "DATA" }, commands);
			MimeMessage message = QueueFile.Message(data);
			Assert.Equal("MailArchiver: test message", message.Subject);
			Assert.Equal("admin@example.test", message.To.Mailboxes.Single().Address);
			Assert.Equal("admin@example.test", message.From.Mailboxes.Single().Address);
			Assert.Contains("sent it to admin@example.test", message.TextBody);
			Assert.DoesNotContain("[ADDRESS]", message.TextBody);
		}

		[Fact]
		public void LocaleWithoutItsOwnTemplateFallsBackAndMissingTemplateFails()
		{
			using (NotificationObject not = new NotificationObject("http://templates.landetro.com/mailarchiver/de/poolreminder"))
			{
				MessageEnvelope env = new MessageEnvelope();
				env.Sender = "admin@example.test";
				env.AddRecipient("ops@example.test");
				Hashtable values = new Hashtable();
				values["[POOLDB]"] = "Pool_012027";
				not.ResolveTemplates(values);
				not.Submit(env);
			}
			string data;
			QueueFile.Parse(QueueFile.Single(), out data);
			Assert.Contains("Pool_012027", QueueFile.Message(data).TextBody);

			Assert.Throws<FileNotFoundException>(() => new NotificationObject("http://templates.landetro.com/mailarchiver/nosuchtemplate"));
		}

		[Fact]
		public void CompressedStoreSourceIsForwardedAsAttachment()
		{
			string original = "From: a@example.test\r\nTo: b@example.test\r\nSubject: Quarterly\r\n\r\nline one\r\n.hidden dot line\r\n";
			byte[] gz = Gzip(Encoding.ASCII.GetBytes(original));
			using (NotificationObject notif = new NotificationObject("http://templates.landetro.com/mailarchiver/forwardemail"))
			{
				MessageEnvelope me = new MessageEnvelope();
				me.Sender = "admin@example.test";
				me.AddRecipient("user@example.test");
				using (AttachmentObject model = notif.AddAttachment("message/rfc822", "ma_7.eml", true))
				{
					// Written in chunks, as the store hands it out.
					model.Write(gz.Take(10).ToArray());
					model.Write(gz.Skip(10).ToArray());
					model.Flush();
				}
				notif["x-bradatro-ticket"] = "T-1";
				Hashtable stamp = new Hashtable();
				stamp["[SUBJECT]"] = "Quarterly";
				stamp["[USER]"] = "Ann";
				notif.ResolveTemplates(stamp);
				notif.Submit(me);
			}

			string data;
			QueueFile.Parse(QueueFile.Single(), out data);
			Assert.Contains("\r\n..hidden dot line\r\n", data);
			MimeMessage message = QueueFile.Message(data);
			Assert.Equal("FW: Quarterly", message.Subject);
			Assert.Equal("T-1", message.Headers["x-bradatro-ticket"]);
			MessagePart attached = message.Attachments.OfType<MessagePart>().Single();
			Assert.Equal("ma_7.eml", attached.ContentDisposition.FileName);
			Assert.Equal("Quarterly", attached.Message.Subject);
			Assert.Contains(".hidden dot line", attached.Message.TextBody);
		}

		[Fact]
		public void RestoredMessageIsQueuedAsItIsWithNewMessageId()
		{
			string original = "From: a@example.test\r\nTo: b@example.test\r\nMessage-ID: <old@example.test>\r\nSubject: Kept\r\n\r\nbody\r\n";
			using (MessageObject input = new MessageObject(true))
			{
				MessageEnvelope me = new MessageEnvelope();
				me.Sender = "admin@example.test";
				me.AddRecipient("restore@example.test");
				input.Write(Gzip(Encoding.ASCII.GetBytes(original)));
				input.Flush();
				input["Message-ID"] = "<new@mailarchiver>";
				input["X-Original-Message-ID"] = "<old@example.test>";
				input.Submit(me);
			}
			string data;
			var commands = QueueFile.Parse(QueueFile.Single(), out data);
			Assert.Equal("RCPT TO: <restore@example.test>", commands[1]);
			MimeMessage message = QueueFile.Message(data);
			Assert.Equal("new@mailarchiver", message.MessageId);
			Assert.Equal("<old@example.test>", message.Headers["X-Original-Message-ID"]);
			Assert.Equal("b@example.test", message.To.Mailboxes.Single().Address);
			Assert.Equal("Kept", message.Subject);
		}

		private static byte[] Gzip(byte[] data)
		{
			MemoryStream ms = new MemoryStream();
			using (GZipStream zip = new GZipStream(ms, CompressionMode.Compress, true))
				zip.Write(data, 0, data.Length);
			return ms.ToArray();
		}
	}
}
