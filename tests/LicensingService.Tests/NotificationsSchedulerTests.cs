using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BradaTro.Licensing;
using MimeKit;
using Tests.Shared;
using Xunit;

namespace LicensingService.Tests
{
	[Collection("Licensing")]
	public class NotificationsSchedulerTests : IDisposable
	{
		private readonly LicensingFixture fixture;
		private readonly string configDir;

		public NotificationsSchedulerTests(LicensingFixture fixture)
		{
			this.fixture = fixture;
			Directory.CreateDirectory(PickupFolder);
			foreach (string file in Directory.GetFiles(PickupFolder))
				File.Delete(file);

			// The shipped settings file with a licence check every 0.3 seconds.
			configDir = Path.Combine(Path.GetTempPath(), "lnsettings-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(configDir);
			string settings = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LNSettings.xml"));
			settings = settings.Replace("Interval=\"60\"", "Interval=\"0.005\"");
			File.WriteAllText(Path.Combine(configDir, "LNSettings.xml"), settings);
		}

		private static string PickupFolder
		{
			get { return Path.GetFullPath(ConfigurationManager.AppSettings["SMTPPickupFolder"]); }
		}

		[Fact]
		public void ExpiredLicenceSendsTheExpiryMailOnceAndStampsIt()
		{
			// The shipped key.
			fixture.SetKey(null);
			NotificationsScheduler scheduler = new NotificationsScheduler();
			Assert.True(scheduler.Init(new TestHost(configDir)));
			Assert.True(scheduler.Start());
			try
			{
				DateTime until = DateTime.Now.AddSeconds(20);
				while (Directory.GetFiles(PickupFolder).Length == 0 && DateTime.Now < until)
					Thread.Sleep(100);
				// Further passes see today's stamps and mail nothing more.
				Thread.Sleep(2000);
			}
			finally
			{
				scheduler.Stop();
			}

			string[] files = Directory.GetFiles(PickupFolder);
			Assert.Single(files);
			string text = Encoding.ASCII.GetString(File.ReadAllBytes(files[0]));
			Assert.StartsWith("MAIL FROM: <administrator@localhost>\r\nRCPT TO: <administrator@localhost>\r\nDATA\r\n", text);
			MimeMessage message = MimeMessage.Load(new MemoryStream(Encoding.ASCII.GetBytes(text.Substring(text.IndexOf("DATA\r\n") + 6))));
			Assert.Equal("MailArchiver: evaluation has ended", message.Subject);
			// The "evaluation" key selects the template with the buy and the extend links.
			Assert.Contains("page=shop", message.TextBody);
			Assert.Contains("page=exteval", message.TextBody);
			Assert.Contains("key=evaluation", message.TextBody);

			Assert.True(fixture.Coordinator.Licensing.EvalExpiredSent > DateTime.Now.AddMinutes(-5));
			Assert.True(fixture.Coordinator.Licensing.EvalSent > DateTime.Now.AddMinutes(-5));
		}

		[Fact]
		public void RefusedRealKeyMailsNothingAndLogsTheError()
		{
			// A real key selects its template by asking whether it is not-for-resale; the refused key
			// cannot tell, so the pass ends with the error and nothing is stamped.
			fixture.SetKey("MAR6-0000-1111-2222-3333");
			TestHost host = new TestHost(configDir);
			NotificationsScheduler scheduler = new NotificationsScheduler();
			Assert.True(scheduler.Init(host));
			Assert.True(scheduler.Start());
			try
			{
				DateTime until = DateTime.Now.AddSeconds(20);
				while (host.Logged.Count == 0 && DateTime.Now < until)
					Thread.Sleep(100);
			}
			finally
			{
				scheduler.Stop();
			}
			Assert.IsType<BradaTro.Exceptions.LicException>(host.Logged[0]);
			Assert.Empty(Directory.GetFiles(PickupFolder));
			Assert.Equal(new DateTime(0), fixture.Coordinator.Licensing.EvalExpiredSent);
		}

		[Fact]
		public void MissingSettingsFileFailsInit()
		{
			File.Delete(Path.Combine(configDir, "LNSettings.xml"));
			TestHost host = new TestHost(configDir);
			NotificationsScheduler scheduler = new NotificationsScheduler();
			Assert.False(scheduler.Init(host));
			Assert.NotEmpty(host.Logged);
		}

		public void Dispose()
		{
			Directory.Delete(configDir, true);
		}
	}
}
