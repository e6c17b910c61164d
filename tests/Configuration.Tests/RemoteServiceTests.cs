using System;
using System.IO;
using System.Threading;
using BradaTro.Exceptions;
using Xunit;

namespace Configuration.Tests
{
	[Collection("CSRemote")]
	public class RemoteServiceTests
	{
		private readonly RemoteServiceFixture service;

		public RemoteServiceTests(RemoteServiceFixture service)
		{
			this.service = service;
		}

		private static bool WaitFor(Func<bool> condition, int seconds)
		{
			DateTime until = DateTime.Now.AddSeconds(seconds);
			while (!condition())
			{
				if (DateTime.Now > until)
					return false;
				Thread.Sleep(200);
			}
			return true;
		}

		[Fact]
		public void ClientCacheFollowsTheServiceAndFallsBackToItsSafeStore()
		{
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			setup.ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
			AppDomain domain = AppDomain.CreateDomain("cs-client", null, setup);
			try
			{
				RemoteClient client = RemoteClient.Create(domain, service.Url);
				Assert.Equal(DateTime.MinValue, client.CachedEvalSent());
				client.SubscribeNotifications();

				DateTime changed = new DateTime(2026, 5, 6, 7, 8, 9);
				client.SetEvalSentDirectly(changed);
				Assert.True(WaitFor(() => client.CachedEvalSent() == changed, 15), "the cache never saw the change");
				Assert.Contains("2026-05-06T07:08:09", File.ReadAllText(Path.Combine(service.DataDir, "BradaTroSettings.xml")));
				Assert.Equal(changed, client.SafeEvalSent());
				Assert.True(WaitFor(() => client.WasNotified(BradaTro.CS.CSType.Licensing), 10), "no SettingsChanged from the service");

				service.Stop();
				string expected = "error " + (int)ConfigurationError.ConnectionFailed;
				Assert.True(WaitFor(() => client.TryReadLicensing() == expected, 20), "the cache kept serving a dead service");
				Assert.Equal(changed, client.SafeEvalSent());
				client.Dispose();
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}
	}
}
