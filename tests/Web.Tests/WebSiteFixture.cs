using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Core.Tests;

// Every fixture starts a Core on its fixed remoting port (8017): the test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Web.Tests
{
	/// <summary>
	/// The web application served as the README does: an install tree from deploy/layout.sh, its Core service,
	/// and XspHost serving the tree's ASPNET folder at /MailArchiver on a free port.
	/// </summary>
	public class WebSiteFixture : IDisposable
	{
		public const int CorePort = 8017;
		public string BaseDir { get; private set; }
		public string Url { get; private set; }
		private readonly Process core;
		private readonly Process web;

		public WebSiteFixture()
			: this(null)
		{
		}

		/// <summary>
		/// prepare changes the laid-out tree (the settings in BaseDir) before Core and the site start.
		/// </summary>
		protected WebSiteFixture(Action<string> prepare)
		{
			BaseDir = InstallTree.LayOut();
			if (prepare != null)
				prepare(BaseDir);
			core = InstallTree.StartService(BaseDir, "Core", CorePort);
			int port = FreePort();
			string site = Path.Combine(BaseDir, "ASPNET");
			web = InstallTree.Run("mono", Path.Combine(site, "bin", "XspHost.exe") + " --root " + site + " --port " + port + " --vpath /MailArchiver", site);
			Url = "http://127.0.0.1:" + port + "/MailArchiver/";
			WaitForPort(port);
		}

		private static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		private void WaitForPort(int port)
		{
			DateTime until = DateTime.Now.AddSeconds(60);
			while (DateTime.Now < until)
			{
				try
				{
					using (new TcpClient("127.0.0.1", port))
						return;
				}
				catch (SocketException)
				{
					Thread.Sleep(250);
				}
			}
			Dispose();
			throw new TimeoutException("XspHost did not open port " + port);
		}

		public void Dispose()
		{
			try
			{
				if (!web.HasExited)
					web.Kill();
			}
			catch (InvalidOperationException)
			{
			}
			InstallTree.Stop(core);
		}
	}
}
