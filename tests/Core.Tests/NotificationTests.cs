using System;
using System.Collections;
using System.Linq;
using System.Runtime.Remoting;
using System.Threading;
using MailOut.Tests;
using ML.NS;
using Xunit;

namespace Core.Tests
{
	[Collection("Core")]
	public class NotificationTests
	{
		private readonly CoreServiceFixture core;

		public NotificationTests(CoreServiceFixture core)
		{
			this.core = core;
			lock (typeof(NotificationTests))
			{
				if (RemotingConfiguration.IsWellKnownClientType(typeof(NotificationServices)) == null)
				{
					RemotingConfiguration.RegisterWellKnownClientType(typeof(NotificationServices), core.Url("Notifications"));
				}
			}
		}

		/// <summary>
		/// The administrator's test mail: the template is filled in, queued through Core's /Notifications
		/// and sent by Core's SMTP sender plug-in to the SMTP server of the settings.
		/// </summary>
		[Fact]
		public void TestMailReachesTheSmtpServer()
		{
			Hashtable parameters = new Hashtable();
			parameters.Add("[ADDRESS]", "admin@example.test");
			using (NotificationObject notification = new NotificationObject("http://templates.landetro.com/mailarchiver/testsuccessful"))
			{
				MessageEnvelope envelope = new MessageEnvelope();
				envelope.Sender = "admin@example.test";
				envelope.AddRecipient("admin@example.test");
				notification.ResolveTemplates(parameters);
				notification.Submit(envelope);
			}

			SmtpSink.Mail mail = null;
			for (int i = 0; i < 120 && mail == null; i++)
			{
				Thread.Sleep(500);
				lock (core.Smtp.Received)
				{
					mail = core.Smtp.Received.FirstOrDefault();
				}
			}
			Assert.NotNull(mail);
			Assert.Equal("<admin@example.test>", mail.To.Single());
			Assert.Contains("sent it to admin@example.test", mail.Data);
		}
	}
}
