using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using BradaTro.Utilities;
using Microsoft.Win32;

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
			string root = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "Directory.Build.props")))
				root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));

			BaseDir = Path.Combine(Path.GetTempPath(), "cs-remote-" + Guid.NewGuid().ToString("N"));
			string bin = Path.Combine(BaseDir, "Bin");
			DataDir = Path.Combine(BaseDir, "Data");
			Directory.CreateDirectory(DataDir);
			Run("cp", "-a " + Path.Combine(root, "build", "bin") + "/. " + bin + "/", root).WaitForExit();
			File.Copy(Path.Combine(bin, "ML.Remoting.exe"), Path.Combine(bin, "BradaTro.Core.Remoting.exe"));
			File.WriteAllText(Path.Combine(bin, "BradaTro.Core.Remoting.exe.config"),
@"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <appSettings>
    <add key=""SettingsDir"" value=""../Data"" />
    <add key=""SecureRegistry"" value=""Config"" />
  </appSettings>
  <system.runtime.remoting>
    <application>
      <channels>
        <channel ref=""tcp"" port=""" + Port + @""" bindTo=""127.0.0.1"">
          <serverProviders>
            <formatter ref=""binary"" typeFilterLevel=""Full"" />
          </serverProviders>
        </channel>
      </channels>
    </application>
  </system.runtime.remoting>
</configuration>");
			File.WriteAllText(Path.Combine(bin, "registrykey.ini"), "[registrykey]\nusekey=" + ProductKey + "\n");
			File.WriteAllText(Path.Combine(DataDir, "RSettings.xml"),
@"<?xml version=""1.0"" encoding=""utf-8""?>
<RemotingSettings>
  <Remoting>
    <ApplicationName>Core</ApplicationName>
  </Remoting>
  <Component Enabled=""true"">
    <GCName>BradaTro.ConfigurationServices</GCName>
    <RemotableObject>BradaTro.CS.CSCoordinator</RemotableObject>
    <URI>CS</URI>
  </Component>
</RemotingSettings>");
			File.Copy(Path.Combine(root, "038_BradaTro", "BradaTroSettings.xml"), Path.Combine(DataDir, "BradaTroSettings.xml"));

			byte[] key = new byte[16];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
				rng.GetBytes(key);
			using (LANDETRORegistry registry = new LANDETRORegistry(Path.Combine(bin, "registrykey.ini")))
				registry.SetBinaryVal("Config", "SecurityKey", key);

			Start();
		}

		public void Start()
		{
			host = Run("mono", "BradaTro.Core.Remoting.exe", Path.Combine(BaseDir, "Bin"));
			DateTime until = DateTime.Now.AddSeconds(60);
			while (DateTime.Now < until)
			{
				try
				{
					using (new TcpClient("127.0.0.1", Port))
						return;
				}
				catch (SocketException)
				{
					Thread.Sleep(250);
				}
			}
			Stop();
			throw new TimeoutException("the remoting host did not open port " + Port);
		}

		public void Stop()
		{
			if (host == null)
				return;
			try
			{
				host.StandardInput.WriteLine();
				if (!host.WaitForExit(15000))
					host.Kill();
			}
			catch (InvalidOperationException)
			{
			}
			host = null;
		}

		private static Process Run(string file, string arguments, string workingDirectory)
		{
			ProcessStartInfo info = new ProcessStartInfo(file, arguments);
			info.WorkingDirectory = workingDirectory;
			info.UseShellExecute = false;
			info.RedirectStandardInput = true;
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			return Process.Start(info);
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
