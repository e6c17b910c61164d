using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace DeploymentManager
{
	/// <summary>
	/// The deployment editor: the options of this machine's installation in a property grid,
	/// saved to and loaded from a settings file, and applied to the installed product's
	/// configuration files (and services) by Updater.
	/// </summary>
	public partial class MainForm : Form
	{
		private const string _cat = "Deployment";
		/// <summary>
		/// The settings file kept in the product folder when none is named.
		/// </summary>
		internal const string DefaultFileName = "DeploymentSettings.xml";

		private DeploymentOptions options;
		private string fileName;

		public MainForm(string file)
		{
			InitializeComponent();
			Icon = Properties.Resources.icon_main;
			fileName = file ?? Path.Combine(ProductPath, DefaultFileName);
			options = new DeploymentOptions();
			if (File.Exists(fileName))
				Open(fileName);
			else
				SetStatus(Properties.Resources.Status_Ready);
			propertyGrid.SelectedObject = options;
		}

		/// <summary>
		/// The installed product's base folder (app setting ProductPath, default the current folder).
		/// </summary>
		internal static string ProductPath
		{
			get
			{
				string path = ConfigurationManager.AppSettings["ProductPath"];
				return string.IsNullOrEmpty(path) ? Directory.GetCurrentDirectory() : path;
			}
		}

		internal static DeploymentOptions Load(string file)
		{
			using (FileStream stream = File.OpenRead(file))
				return (DeploymentOptions)new XmlSerializer(typeof(DeploymentOptions)).Deserialize(stream);
		}

		internal static void Save(DeploymentOptions options, string file)
		{
			using (FileStream stream = File.Create(file))
				new XmlSerializer(typeof(DeploymentOptions)).Serialize(stream, options);
		}

		private void Open(string file)
		{
			try
			{
				options = Load(file);
				fileName = file;
				propertyGrid.SelectedObject = options;
				SetStatus(Properties.Resources.Status_Loaded + " " + file);
			}
			catch (Exception e)
			{
				Trace.WriteLine("Error: cannot open " + file + ": " + e, _cat);
				MessageBox.Show(this, Properties.Resources.Error_FileOpenFail + "\n" + e.Message, Properties.Resources.Error,
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private bool SaveTo(string file)
		{
			try
			{
				Save(options, file);
				fileName = file;
				SetStatus(string.Format(Properties.Resources.ConfigSavedTo_Format, file));
				return true;
			}
			catch (Exception e)
			{
				Trace.WriteLine("Error: cannot save " + file + ": " + e, _cat);
				MessageBox.Show(this, Properties.Resources.Error_FileSaveFail + "\n" + e.Message, Properties.Resources.Error,
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
		}

		private void SetStatus(string text)
		{
			statusLabel.Text = text;
		}

		private void openButton_Click(object sender, EventArgs e)
		{
			openFileDialog.FileName = fileName;
			if (openFileDialog.ShowDialog(this) == DialogResult.OK)
				Open(openFileDialog.FileName);
		}

		private void saveButton_Click(object sender, EventArgs e)
		{
			saveFileDialog.FileName = fileName;
			if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
				SaveTo(saveFileDialog.FileName);
		}

		/// <summary>
		/// Saves the options, stops the installed services, updates the product's configuration and
		/// starts the services that were running again.
		/// </summary>
		private void applyButton_Click(object sender, EventArgs e)
		{
			if (!SaveTo(fileName))
				return;
			Cursor = Cursors.WaitCursor;
			try
			{
				Dictionary<Component, ServiceController> services = Services(Environment.MachineName);
				SetStatus(Properties.Resources.Progress_StopServices);
				List<ServiceController> stopped = StopServices(services);
				SetStatus(Properties.Resources.Progress_ApplyChanges);
				bool result = new Updater(options, Environment.MachineName, ProductPath, services).Process();
				SetStatus(Properties.Resources.Progress_StartServices);
				bool started = StartServices(stopped);
				SetStatus(result ? Properties.Resources.Progress_ChangesApplied : Properties.Resources.Progress_Updates_Fail);
				if (!result || !started)
					MessageBox.Show(this, result ? Properties.Resources.Progress_StartServices_Fail : Properties.Resources.Progress_ProcessMsgDesc_Fail,
						Properties.Resources.Progress_ProcessMsgTitle_Fail, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// The installed product services by component (LANDETRO.MailArchiver.&lt;Component&gt;); null
		/// where a service is not installed or services cannot be reached.
		/// </summary>
		internal static Dictionary<Component, ServiceController> Services(string machineName)
		{
			Dictionary<Component, ServiceController> services = new Dictionary<Component, ServiceController>();
			foreach (Component component in Enum.GetValues(typeof(Component)))
			{
				ServiceController service = null;
				try
				{
					service = new ServiceController("LANDETRO.MailArchiver." + component, machineName);
					ServiceControllerStatus status = service.Status;
				}
				catch (Exception e)
				{
					Trace.WriteLine("Service of " + component + " not available: " + e.Message, _cat);
					service = null;
				}
				services[component] = service;
			}
			return services;
		}

		private List<ServiceController> StopServices(Dictionary<Component, ServiceController> services)
		{
			List<ServiceController> stopped = new List<ServiceController>();
			foreach (ServiceController service in services.Values)
			{
				if (service == null || service.Status != ServiceControllerStatus.Running)
					continue;
				try
				{
					service.Stop();
					service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(2));
					stopped.Add(service);
				}
				catch (Exception e)
				{
					Trace.WriteLine(string.Format(Properties.Resources.Error_CannotStopService_Format, service.ServiceName) + " " + e.Message, _cat);
				}
			}
			return stopped;
		}

		private bool StartServices(List<ServiceController> services)
		{
			bool result = true;
			foreach (ServiceController service in services)
			{
				try
				{
					service.Refresh();
					service.Start();
				}
				catch (Exception e)
				{
					Trace.WriteLine(string.Format(Properties.Resources.Error_CannotStartService_Format, service.ServiceName) + " " + e.Message, _cat);
					result = false;
				}
			}
			return result;
		}
	}
}
