using System.Collections.Generic;
using System.IO;
using WELBETRA.Supervisor;
using Xunit;

namespace WELBETRA.Tests
{
	public class SupervisorTests
	{
		[Fact]
		public void LockWritesStopFileWithItsTextAndAdoptsItOnInit()
		{
			Dictionary<string, string> settings = new Dictionary<string, string>();
			settings["DSTargetDir"] = "{root}/Pickup";
			using (PluginDomain pd = new PluginDomain(settings))
			{
				string pickup = pd.Dir("Pickup");
				string lockFile = Path.Combine(pickup, "stop.lck");
				Lock stopLock = pd.Create<Lock>();
				Assert.True(stopLock.Init(pd.Root));
				Assert.Equal(Lock.LockType.None, stopLock.CurrentLock);

				stopLock.SetLock(Lock.LockType.Pickup);
				Assert.Equal(Lock.LockType.Pickup, stopLock.CurrentLock);
				Assert.Equal("Pickup folder exceeded limit.", File.ReadAllText(lockFile).Trim());

				// A second lock object (the service restarted) reads the state back from the file.
				Lock restarted = pd.Create<Lock>();
				restarted.Init(pd.Root);
				Assert.Equal(Lock.LockType.Pickup, restarted.CurrentLock);

				restarted.SetLock(Lock.LockType.None);
				Assert.False(File.Exists(lockFile));
			}
		}

		[Fact]
		public void ForeignLockFileTextCountsAsUnknownLock()
		{
			Dictionary<string, string> settings = new Dictionary<string, string>();
			settings["DSTargetDir"] = "{root}/Pickup";
			using (PluginDomain pd = new PluginDomain(settings))
			{
				File.WriteAllText(Path.Combine(pd.Dir("Pickup"), "stop.lck"), "written by someone else\r\n");
				Lock stopLock = pd.Create<Lock>();
				stopLock.Init(pd.Root);
				Assert.Equal(Lock.LockType.Unknown, stopLock.CurrentLock);
			}
		}

		[Fact]
		public void MonitorSettingsAreCreatedWithDefaultThresholds()
		{
			using (PluginDomain pd = new PluginDomain(new Dictionary<string, string>()))
			{
				// Setup is the Monitor's own reader of SSettings.xml.
				System.Type setup = typeof(Lock).Assembly.GetType("WELBETRA.Supervisor.Setup");
				object s = System.Activator.CreateInstance(setup, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new object[] { pd.Root }, null);
				MonitorConfig config = (MonitorConfig)setup.GetProperty("Configuration").GetValue(s, null);
				Assert.Equal(5000, config.PickupConfig.PickupThreshold);
				Assert.Equal(1000, config.UnclassifiedConfig.UnclassifiedThreshold);
				Assert.Contains("threshold=\"5000\"", File.ReadAllText(Path.Combine(pd.Root, "SSettings.xml")));
			}
		}
	}
}
