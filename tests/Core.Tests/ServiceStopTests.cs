using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using BradaTro.Ada.Security;
using BradaTro.CS;
using Tests.Shared;
using Xunit;

namespace Core.Tests
{
	/// <summary>
	/// Core's attendant service, started from its own install tree (on another port than the Core collection's),
	/// stops on SIGTERM as a service manager stops it and on SIGINT as Ctrl+C does: every plug-in stopped, the
	/// mailbox-sync plug-in among them, which has loaded the embedded Firebird client by then, and the process ended.
	/// The Store component (on another port too) stops the same way once its daily maintenance has run.
	/// </summary>
	public class ServiceStopTests : IDisposable
	{
		private const int Port = 8027;
		private const int StorePort = 8028;
		private readonly string baseDir = InstallTree.LayOut();
		private readonly string maintenance;

		public ServiceStopTests()
		{
			foreach (string component in new string[] { "Core", "Store" })
			{
				foreach (string config in Directory.GetFiles(Path.Combine(baseDir, component, "Bin"), "BradaTro.*.config"))
				{
					File.WriteAllText(config, File.ReadAllText(config).Replace("8017", Port.ToString()).Replace("8018", StorePort.ToString()));
				}
			}
			// The Store's maintenance passes every 3 seconds; its daily run is due at the first pass.
			maintenance = Path.Combine(baseDir, "Store", "Data", "MaintenanceSettings.xml");
			File.WriteAllText(maintenance, File.ReadAllText(maintenance).Replace("<Interval>10</Interval>", "<Interval>0.05</Interval>"));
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
	
		/// <summary>
		/// The administrator makes two Firebird stores with the new-store wizard's calls; the Store, started again, runs
		/// its daily maintenance over them (and writes the next day's time back), then stops on Enter as from its
		/// console, or on SIGTERM.
		/// </summary>
		[Theory]
		[InlineData(null)]
		[InlineData("TERM")]
		public void StoreStopsAfterItsDailyRun(string signal)
		{
			Process core = InstallTree.StartService(baseDir, "Core", Port);
			Process store = null;
			try
			{
				string daily = File.ReadAllText(maintenance);
				File.WriteAllText(maintenance, daily.Replace("2000-01-01", "2100-01-01"));
				store = InstallTree.StartService(baseDir, "Store", StorePort);
				CoreServiceFixture.RegisterClientChannel();
				using (new AdaCallContext(new AdaFormsIdentity("admin", "Admin#2026")))
				{
					BradaTro.Store.Management management = (BradaTro.Store.Management)Activator.GetObject(typeof(BradaTro.Store.Management),
						"tcp://127.0.0.1:" + StorePort + "/StoreManagement");
					Database[] stores = new Database[2];
					for (int i = 0; i < stores.Length; i++)
					{
						stores[i] = StoreHostTests.CreateFirebirdStore(management,
							FirebirdTestStore.Config(Path.Combine(baseDir, "Store", "Data", "archive" + i + ".fdb")));
					}
					FirebirdTestStore.SetStores((CSCoordinator)Activator.GetObject(typeof(CSCoordinator), "tcp://127.0.0.1:" + Port + "/CS"),
						stores[0].Guid, stores);
				}
				InstallTree.Stop(store);
				File.WriteAllText(maintenance, daily);
				// Started without waiting for its port: the wait for the daily run below covers its start. Its output
				// (each plug-in's start and stop) is kept for the message of a failed stop.
				store = InstallTree.Run("mono", "BradaTro.Store.exe", Path.Combine(baseDir, "Store", "Bin"), true);
				StringBuilder output = new StringBuilder();
				store.OutputDataReceived += delegate(object sender, DataReceivedEventArgs e)
				{
					lock (output)
					{
						output.AppendLine(e.Data);
					}
				};
				store.BeginOutputReadLine();
				for (int i = 0; i < 240 && File.ReadAllText(maintenance).Contains("2000-01-01"); i++)
				{
					System.Threading.Thread.Sleep(250);
				}
				Assert.DoesNotContain("2000-01-01", File.ReadAllText(maintenance));
				if (signal == null)
				{
					store.StandardInput.WriteLine();
				}
				else
				{
					Process.Start("kill", "-s " + signal + " " + store.Id).WaitForExit();
				}
				bool stopped = store.WaitForExit(15000);
				lock (output)
				{
					Assert.True(stopped, "The Store still runs after its daily maintenance and " + (signal ?? "Enter") + "; its output:\n" + output);
				}
			}
			finally
			{
				if (store != null && !store.HasExited)
				{
					store.Kill();
				}
				InstallTree.Stop(core);
			}
		}
	}
}
