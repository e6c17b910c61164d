using System;
using System.IO;
using System.Reflection;
using System.Text;
using nsoftware.IPWorksSSL;
using Xunit;

namespace IPWorksSSL.Tests
{
	/// <summary>
	/// Smtps as the SMTP sender uses it: connect, ProcessQueue over a queue folder, disconnect.
	/// </summary>
	public class SmtpsTests : IDisposable
	{
		private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
		private readonly string queue;
		private readonly SmtpSink sink = new SmtpSink();

		public SmtpsTests()
		{
			queue = Path.Combine(Path.GetTempPath(), "smtps-queue-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(queue);
		}

		public void Dispose()
		{
			sink.Dispose();
			Directory.Delete(queue, true);
		}

		/// <summary>A queue file: command lines up to DATA, then the message ending with ".".</summary>
		private string Queue(string name, string to, byte[] body)
		{
			string path = Path.Combine(queue, name + ".queued");
			using (FileStream file = File.Create(path))
			{
				byte[] head = Latin1.GetBytes("MAIL FROM: <archive@example.org>\r\nRCPT TO: <" + to + ">\r\nDATA\r\n");
				file.Write(head, 0, head.Length);
				file.Write(body, 0, body.Length);
				byte[] tail = Latin1.GetBytes(".\r\n");
				file.Write(tail, 0, tail.Length);
			}
			return path;
		}

		private Smtps Connect()
		{
			Smtps smtp = new Smtps();
			smtp.MailServer = "127.0.0.1";
			smtp.MailPort = sink.Port;
			smtp.User = "";
			smtp.Password = "";
			smtp.SSLStartMode = SmtpsSSLStartModes.sslNone;
			smtp.Connect();
			return smtp;
		}

		[Fact]
		public void ProcessQueueSendsQueuedFilesAndDeletesThem()
		{
			byte[] body = Latin1.GetBytes("Subject: caf\u00e9\r\n\r\n..starts with a dot\r\n8-bit: \u00e4\u00f6\u00fc\r\n");
			string path = Queue("one", "user@example.org", body);
			using (Smtps smtp = Connect())
			{
				smtp.ProcessQueue(queue);
				Assert.False(smtp.Connected);
			}
			Assert.False(File.Exists(path));
			Assert.Empty(Directory.GetFiles(queue));
			SmtpSink.Mail mail = Assert.Single(sink.Received);
			Assert.Equal("<archive@example.org>", mail.From);
			Assert.Equal(new[] { "<user@example.org>" }, mail.To);
			Assert.Equal(Latin1.GetString(body).Replace("\r\n..", "\r\n."), Latin1.GetString(mail.Data));
		}

		[Fact]
		public void ResetClearsTheMessageTextOfTheLastSend()
		{
			using (Smtps smtp = Connect())
			{
				// The engine's in-memory send (sender, recipient, text, then action 3 = send, 4 = reset).
				object engine = typeof(Smtps).GetField("obj", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(smtp);
				Type text = typeof(Smtps).Assembly.GetType("nsoftware.core.j2cs.ips62c23f");
				Action<string, string> set = (name, value) => engine.GetType().GetMethod(name, new[] { text })
					.Invoke(engine, new[] { text.GetMethod("a", new[] { typeof(string) }).Invoke(null, new object[] { value }) });
				Action<int> act = action => engine.GetType().GetMethod("j", new[] { typeof(int) }).Invoke(engine, new object[] { action });
				set("f", "archive@example.org");
				set("w", "user@example.org");
				set("o", "First body");
				act(3);
				act(4);
				set("f", "archive@example.org");
				set("w", "user@example.org");
				act(3);
			}
			Assert.Equal(2, sink.Received.Count);
			Assert.Contains("First body", Latin1.GetString(sink.Received[0].Data));
			Assert.DoesNotContain("First body", Latin1.GetString(sink.Received[1].Data));
		}

		[Fact]
		public void RefusedRecipientEndsTheRunAndMarksTheFileFailed()
		{
			sink.RefuseRecipient = "nobody@";
			string path = Queue("bad", "nobody@example.org", Latin1.GetBytes("Subject: x\r\n\r\nx\r\n"));
			int errors = 0;
			using (Smtps smtp = Connect())
			{
				smtp.OnError += (s, e) => errors++;
				IPWorksSSLSmtpsException ex = Assert.Throws<IPWorksSSLSmtpsException>(() => smtp.ProcessQueue(queue));
				Assert.Equal(161, ex.Code);
				Assert.Contains("550", ex.Message);
			}
			Assert.False(File.Exists(path));
			Assert.True(File.Exists(Path.Combine(queue, "bad.failed")));
			Assert.Empty(sink.Received);
		}

		[Fact]
		public void SslConnectionFailsClearly()
		{
			using (Smtps smtp = new Smtps())
			{
				smtp.MailServer = "127.0.0.1";
				smtp.MailPort = sink.Port;
				smtp.SSLStartMode = SmtpsSSLStartModes.sslAutomatic;
				IPWorksSSLSmtpsException ex = Assert.Throws<IPWorksSSLSmtpsException>(() => smtp.Connect());
				Assert.Contains("SSL is not available", ex.Message);
				Assert.False(smtp.Connected);
			}
		}
	}
}
