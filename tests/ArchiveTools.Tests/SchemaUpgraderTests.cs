using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Serialization;
using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using BradaTro.Ada.Security;
using BradaTro.CS;
using Store.Management;
using Tests.Shared;
using WinTools.Tests;
using Xunit;

namespace ArchiveTools.Tests
{
	public class SchemaUpgraderTests
	{
		/// <summary>
		/// The configuration the upgrader builds for an MS SQL store keeps a login and password
		/// holding XML's special characters as they were typed.
		/// </summary>
		[Fact]
		public void ConnectionStringKeepsALoginAndPasswordWithAnAmpersand()
		{
			Assembly upgrader = typeof(ArchiveStoresUpgrader.MainForm).Assembly;
			object details = Activator.CreateInstance(upgrader.GetType("ArchiveStoresUpgrader.DBDetails"), "Archive", Guid.NewGuid(),
				BradaTro.CS.DatabaseType.MsSql, BradaTro.CS.MetaDbEngine.None, "<Config xmlns=\"http://www.landetro.com/bradatro\"><SqlDatabase><Server>sql1</Server><DB>Archive</DB><Login>browse</Login><Password>secret</Password>" +
				"<AuthenticationType>SqlServer</AuthenticationType></SqlDatabase></Config>", BradaTro.CS.MessageType.Eml);
			Type builderType = upgrader.GetType("ArchiveStoresUpgrader.ConnectionStringBuilder");
			object builder = FormatterServices.GetUninitializedObject(builderType);
			string config = (string)builderType.GetMethod("CreateConnectionString", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(builder, new object[] { details, new ArchiveStoresUpgrader.Credentials("R&D", "p&ss<word") });

			Store.Dal.SqlConfiguration sql;
			Store.Dal.ConfigParser.ParseMsSqlConfiguration(config, out sql);
			Assert.Equal("R&D", sql.Login);
			Assert.Equal("p&ss<word", sql.Password);
		}

		/// <summary>
		/// The bulk schema upgrader started with /autostart, beside the configuration service of this
		/// process and the Store's management service over remoting: it lists the file-system
		/// store (metadata in Firebird) registered with the configuration service, connects to it
		/// with the fixed Firebird login, finds it at the latest schema, verifies it and updates
		/// its tokens.
		/// </summary>
		[Fact]
		public void AutostartVerifiesAFileSystemStoreAtTheLatestSchema()
		{
			TestDomain.KeepAppSettings();
			string root = Path.Combine(Path.GetTempPath(), "upgrader-" + Guid.NewGuid().ToString("N"));
			string configDir = Path.Combine(root, "Data");
			Directory.CreateDirectory(configDir);
			string bin = AppDomain.CurrentDomain.BaseDirectory;
			Directory.SetCurrentDirectory(bin);
			string managementAssembly = typeof(ManagementHelper).Assembly.Location;
			File.WriteAllText(Path.Combine(configDir, "ManagementSettings.xml"),
				File.ReadAllText(Path.Combine(bin, "ManagementSettings.xml")).Replace("<AssemblyName>Store.Management.dll</AssemblyName>",
				"<AssemblyName>" + managementAssembly + "</AssemblyName>"));
			File.Copy(Path.Combine(bin, "FBArchiveSchema.xml"), Path.Combine(configDir, "FBArchiveSchema.xml"));
			File.Copy(Path.Combine(bin, "BradaTroSettings.xml"), Path.Combine(configDir, "BradaTroSettings.xml"));

			IPrincipal system = new GenericPrincipal(new GenericIdentity("ArchiveTools.Tests"), new string[] { "System", "Administrator", "FullAccess" });
			// The authentication component sets the domain's thread principal (System) once, before
			// anything asks for a thread's principal.
			CSCoordinator configuration = new CSCoordinator();
			configuration.Init(configDir);
			new AdaAuthentication().Init(configDir);
			Thread.CurrentPrincipal = system;

			// The Store's management service, published at tcp://127.0.0.1:port/StoreManagement as the
			// Store's remoting host publishes it; the upgrader reaches it through its remoting client
			// (a well-known client type, as its .exe.config gives it).
			BradaTro.Store.Management management = new BradaTro.Store.Management();
			management.Init(configDir);
			int port;
			LoopbackRemoting.Register("upgrader-test", out port);
			RemotingServices.Marshal(management, "StoreManagement");
			typeof(BradaTro.Store.Management).GetField("INSTANCE", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			RemotingConfiguration.RegisterWellKnownClientType(typeof(BradaTro.Store.Management), string.Format("tcp://127.0.0.1:{0}/StoreManagement", port));

			// A file-system store: binaries in a folder, metadata in an embedded Firebird file.
			string binPath = Path.Combine(root, "fs");
			Directory.CreateDirectory(Path.Combine(binPath, "Binary"));
			string file = Path.Combine(root, "meta.fdb");
			string config = "<Config xmlns=\"http://www.landetro.com/bradatro\"><SqlDatabase><File>" + file +
				"</File><Login>SYSDBA</Login><Password>masterkey</Password></SqlDatabase><FileSystem><BinPath>" + binPath + "</BinPath><AuthenticationType>WindowsProcess</AuthenticationType></FileSystem></Config>";
			SchemaDetails details = new SchemaDetails(Store.Management.MessageType.Eml, Store.Management.DatabaseType.FS, Store.Management.DatabaseType.FireBird);
			ManagementHelper helper = new ManagementHelper(configDir, "LANDETRO.MAR");
			Assert.True(helper.CheckConnection(config, new SchemaDetails(Store.Management.MessageType.Eml, Store.Management.DatabaseType.FS, Store.Management.DatabaseType.FireBird)));
			helper.GetSchemaDetails(config, ref details);
			Assert.True(helper.CreateSchema(config, ref details));

			BradaTro.CS.Database db = FirebirdTestStore.Register(Guid.NewGuid().ToString(), BradaTro.CS.DatabaseType.FS, config);
			db.DatabaseName = "FS archive";
			FirebirdTestStore.SetStores(configuration, null, db);

			// A domain logon: no domain credentials are asked for.
			Environment.SetEnvironmentVariable("USERDNSDOMAIN", "EXAMPLE.COM");
			Exception failure = null;
			List<Form> before = UiThread.OpenForms();
			UiThread.Start(() =>
			{
				Thread.CurrentPrincipal = system;
				Application.Run(new ArchiveStoresUpgrader.MainForm(true, null));
			}, ex => failure = ex);
			ArchiveStoresUpgrader.MainForm shown = UiThread.WaitForForm<ArchiveStoresUpgrader.MainForm>(30000, before);
			try
			{
				ListView list = (ListView)UiThread.Field(shown, "lstMain");
				UiThread.WaitFor(shown, () => list.Items.Count == 1 && list.Items[0].SubItems[2].Text == "Latest schema"
					&& ((Button)UiThread.Field(shown, "btnUpgrade")).Enabled == false, 120000, "the upgrade of the store");
				Assert.Equal("FS archive", UiThread.Get(shown, () => list.Items[0].Text));
				Assert.Equal("File system + Firebird", UiThread.Get(shown, () => list.Items[0].SubItems[1].Text));
				Assert.Null(failure);
			}
			finally
			{
				UiThread.Do(shown, () => shown.Dispose());
				try { Directory.Delete(root, true); } catch (IOException) { }
			}
		}
	}
}
