using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Ada.Tests
{
	/// <summary>
	/// A Core-like remoting host in its own Mono process, laid out in a temporary folder: Bin holds
	/// the built assemblies and the host as BradaTro.Core.Remoting.exe, whose channel runs every
	/// call through AdaServerSinkProvider; Data holds RSettings.xml publishing the configuration
	/// service at /CS and the authentication component at /ADA, the shipped settings and the
	/// sample directory of the Active Directory stand-in.
	/// </summary>
	public class RemoteHostFixture : IDisposable
	{
		public const int Port = 8118;

		public string BaseDir { get; private set; }
		private Process host;

		public string Url(string uri)
		{
			return "tcp://127.0.0.1:" + Port + "/" + uri;
		}

		public RemoteHostFixture()
		{
			string root = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "Directory.Build.props")))
				root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));

			BaseDir = Path.Combine(Path.GetTempPath(), "ada-remote-" + Guid.NewGuid().ToString("N"));
			string bin = Path.Combine(BaseDir, "Bin");
			string data = Path.Combine(BaseDir, "Data");
			Directory.CreateDirectory(data);
			Process.Start(new ProcessStartInfo("cp", "-a " + Path.Combine(root, "build", "bin") + "/. " + bin + "/") { UseShellExecute = false }).WaitForExit();
			File.Copy(Path.Combine(bin, "ML.Remoting.exe"), Path.Combine(bin, "BradaTro.Core.Remoting.exe"));
			File.WriteAllText(Path.Combine(bin, "BradaTro.Core.Remoting.exe.config"),
@"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <appSettings>
    <add key=""SettingsDir"" value=""../Data"" />
    <add key=""AdaEngine"" value=""ActiveDirectory.Standin.FileDirectoryEngine, ActiveDirectory.Standin"" />
    <add key=""AdaDirectoryFile"" value=""directory.xml"" />
    <add key=""AdminResolveInAda"" value=""true"" />
    <add key=""CoreService"" value=""" + Environment.UserName + @""" />
  </appSettings>
  <system.runtime.remoting>
    <application>
      <channels>
        <channel ref=""tcp"" port=""" + Port + @""" bindTo=""127.0.0.1"">
          <serverProviders>
            <formatter ref=""binary"" typeFilterLevel=""Full"" />
            <provider type=""BradaTro.Ada.Security.AdaServerSinkProvider, BradaTro.Ada.Authentication"" />
          </serverProviders>
        </channel>
      </channels>
    </application>
  </system.runtime.remoting>
</configuration>");
			File.WriteAllText(Path.Combine(data, "RSettings.xml"),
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
  <Component Enabled=""true"">
    <GCName>BradaTro.Ada.Authentication</GCName>
    <RemotableObject>BradaTro.Ada.Security.AdaAuthentication</RemotableObject>
    <URI>ADA</URI>
  </Component>
</RemotingSettings>");
			File.Copy(Path.Combine(root, "038_BradaTro", "BradaTroSettings.xml"), Path.Combine(data, "BradaTroSettings.xml"));
			File.Copy(Path.Combine(root, "stubs", "ActiveDirectory", "directory.xml"), Path.Combine(data, "directory.xml"));

			ProcessStartInfo info = new ProcessStartInfo("mono", "BradaTro.Core.Remoting.exe");
			info.WorkingDirectory = bin;
			info.UseShellExecute = false;
			info.RedirectStandardInput = true;
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			host = Process.Start(info);
			DateTime until = DateTime.Now.AddSeconds(60);
			while (true)
			{
				try
				{
					using (new TcpClient("127.0.0.1", Port))
						break;
				}
				catch (SocketException)
				{
					if (DateTime.Now > until)
					{
						Dispose();
						throw new TimeoutException("the remoting host did not open port " + Port);
					}
					Thread.Sleep(250);
				}
			}
		}

		public void Dispose()
		{
			try
			{
				host.StandardInput.WriteLine();
				if (!host.WaitForExit(15000))
					host.Kill();
			}
			catch (InvalidOperationException)
			{
			}
			Directory.Delete(BaseDir, true);
		}
	}

	[Xunit.CollectionDefinition("AdaRemote")]
	public class AdaRemoteCollection : Xunit.ICollectionFixture<RemoteHostFixture>
	{
	}
}
