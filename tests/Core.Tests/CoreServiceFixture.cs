using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using MailOut.Tests;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using BradaTro.Ada.Security;

namespace Core.Tests
{
	/// <summary>
	/// Core's, Core2's and the Store component's attendant services, started once from a fresh install tree, with a client channel in
	/// this process that carries the caller's identity on every call, as the components' configurations do.
	/// </summary>
	public class CoreServiceFixture : IDisposable
	{
		public const int Port = 8017;
		public const int Core2Port = 8014;
		public const int StorePort = 8018;
		public string BaseDir { get; private set; }
		private Process service;
		private readonly Process core2;
		private readonly Process store;

		/// <summary>
		/// The SMTP server that the tree's settings name: a sink in this process.
		/// </summary>
		public SmtpSink Smtp { get; private set; }

		public CoreServiceFixture()
		{
			BaseDir = InstallTree.LayOut();
			Smtp = new SmtpSink();
			string settings = Path.Combine(BaseDir, "Core", "Data", "BradaTroSettings.xml");
			File.WriteAllText(settings, File.ReadAllText(settings).Replace("<SmtpPort>25</SmtpPort>", "<SmtpPort>" + Smtp.Port + "</SmtpPort>"));
			// The Enveloper scans the pickup folder every 6 seconds instead of every minute.
			string enveloper = Path.Combine(BaseDir, "Core2", "Data", "ESettings.xml");
			File.WriteAllText(enveloper, File.ReadAllText(enveloper).Replace("Interval=\"1\"", "Interval=\"0.1\""));
			// The Store's maintenance passes every 3 seconds instead of every 10 minutes, and sees a change of the
			// configuration within 2 seconds.
			string maintenance = Path.Combine(BaseDir, "Store", "Data", "MaintenanceSettings.xml");
			File.WriteAllText(maintenance, File.ReadAllText(maintenance).Replace("<Interval>10</Interval>", "<Interval>0.05</Interval>"));
			string storeConfig = Path.Combine(BaseDir, "Store", "Bin", "BradaTro.Store.exe.config");
			File.WriteAllText(storeConfig, File.ReadAllText(storeConfig).Replace("\"CScacheTimer\" value=\"30\"", "\"CScacheTimer\" value=\"2\""));
			// Core's plug-ins (mailbox sync) see a change of the configuration within 2 seconds too.
			string coreConfig = Path.Combine(BaseDir, "Core", "Bin", "BradaTro.Core.exe.config");
			File.WriteAllText(coreConfig, File.ReadAllText(coreConfig).Replace("\"CScacheTimer\" value=\"30\"", "\"CScacheTimer\" value=\"2\""));
			// The mailbox pollers poll every 2 seconds instead of every 5 minutes, walk the folders every round and
			// queue the messages taken out of a folder.
			foreach (string poller in new string[] { "ExPolling", "EWSPolling" })
			{
				string pollerConfig = Path.Combine(BaseDir, "Core", "Bin", "BradaTro.UMPolling." + poller + ".exe.config");
				File.WriteAllText(pollerConfig, File.ReadAllText(pollerConfig).Replace("\"UMPollingInterval\" value=\"300\"", "\"UMPollingInterval\" value=\"2\"")
					.Replace("\"UMPollingFolderRounds\" value=\"12\" />", "\"UMPollingFolderRounds\" value=\"1\" />\r\n    <add key=\"UMPollingSkipDeleted\" value=\"false\" />"));
			}
			service = InstallTree.StartService(BaseDir, "Core", Port);
			core2 = InstallTree.StartService(BaseDir, "Core2", Core2Port);
			store = InstallTree.StartService(BaseDir, "Store", StorePort);
			RegisterClientChannel();
		}

		/// <summary>
		/// The client channel of this process, carrying the caller's identity on every call.
		/// </summary>
		public static void RegisterClientChannel()
		{
			if (ChannelServices.GetChannel("core-client") == null)
			{
				IClientChannelSinkProvider client = new AdaClientSinkProvider(null, null);
				client.Next = new BinaryClientFormatterSinkProvider();
				Hashtable properties = new Hashtable();
				properties["name"] = "core-client";
				ChannelServices.RegisterChannel(new TcpClientChannel(properties, client), false);
			}
		}

		/// <summary>
		/// Stops Core's service and starts it again, as an administrator restarts it for a setting its plug-ins read once
		/// (the mailbox poller's connection type).
		/// </summary>
		public void RestartCore()
		{
			InstallTree.Stop(service);
			service = InstallTree.StartService(BaseDir, "Core", Port);
		}

		public string Url(string uri)
		{
			return Url(Port, uri);
		}

		public string Url(int port, string uri)
		{
			return "tcp://127.0.0.1:" + port + "/" + uri;
		}

		/// <summary>
		/// The Store component's /StoreManagement, which the administrator's new-store wizard uses.
		/// </summary>
		public BradaTro.Store.Management StoreManagement()
		{
			return (BradaTro.Store.Management)Activator.GetObject(typeof(BradaTro.Store.Management), Url(StorePort, "StoreManagement"));
		}

		/// <summary>
		/// The connection (Store.Dal Config XML) of a new Firebird store file in the Store component's Data folder.
		/// </summary>
		public string NewFirebirdStoreConnection()
		{
			string file = Path.Combine(BaseDir, "Store", "Data", "archive-" + Guid.NewGuid().ToString("N") + ".fdb");
			return "<Config xmlns=\"http://www.landetro.com/bradatro\"><SqlDatabase><File>" + file +
				"</File><Login>SYSDBA</Login><Password>masterkey</Password></SqlDatabase></Config>";
		}

		public void Dispose()
		{
			InstallTree.Stop(store);
			InstallTree.Stop(core2);
			InstallTree.Stop(service);
			Smtp.Dispose();
		}
	}

	[Xunit.CollectionDefinition("Core")]
	public class CoreCollection : Xunit.ICollectionFixture<CoreServiceFixture>
	{
	}
}
