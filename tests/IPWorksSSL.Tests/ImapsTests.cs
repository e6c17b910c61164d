using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using nsoftware.IPWorksSSL;
using Xunit;

namespace IPWorksSSL.Tests
{
	/// <summary>
	/// Imaps against dovecot-imapd on 127.0.0.1, used the way the IMAP data source uses it:
	/// select a quoted mailbox, count, fetch size and flags, fetch the message in chunks through
	/// PITrail, flag deleted, expunge.
	/// </summary>
	public class ImapsTests : IDisposable
	{
		private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
		private readonly Dovecot server = new Dovecot();

		public void Dispose()
		{
			server.Dispose();
		}

		private Imaps Open()
		{
			Imaps imap = new Imaps();
			imap.MailServer = "127.0.0.1";
			imap.MailPort = server.Port;
			imap.User = Dovecot.User;
			imap.Password = Dovecot.Password;
			imap.SSLStartMode = ImapsSSLStartModes.sslNone;
			imap.Timeout = 20;
			imap.Connect();
			imap.Mailbox = "\"INBOX\"";
			imap.SelectMailbox();
			return imap;
		}

		private static byte[] Message(string subject, int bodyLength)
		{
			StringBuilder body = new StringBuilder();
			while (body.Length < bodyLength)
				body.Append("line ").Append(body.Length).Append(" \u00e4\u00f6\u00fc\u00df 8-bit\r\n");
			return Latin1.GetBytes("From: a@example.org\r\nTo: b@example.org\r\nSubject: " + subject + "\r\n\r\n" + body);
		}

		[Fact]
		public void FetchesMessagesInChunksAndExpungesThem()
		{
			byte[] small = Message("small", 100);
			byte[] large = Message("large", 120000);
			server.Deliver(small);
			server.Deliver(large);

			using (Imaps imap = Open())
			{
				Assert.Equal(2, imap.MessageCount);
				List<byte[]> fetched = new List<byte[]>();
				for (int i = 1; i <= imap.MessageCount; i++)
				{
					string flags = null;
					int size = -1;
					Imaps.OnPITrailHandler info = (s, e) =>
					{
						Match m = Regex.Match(e.Message, @"^\* \d+ FETCH \((?=.*RFC822\.SIZE (\d+))(?=.*FLAGS \(([^)]*)\))", RegexOptions.IgnoreCase);
						if (e.Direction == 1 && m.Success)
						{
							size = int.Parse(m.Groups[1].Value);
							flags = m.Groups[2].Value;
						}
					};
					imap.OnPITrail += info;
					imap.MessageSet = i.ToString();
					imap.Command = "fetch " + i + " (RFC822.SIZE FLAGS)";
					imap.OnPITrail -= info;
					Assert.DoesNotContain("\\Deleted", flags);

					// Chunks of 51200 bytes, each literal taken from the PITrail line, as the data
					// source does; the bytes come back through Latin-1, one byte per character.
					System.IO.MemoryStream message = new System.IO.MemoryStream();
					int retrieved;
					int position = 0;
					do
					{
						retrieved = 0;
						Imaps.OnPITrailHandler chunk = (s, e) =>
						{
							Match m = Regex.Match(e.Message, @"^\* \d+ FETCH .*BODY\[\]<\d+> \{(\d+)\}\r\n", RegexOptions.Singleline);
							if (e.Direction == 1 && m.Success)
							{
								retrieved = int.Parse(m.Groups[1].Value);
								byte[] data = Latin1.GetBytes(e.Message.Substring(m.Length, retrieved));
								message.Write(data, 0, data.Length);
							}
						};
						imap.OnPITrail += chunk;
						imap.Command = "fetch " + imap.MessageSet + " body[]<" + position + ".51200>";
						imap.OnPITrail -= chunk;
						position += 51200;
					}
					while (retrieved == 51200);
					Assert.Equal(size, (int)message.Length);
					fetched.Add(message.ToArray());
					imap.DeleteFromMailbox();
				}
				imap.ExpungeMailbox();
				imap.CloseMailbox();
				imap.Disconnect();
				Assert.False(imap.Connected);

				Assert.Equal(small, fetched[0]);
				Assert.Equal(large, fetched[1]);
			}
			Assert.Equal(0, server.Stored());
		}

		[Fact]
		public void WrongPasswordIsAnImapsError()
		{
			using (Imaps imap = new Imaps())
			{
				imap.MailServer = "127.0.0.1";
				imap.MailPort = server.Port;
				imap.User = Dovecot.User;
				imap.Password = "wrong";
				imap.SSLStartMode = ImapsSSLStartModes.sslNone;
				IPWorksSSLImapsException ex = Assert.Throws<IPWorksSSLImapsException>(() => imap.Connect());
				Assert.Equal(311, ex.Code);
			}
		}
	}
}
