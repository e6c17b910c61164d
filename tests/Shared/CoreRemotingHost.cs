using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Tests.Shared
{
	/// <summary>
	/// A Core-like component folder in a temporary directory and its remoting host in its own Mono
	/// process: Bin holds the built assemblies and the remoting host as BradaTro.Core.Remoting.exe
	/// (its channel on 127.0.0.1:port, settings in ../Data); Data holds RSettings.xml publishing the
	/// given components and the shipped BradaTroSettings.xml.
	/// </summary>
	internal static class CoreRemotingHost
	{
		/// <summary>
		/// The folder of the suite (where Directory.Build.props is).
		/// </summary>
		public static string SuiteRoot
		{
			get
			{
				string root = AppDomain.CurrentDomain.BaseDirectory;
				while (!File.Exists(Path.Combine(root, "Directory.Build.props")))
					root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
				return root;
			}
		}

		/// <summary>
		/// One component of RSettings.xml: the remotable type of an assembly published at uri.
		/// </summary>
		public static string Component(string assembly, string type, string uri)
		{
			return @"
  <Component Enabled=""true"">
    <GCName>" + assembly + @"</GCName>
    <RemotableObject>" + type + @"</RemotableObject>
    <URI>" + uri + @"</URI>
  </Component>";
		}

		/// <summary>
		/// Lays out baseDir/Bin and baseDir/Data. appSettings and serverProviders: XML elements
		/// added to the host's appSettings (after SettingsDir) and to its channel's server providers
		/// (after the binary formatter).
		/// </summary>
		public static void LayOut(string baseDir, int port, string appSettings, string serverProviders, params string[] components)
		{
			string root = SuiteRoot;
			string bin = Path.Combine(baseDir, "Bin");
			string data = Path.Combine(baseDir, "Data");
			Directory.CreateDirectory(data);
			Run("cp", "-a " + Path.Combine(root, "build", "bin") + "/. " + bin + "/", root).WaitForExit();
			File.Copy(Path.Combine(bin, "ML.Remoting.exe"), Path.Combine(bin, "BradaTro.Core.Remoting.exe"));
			File.WriteAllText(Path.Combine(bin, "BradaTro.Core.Remoting.exe.config"),
@"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <appSettings>
    <add key=""SettingsDir"" value=""../Data"" />
    " + appSettings + @"
  </appSettings>
  <system.runtime.remoting>
    <application>
      <channels>
        <channel ref=""tcp"" port=""" + port + @""" bindTo=""127.0.0.1"">
          <serverProviders>
            <formatter ref=""binary"" typeFilterLevel=""Full"" />
            " + serverProviders + @"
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
  </Remoting>" + string.Concat(components) + @"
</RemotingSettings>");
			File.Copy(Path.Combine(root, "038_BradaTro", "BradaTroSettings.xml"), Path.Combine(data, "BradaTroSettings.xml"));
		}

		/// <summary>
		/// Starts the host of baseDir and waits until its port accepts connections; stops it and
		/// throws a TimeoutException when the port is not open within 60 seconds.
		/// </summary>
		public static Process Start(string baseDir, int port)
		{
			Process host = Run("mono", "BradaTro.Core.Remoting.exe", Path.Combine(baseDir, "Bin"));
			DateTime until = DateTime.Now.AddSeconds(60);
			while (DateTime.Now < until)
			{
				try
				{
					using (new TcpClient("127.0.0.1", port))
						return host;
				}
				catch (SocketException)
				{
					Thread.Sleep(250);
				}
			}
			Stop(host);
			throw new TimeoutException("the remoting host did not open port " + port);
		}

		/// <summary>
		/// Ends the host as its console does (a line on standard input), killing it after 15 seconds.
		/// </summary>
		public static void Stop(Process host)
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
	}
}
