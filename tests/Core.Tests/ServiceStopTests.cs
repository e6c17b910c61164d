using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Core.Tests
{
	/// <summary>
	/// Core's attendant service, started from its own install tree (on another port than the Core collection's),
	/// stops on SIGTERM as a service manager stops it and on SIGINT as Ctrl+C does: every plug-in stopped, the
	/// mailbox-sync plug-in among them, which has loaded the embedded Firebird client by then, and the process ended.
	/// </summary>
	public class ServiceStopTests : IDisposable
	{
		private const int Port = 8027;
		private readonly string baseDir = InstallTree.LayOut();

		public ServiceStopTests()
		{
			foreach (string config in Directory.GetFiles(Path.Combine(baseDir, "Core", "Bin"), "BradaTro.Core*.config"))
			{
				File.WriteAllText(config, File.ReadAllText(config).Replace("8017", Port.ToString()));
			}
		}

		public void Dispose()
		{
			Directory.Delete(baseDir, true);
		}

		[Theory]
		[InlineData("TERM")]
		[InlineData("INT")]
		public void CoreStopsOnSignal(string signal)
		{
			Process core = InstallTree.Run("mono", "BradaTro.Core.exe", Path.Combine(baseDir, "Core", "Bin"), true);
			try
			{
				string line;
				while ((line = core.StandardOutput.ReadLine()) != null && !line.Contains("The service is running"))
				{
				}
				Assert.NotNull(line);
				Process.Start("kill", "-s " + signal + " " + core.Id).WaitForExit();
				Assert.True(core.WaitForExit(15000), "Core still runs after SIG" + signal);
				string output = core.StandardOutput.ReadToEnd();
				Assert.Contains("Plug-in stopped: BradaTro.UMPolling.Core.Core", output);
				Assert.Contains("Plug-in stopped: ML.Remoting.Host", output);
			}
			finally
			{
				if (!core.HasExited)
				{
					core.Kill();
				}
			}
		}
	}
}
