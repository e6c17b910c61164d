using System;
using System.IO;
using BradaTro.Enveloping;

namespace Tests.Shared
{
	/// <summary>
	/// Envelopes as the WELBETRA enveloper writes them, for archiving through DLE.Agent.
	/// </summary>
	internal static class TestEnvelope
	{
		public static string NewMessageId()
		{
			return "<" + Guid.NewGuid().ToString("N") + "@example.org>";
		}

		/// <summary>
		/// An inbound message of 7 Dec 2026 10:00 (received 10:01) starting its own thread, with a
		/// plain-text body: its source and body files in a new folder under root. The caller adds
		/// the addresses and owners.
		/// </summary>
		public static Envelope New(string root, string messageId, string subject, string source, string body)
		{
			string dir = Path.Combine(root, "queue-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "m.eml"), source);
			File.WriteAllText(Path.Combine(dir, "m.body"), body);

			Envelope envelope = new Envelope();
			envelope.Archive = true;
			envelope.Header = new EmailHeader();
			envelope.Header.MessageId = messageId;
			envelope.Header.Subject = subject;
			envelope.Header.ThreadSubject = subject;
			envelope.Header.ThreadIndex = "AQHW" + Guid.NewGuid().ToString("N") + "XXXXXXXX";
			envelope.Header.MessageDate = new DateTime(2026, 12, 7, 10, 0, 0);
			envelope.Header.ReceivedDate = new DateTime(2026, 12, 7, 10, 1, 0);
			envelope.Header.Size = source.Length;
			envelope.Header.Direction = EmailDirection.Inbound;
			envelope.Body = new EmailBody();
			envelope.Body.Type = BodyType.Txt;
			envelope.Body.Charset = "utf-8";
			envelope.Body.File = Path.Combine(dir, "m.body");
			envelope.Source = new EmailSource();
			envelope.Source.File = Path.Combine(dir, "m.eml");
			return envelope;
		}

		public static EmailAddress Address(string name, string email, AddressType type)
		{
			EmailAddress address = new EmailAddress();
			address.DisplayName = name;
			address.Email = email;
			address.Type = type;
			return address;
		}
	}
}
