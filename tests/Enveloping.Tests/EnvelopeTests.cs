using System;
using System.IO;
using BradaTro.Enveloping;
using Xunit;

namespace Enveloping.Tests
{
	public class EnvelopeTests
	{
		[Fact]
		public void SaveThenLoadGivesTheSameEnvelope()
		{
			Envelope env = new Envelope();
			env.Archive = true;
			env.Header = new EmailHeader();
			env.Header.Subject = "Quarterly figures";
			env.Header.MessageId = "<m1@example.test>";
			env.Header.MessageDate = new DateTime(2026, 3, 1, 10, 30, 0);
			env.Header.Priority = (int)EmailMessagePriority.High;
			env.Header.Direction = EmailDirection.Mixed;
			env.Header.Addresses.Add(new EmailAddress { Email = "bob@example.test", DisplayName = "Bob Baker", Type = AddressType.From });
			env.Header.Addresses.Add(new EmailAddress { Email = "x@remote.test", DisplayName = "x@remote.test", Type = AddressType.ETo });
			env.Body = new EmailBody { Type = BodyType.Html, File = "a.body", Charset = "utf-8" };
			env.Source = new EmailSource { File = "a.eml", Encoded = true };
			env.Attachments.Add(new EmailAttachment { Name = "logo.png", Size = 42, ContentId = "<logo@x>", ContentLocation = "logo.png" });
			env.Owners.Add(new EmailUser { Guid = "g1", UserName = "LANDETRO\\bob", Type = AddressType.From, IsPrimary = true, EmailAddress = "bob@example.test" });
			env.SourceSignature = new EmailSignature { Signature = new byte[] { 1, 2, 3 } };

			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".envelope");
			try
			{
				Envelope.Save(path, env);
				Envelope back = Envelope.Load(path);

				Assert.True(back.Archive);
				Assert.Equal("Quarterly figures", back.Header.Subject);
				Assert.Equal(env.Header.MessageDate, back.Header.MessageDate);
				Assert.Equal((int)EmailMessagePriority.High, back.Header.Priority);
				Assert.Equal(EmailDirection.Mixed, back.Header.Direction);
				Assert.Equal(2, back.Header.Addresses.Count);
				Assert.Equal(AddressType.ETo, back.Header.Addresses[1].Type);
				Assert.Equal("Bob Baker", back.Header.Addresses[0].DisplayName);
				Assert.Equal(BodyType.Html, back.Body.Type);
				Assert.Equal("utf-8", back.Body.Charset);
				Assert.True(back.Source.Encoded);
				Assert.Equal("<logo@x>", back.Attachments[0].ContentId);
				Assert.Equal("logo.png", back.Attachments[0].ContentLocation);
				Assert.Equal(42, back.Attachments[0].Size);
				Assert.Equal("LANDETRO\\bob", back.Owners[0].UserName);
				Assert.True(back.Owners[0].IsPrimary);
				Assert.Equal(new byte[] { 1, 2, 3 }, back.SourceSignature.Signature);
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
