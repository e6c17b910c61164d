using System;
using System.Diagnostics;
using System.IO;
using Tests.Shared;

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
			BaseDir = Path.Combine(Path.GetTempPath(), "ada-remote-" + Guid.NewGuid().ToString("N"));
			CoreRemotingHost.LayOut(BaseDir, Port,
@"<add key=""AdaEngine"" value=""ActiveDirectory.Standin.FileDirectoryEngine, ActiveDirectory.Standin"" />
    <add key=""AdaDirectoryFile"" value=""directory.xml"" />
    <add key=""AdminResolveInAda"" value=""true"" />
    <add key=""CoreService"" value=""" + Environment.UserName + @""" />",
				@"<provider type=""BradaTro.Ada.Security.AdaServerSinkProvider, BradaTro.Ada.Authentication"" />",
				CoreRemotingHost.Component("BradaTro.ConfigurationServices", "BradaTro.CS.CSCoordinator", "CS"),
				CoreRemotingHost.Component("BradaTro.Ada.Authentication", "BradaTro.Ada.Security.AdaAuthentication", "ADA"));
			File.Copy(Path.Combine(CoreRemotingHost.SuiteRoot, "stubs", "ActiveDirectory", "directory.xml"), Path.Combine(BaseDir, "Data", "directory.xml"));
			try
			{
				host = CoreRemotingHost.Start(BaseDir, Port);
			}
			catch (TimeoutException)
			{
				Directory.Delete(BaseDir, true);
				throw;
			}
		}

		public void Dispose()
		{
			CoreRemotingHost.Stop(host);
			Directory.Delete(BaseDir, true);
		}
	}

	[Xunit.CollectionDefinition("AdaRemote")]
	public class AdaRemoteCollection : Xunit.ICollectionFixture<RemoteHostFixture>
	{
	}
}
