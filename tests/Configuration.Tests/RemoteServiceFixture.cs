using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using BradaTro.Utilities;
using Microsoft.Win32;
using Tests.Shared;

namespace Configuration.Tests
{
	/// <summary>
	/// A Core-like component folder in a temporary directory (Bin: the built assemblies and the
	/// remoting host as BradaTro.Core.Remoting.exe; Data: RSettings.xml publishing CSCoordinator at
	/// /CS and the shipped BradaTroSettings.xml), its host running in its own Mono process, and a
	/// password key in the registry under the key its registrykey.ini names.
	/// </summary>
	public class RemoteServiceFixture : IDisposable
	{
		public const int Port = 8117;
		public const string ProductKey = @"SOFTWARE\LANDETRO\ConfigurationTestsRemote";

		public string BaseDir { get; private set; }
		public string DataDir { get; private set; }
		private Process host;

		public string Url
		{
			get { return "tcp://127.0.0.1:" + Port + "/CS"; }
		}

		public RemoteServiceFixture()
		{
			BaseDir = Path.Combine(Path.GetTempPath(), "cs-remote-" + Guid.NewGuid().ToString("N"));
			string bin = Path.Combine(BaseDir, "Bin");
			DataDir = Path.Combine(BaseDir, "Data");
			CoreRemotingHost.LayOut(BaseDir, Port, @"<add key=""SecureRegistry"" value=""Config"" />", "",
				CoreRemotingHost.Component("BradaTro.ConfigurationServices", "BradaTro.CS.CSCoordinator", "CS"));
			File.WriteAllText(Path.Combine(bin, "registrykey.ini"), "[registrykey]\nusekey=" + ProductKey + "\n");

			byte[] key = new byte[16];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
				rng.GetBytes(key);
			using (LANDETRORegistry registry = new LANDETRORegistry(Path.Combine(bin, "registrykey.ini")))
				registry.SetBinaryVal("Config", "SecurityKey", key);

			Start();
		}

		public void Start()
		{
			host = CoreRemotingHost.Start(BaseDir, Port);
		}

		public void Stop()
		{
			if (host == null)
				return;
			CoreRemotingHost.Stop(host);
			host = null;
		}

		public void Dispose()
		{
			Stop();
			try
			{
				Registry.LocalMachine.DeleteSubKeyTree(ProductKey);
			}
			catch (ArgumentException)
			{
			}
			Directory.Delete(BaseDir, true);
		}
	}

	[Xunit.CollectionDefinition("CSRemote")]
	public class RemoteServiceCollection : Xunit.ICollectionFixture<RemoteServiceFixture>
	{
	}
}
