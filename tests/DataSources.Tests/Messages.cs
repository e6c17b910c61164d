using IPWorksSSL.Tests;
using System;
using System.Text;

namespace DataSources.Tests
{
	internal static class Messages
	{
		private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

		/// <summary>A message with 8-bit text of about the given body length.</summary>
		public static byte[] Make(string subject, int bodyLength)
		{
			StringBuilder body = new StringBuilder();
			while (body.Length < bodyLength)
				body.Append("line ").Append(body.Length).Append(" \u00e4\u00f6\u00fc 8-bit\r\n");
			return Latin1.GetBytes("From: a@example.test\r\nTo: b@example.test\r\nSubject: " + subject + "\r\n\r\n" + body);
		}

		public static string ImapLocation(int port, string password)
		{
			return "<ImapLocation xmlns=\"http://www.landetro.com/bradatro\"><Server>127.0.0.1</Server><User>" + Dovecot.User +
				"</User><Password>" + password + "</Password><Mailbox>INBOX</Mailbox><Port>" + port + "</Port><UseSSL>false</UseSSL></ImapLocation>";
		}
	}
}
