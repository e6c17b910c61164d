using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;
using Mono.Unix;
using Mono.Unix.Native;

namespace ML.Svc.Host
{
	/// <summary>
	/// The attendant service that each component runs as (BradaTro.&lt;Component&gt;.exe). It reads the
	/// plug-ins from ASettings.xml in the configuration folder, loads each enabled one in its own
	/// AppDomain with its own configuration file, calls Init and Start, and Stop when the service ends.
	/// Here it runs as a console process: Enter, Ctrl+C or SIGTERM stops it.
	/// </summary>
	public class AttendantService : MarshalByRefObject, IServiceHost
	{
		private const string _cat = "Attendant Service";
		private const string SETTINGS_FILE = "ASettings.xml";

		/// <summary>
		/// A loaded plug-in and the domain it runs in.
		/// </summary>
		private class LoadedPlugin
		{
			public string Name;
			public AppDomain Domain;
			public IServicePlugin Plugin;
		}

		private readonly string configDir;
		private readonly List<LoadedPlugin> plugins = new List<LoadedPlugin>();

		[MTAThread()]
		static int Main(string[] args)
		{
			string binDir = AppDomain.CurrentDomain.BaseDirectory;
			Directory.SetCurrentDirectory(binDir);

			string settingsDir = ConfigurationManager.AppSettings["SettingsDir"];
			if (String.IsNullOrEmpty(settingsDir))
			{
				settingsDir = Path.Combine("..", "Data");
			}

			ManualResetEvent stop = new ManualResetEvent(false);
			if (Environment.OSVersion.Platform == PlatformID.Unix)
			{
				WaitForSignals(stop);
			}

			AttendantService service = new AttendantService(Path.GetFullPath(Path.Combine(binDir, settingsDir)));
			if (!service.Start())
			{
				service.Stop();
				return 1;
			}

			Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
			{
				e.Cancel = true;
				stop.Set();
			};
			Console.WriteLine("The service is running. Press Enter or Ctrl+C to stop.");
			Thread reader = new Thread(delegate()
			{
				// Standard input that is closed from the start keeps the service running until Ctrl+C.
				if (Console.In.ReadLine() != null)
				{
					stop.Set();
				}
			});
			reader.IsBackground = true;
			reader.Start();
			stop.WaitOne();

			service.Stop();
			return 0;
		}

		/// <summary>
		/// Sets stop on SIGINT (Ctrl+C) and on SIGTERM (a service manager's stop). Console.CancelKeyPress
		/// alone sees neither: Mono handles Ctrl+C only when standard input is a terminal, and the embedded
		/// Firebird client, once a plug-in loads it, takes SIGINT and SIGTERM over without ending the process.
		/// </summary>
		private static void WaitForSignals(ManualResetEvent stop)
		{
			UnixSignal[] signals = new UnixSignal[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) };
			Thread waiter = new Thread(delegate()
			{
				UnixSignal.WaitAny(signals);
				stop.Set();
			});
			waiter.IsBackground = true;
			waiter.Start();
		}

		public AttendantService(string configDir)
		{
			this.configDir = configDir;
		}

		/// <summary>
		/// The service runs for as long as the process does.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>
		/// Loads, initialises and starts every enabled plug-in; a plug-in that fails is logged and
		/// left out. False only when the settings cannot be read.
		/// </summary>
		public bool Start()
		{
			string settingsPath = Path.Combine(configDir, SETTINGS_FILE);
			Trace.WriteLine("Loading plug-ins from: " + settingsPath, _cat);
			XmlDocument settings = new XmlDocument();
			try
			{
				settings.Load(settingsPath);
			}
			catch (Exception ex)
			{
				LogException(_cat, ex);
				return false;
			}

			foreach (XmlElement node in settings.SelectNodes("//PlugIn"))
			{
				string startupObject = node["StartupObject"] != null ? node["StartupObject"].InnerText.Trim() : "";
				string assemblyPath = node["Path"] != null ? node["Path"].InnerText.Trim() : "";
				if (!String.Equals(node.GetAttribute("Enabled"), "true", StringComparison.OrdinalIgnoreCase))
				{
					Trace.WriteLine("Plug-in disabled: " + startupObject, _cat);
					continue;
				}
				LoadedPlugin loaded = Load(startupObject, assemblyPath);
				if (loaded == null)
				{
					continue;
				}
				try
				{
					if (!loaded.Plugin.Init(this))
					{
						LogEvent("Plug-in " + loaded.Name + " failed to initialise", 0);
						Unload(loaded);
						continue;
					}
					if (!loaded.Plugin.Start())
					{
						LogEvent("Plug-in " + loaded.Name + " failed to start", 0);
					}
					plugins.Add(loaded);
					LogEvent("Plug-in started: " + loaded.Name, 0);
				}
				catch (Exception ex)
				{
					LogException(loaded.Name, ex);
					Unload(loaded);
				}
			}
			return true;
		}

		/// <summary>
		/// Stops the plug-ins in the reverse order of their start and unloads their domains.
		/// </summary>
		public void Stop()
		{
			for (int i = plugins.Count - 1; i >= 0; i--)
			{
				try
				{
					plugins[i].Plugin.Stop();
				}
				catch (Exception ex)
				{
					LogException(plugins[i].Name, ex);
				}
				Unload(plugins[i]);
				LogEvent("Plug-in stopped: " + plugins[i].Name, 0);
			}
			plugins.Clear();
		}

		/// <summary>
		/// Creates the plug-in's domain, whose configuration file is the plug-in assembly's own .config
		/// when there is one and the service's otherwise, and the plug-in object inside it.
		/// </summary>
		private LoadedPlugin Load(string startupObject, string assemblyPath)
		{
			string binDir = AppDomain.CurrentDomain.BaseDirectory;
			string fullPath = Path.GetFullPath(Path.Combine(binDir, assemblyPath));
			LoadedPlugin loaded = new LoadedPlugin();
			loaded.Name = startupObject;
			try
			{
				AppDomainSetup setup = new AppDomainSetup();
				setup.ApplicationBase = binDir;
				setup.ConfigurationFile = File.Exists(fullPath + ".config")
					? fullPath + ".config"
					: AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
				loaded.Domain = AppDomain.CreateDomain(startupObject, null, setup);
				loaded.Domain.DoCallBack(KeepAppSettings);
				loaded.Plugin = (IServicePlugin)loaded.Domain.CreateInstanceFromAndUnwrap(fullPath, startupObject);
				Trace.WriteLine("Plug-in loaded: " + startupObject + " from " + fullPath, _cat);
				return loaded;
			}
			catch (Exception ex)
			{
				LogException(startupObject, ex);
				Unload(loaded);
				return null;
			}
		}

		/// <summary>
		/// Under Mono, System.Web replaces the configuration system of every domain but the default one
		/// when it is first touched (the Firebird client and HttpUtility touch it), and the plug-in's
		/// appSettings are lost. Runs in the plug-in's domain: touches System.Web first, then puts the
		/// settings of the domain's configuration file back.
		/// </summary>
		private static void KeepAppSettings()
		{
			if (Type.GetType("Mono.Runtime") == null)
			{
				return;
			}
			bool hosted = System.Web.Hosting.HostingEnvironment.IsHosted;
			ExeConfigurationFileMap map = new ExeConfigurationFileMap();
			map.ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
			Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
			foreach (KeyValueConfigurationElement setting in config.AppSettings.Settings)
			{
				if (!hosted && ConfigurationManager.AppSettings[setting.Key] == null)
				{
					ConfigurationManager.AppSettings.Set(setting.Key, setting.Value);
				}
			}
		}

		private void Unload(LoadedPlugin loaded)
		{
			if (loaded.Domain == null)
			{
				return;
			}
			try
			{
				AppDomain.Unload(loaded.Domain);
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Cannot unload " + loaded.Name + ": " + ex.Message, _cat);
			}
			loaded.Domain = null;
		}

		public void LogEvent(string Message, int EventID)
		{
			Console.Out.WriteLine("{0:u} [{1}] {2}", DateTime.Now, EventID, Message);
			Trace.WriteLine(Message + " (" + EventID + ")", _cat);
		}

		public void LogException(string PluginName, Exception Exception)
		{
			Console.Error.WriteLine("{0:u} {1}: {2}", DateTime.Now, PluginName, Exception);
			Trace.WriteLine(PluginName + ": " + Exception.Message, _cat);
		}

		public void LogException(IServicePlugin Plugin, Exception Exception)
		{
			LogException(Plugin.GetPluginName(), Exception);
		}

		public string GetConfigDir()
		{
			return configDir;
		}
	}
}
