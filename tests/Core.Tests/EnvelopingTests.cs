using System;
using System.IO;
using System.Threading;
using BradaTro.Enveloping;
using Xunit;

namespace Core.Tests
{
	[Collection("Core")]
	public class EnvelopingTests
	{
		private readonly CoreServiceFixture core;

		public EnvelopingTests(CoreServiceFixture core)
		{
			this.core = core;
		}

		/// <summary>
		/// Collected mail dropped into the pickup folder is turned by Core2's Enveloper into an envelope,
		/// with its owner resolved through Core's directory.
		/// </summary>
		[Fact]
		public void MailInThePickupFolderBecomesAnEnvelope()
		{
			string pickup = Path.Combine(core.BaseDir, "Pickup");
			string target = Path.Combine(core.BaseDir, "Envelopes", "e2e.envelope");
			File.WriteAllText(Path.Combine(pickup, "e2e.tmp"),
				"From: Alice Archer <alice@example.test>\r\nTo: bob@example.test\r\nSubject: Quarterly figures\r\n" +
				"Message-ID: <e2e@example.test>\r\nDate: Fri, 11 Dec 2026 10:00:00 +0000\r\n\r\nThe figures are attached.\r\n");
			File.Move(Path.Combine(pickup, "e2e.tmp"), Path.Combine(pickup, "e2e.raw"));

			for (int i = 0; i < 120 && (!File.Exists(target) || File.Exists(Path.Combine(pickup, "e2e.raw")) || File.Exists(Path.Combine(pickup, "e2e.queue"))); i++)
			{
				Thread.Sleep(500);
			}
			Thread.Sleep(500);

			Envelope envelope = Envelope.Load(target);
			Assert.Equal("Quarterly figures", envelope.Header.Subject);
		}
	}
}
