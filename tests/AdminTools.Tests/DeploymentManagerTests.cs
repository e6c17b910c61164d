using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Core.Tests;
using DeploymentManager;
using Xunit;

namespace AdminTools.Tests
{
	/// <summary>
	/// DeploymentManager.exe: the deployment options and applying them to an installed product
	/// tree (a copy of deploy/).
	/// </summary>
	public class DeploymentManagerTests : IDisposable
	{
		private readonly string root = Path.Combine(Path.GetTempPath(), "deploy_" + Guid.NewGuid().ToString("N"));

		public DeploymentManagerTests()
		{
			string deploy = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "deploy"));
			foreach (string file in Directory.GetFiles(deploy, "*", SearchOption.AllDirectories))
			{
				string target = Path.Combine(root, file.Substring(deploy.Length + 1));
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target);
			}
		}

		public void Dispose()
		{
			Directory.Delete(root, true);
		}

		private static string Value(string file, string xpath)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			return doc.SelectSingleNode(xpath).Value;
		}

		[Fact]
		public void Options_SurviveTheSettingsFile()
		{
			DeploymentOptions options = new DeploymentOptions();
			options.CoreEnable = CoreMode.ConfigurationOnly;
			options.StoreRemotingPort = 9018;
			XmlSerializer serializer = new XmlSerializer(typeof(DeploymentOptions));
			StringWriter text = new StringWriter();
			serializer.Serialize(text, options);

			DeploymentOptions read = (DeploymentOptions)serializer.Deserialize(new StringReader(text.ToString()));
			Assert.Equal(CoreMode.ConfigurationOnly, read.Core.Mode);
			Assert.Equal(9018, read.Store.RemotingPort);
			Assert.Equal(8019, read.SearchRemotingPort);
		}

		[Fact]
		public void Process_WritesModesAndPortsIntoTheInstalledConfiguration()
		{
			DeploymentOptions options = new DeploymentOptions();
			options.CoreEnable = CoreMode.ConfigurationOnly;
			options.StoreRemotingPort = 9018;
			Dictionary<Component, ServiceController> services = new Dictionary<Component, ServiceController>();
			foreach (Component component in Enum.GetValues(typeof(Component)))
				services[component] = null;

			new Updater(options, Environment.MachineName, root, services).Process();

			Assert.Equal("false", Value(Path.Combine(root, "Core2", "Data", "ASettings.xml"),
				"//PlugIn[StartupObject='BradaTro.DS.DSScheduler']/@Enabled"));
			Assert.Equal("9018", Value(Path.Combine(root, "Store", "Bin", "BradaTro.Store.Remoting.exe.config"),
				"//channels/channel[@ref='tcp']/@port"));
			// Mailbox synchronisation is published by Core.
			Assert.Equal("tcp://localhost:8017/Core/UMPolling", Value(Path.Combine(root, "ASPNET", "remoting.config"),
				"//wellknown[@type='BradaTro.UMPolling.Remote.UMRemote, BradaTro.UMPolling.Remote']/@url"));
		}

		[Fact]
		public void Apply_OnTheInstallTreeRestartsCoreAndSucceeds()
		{
			// As the README runs it: from the install base, with Core and WELBETRA running as console processes.
			string tree = InstallTree.LayOut();
			string current = Directory.GetCurrentDirectory();
			string remoting = Path.Combine(tree, "WELBETRA", "Bin", "BradaTro.WELBETRA.Remoting.exe.config");
			XmlDocument config = new XmlDocument();
			config.Load(remoting);
			XmlElement ttl = config.CreateElement("add");
			ttl.SetAttribute("key", "AdaTicketTTL");
			ttl.SetAttribute("value", "0");
			config.SelectSingleNode("/configuration/appSettings").AppendChild(ttl);
			config.Save(remoting);
			Process core = InstallTree.StartService(tree, "Core", 8017);
			Process welbetra = InstallTree.StartService(tree, "WELBETRA", 8020);
			MethodInfo stopHosts = typeof(MainForm).GetMethod("StopHosts", BindingFlags.Static | BindingFlags.NonPublic);
			Dictionary<Component, ServiceController> none = new Dictionary<Component, ServiceController>();
			foreach (Component component in Enum.GetValues(typeof(Component)))
				none[component] = null;
			// Apply starts Core again with this process's environment: give it the tree's own, as InstallTree.Run does.
			Environment.SetEnvironmentVariable("TMPDIR", Path.Combine(tree, "tmp"));
			Environment.SetEnvironmentVariable("FIREBIRD_LOCK", Path.Combine(tree, "firebird-lock"));
			try
			{
				Directory.SetCurrentDirectory(tree);
				using (MainForm form = new MainForm(null))
				{
					object[] started = new object[1];
					Assert.Equal(true, typeof(MainForm).GetMethod("Apply", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, started));
					Assert.Equal(true, started[0]);
				}
				Assert.True(core.HasExited, "Core still runs");
				// WELBETRA's Supervisor writes its stop lock through Core (authenticated anew on each call):
				// stopped before Core, it does so and ends cleanly.
				Assert.True(welbetra.HasExited, "WELBETRA still runs");
				Assert.Equal(0, welbetra.ExitCode);
				// The new Core serves its own clients at the address Apply wrote (Core's ipc port).
				Assert.Equal("ipc://MAR6/Core/CS", Value(Path.Combine(tree, "Core", "Bin", "BradaTro.Core.exe.config"),
					"//wellknown[@type='BradaTro.CS.CSCoordinator, BradaTro.ConfigurationServices']/@url"));
				DateTime until = DateTime.Now.AddSeconds(60);
				while (!File.Exists(Path.Combine(tree, "tmp", "MAR6")) && DateTime.Now < until)
					Thread.Sleep(250);
				Assert.True(File.Exists(Path.Combine(tree, "tmp", "MAR6")), "no ipc port");
			}
			finally
			{
				// Stops the Core Apply started, through Apply's own stop.
				stopHosts.Invoke(null, new object[] { none });
				Directory.SetCurrentDirectory(current);
				Environment.SetEnvironmentVariable("TMPDIR", null);
				Environment.SetEnvironmentVariable("FIREBIRD_LOCK", null);
				InstallTree.Stop(welbetra);
				InstallTree.Stop(core);
				Directory.Delete(tree, true);
			}
		}
	}
}
