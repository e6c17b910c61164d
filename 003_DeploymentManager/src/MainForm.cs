using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Xml.Serialization;
using Mono.Unix;
using Mono.Unix.Native;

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
                bool started;
                bool result = Apply(out started);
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
        /// Stops the installed services (and the components running as console processes where no
        /// service control manager answers), runs the Updater and starts what was stopped again.
        /// Returns the Updater's result; started is false when something could not be started.
        /// </summary>
        private bool Apply(out bool started)
        {
            Dictionary<Component, ServiceController> services = Services(Environment.MachineName);
            SetStatus(Properties.Resources.Progress_StopServices);
            List<ServiceController> stopped = StopServices(services);
            List<Component> stoppedHosts = StopHosts(services);
            SetStatus(Properties.Resources.Progress_ApplyChanges);
            bool result = new Updater(options, Environment.MachineName, ProductPath, services).Process();
            SetStatus(Properties.Resources.Progress_StartServices);
            started = StartServices(stopped) & StartHosts(stoppedHosts, options.Core.RemotingPort);
            SetStatus(result ? Properties.Resources.Progress_ChangesApplied : Properties.Resources.Progress_Updates_Fail);
            return result;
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

        /// <summary>
        /// The console program of a component: &lt;product&gt;/&lt;Component&gt;/Bin/BradaTro.&lt;Component&gt;.exe,
        /// which runs as "mono BradaTro.&lt;Component&gt;.exe" from its Bin folder where there are no services.
        /// </summary>
        private static string HostPath(Component component)
        {
            return Path.GetFullPath(Path.Combine(Path.Combine(Path.Combine(ProductPath, component.ToString()), "Bin"), "BradaTro." + component + ".exe"));
        }

        /// <summary>
        /// Stands in for the service control manager on Unix, where the components of this
        /// installation without a service run as console processes: each such process (found in /proc
        /// by its command line and working folder) is sent SIGTERM, on which the service host stops,
        /// and waited for. Like the service control manager with dependent services, it stops the
        /// components that use Core before Core (WELBETRA's Supervisor writes its lock through Core
        /// on stopping): in the reverse order of Component. Returns the components stopped.
        /// </summary>
        private static List<Component> StopHosts(Dictionary<Component, ServiceController> services)
        {
            List<Component> stopped = new List<Component>();
            if (Environment.OSVersion.Platform != PlatformID.Unix)
                return stopped;
            List<Component> components = new List<Component>(services.Keys);
            components.Sort();
            components.Reverse();
            foreach (Component component in components)
            {
                if (services[component] != null)
                    continue;
                string exe = HostPath(component);
                foreach (string proc in Directory.GetDirectories("/proc"))
                {
                    int pid;
                    if (!int.TryParse(Path.GetFileName(proc), out pid) || !RunsHost(proc, exe))
                        continue;
                    try
                    {
                        Terminate(pid);
                        DateTime until = DateTime.Now.AddMinutes(2);
                        while (Directory.Exists(proc) && RunsHost(proc, exe))
                        {
                            if (DateTime.Now > until)
                                throw new System.TimeoutException();
                            System.Threading.Thread.Sleep(250);
                        }
                        stopped.Add(component);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(string.Format(Properties.Resources.Error_CannotStopService_Format, exe) + " " + e.Message, _cat);
                    }
                }
            }
            return stopped;
        }

        /// <summary>
        /// Sends a process SIGTERM (apart from StopHosts, so that Mono.Posix is loaded on Unix only).
        /// </summary>
        private static void Terminate(int pid)
        {
            if (Syscall.kill(pid, Signum.SIGTERM) != 0)
                throw new IOException(Stdlib.GetLastError().ToString());
        }

        /// <summary>
        /// Whether the process of a /proc folder runs exe: one of its arguments, taken from its working
        /// folder, names it.
        /// </summary>
        private static bool RunsHost(string proc, string exe)
        {
            try
            {
                string cwd = UnixPath.ReadLink(Path.Combine(proc, "cwd"));
                foreach (string argument in File.ReadAllText(Path.Combine(proc, "cmdline")).Split('\0'))
                {
                    if (argument.EndsWith(Path.GetFileName(exe)) && Path.GetFullPath(Path.Combine(cwd, argument)) == exe)
                        return true;
                }
            }
            catch (Exception)
            {
                // Gone, or another user's process.
            }
            return false;
        }

        /// <summary>
        /// Starts the components StopHosts stopped again as the README starts them: mono
        /// BradaTro.&lt;Component&gt;.exe in its Bin folder, with the environment of this program and
        /// standard input closed (the service host then runs until SIGTERM or Ctrl+C). Core, stopped
        /// last, starts first, and the others only once it serves on corePort.
        /// </summary>
        private static bool StartHosts(List<Component> components, int corePort)
        {
            bool result = true;
            List<Component> order = new List<Component>(components);
            order.Reverse();
            foreach (Component component in order)
            {
                string exe = HostPath(component);
                try
                {
                    ProcessStartInfo info = new ProcessStartInfo("mono", Path.GetFileName(exe));
                    info.WorkingDirectory = Path.GetDirectoryName(exe);
                    info.UseShellExecute = false;
                    info.RedirectStandardInput = true;
                    Process process = Process.Start(info);
                    process.StandardInput.Close();
                    if (component == Component.Core && !Serves(process, corePort))
                        throw new System.TimeoutException("Core does not serve on port " + corePort);
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format(Properties.Resources.Error_CannotStartService_Format, exe) + " " + e.Message, _cat);
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Waits up to two minutes until a port of 127.0.0.1 takes connections; false when the process
        /// ends first or the time is up.
        /// </summary>
        private static bool Serves(Process process, int port)
        {
            DateTime until = DateTime.Now.AddMinutes(2);
            while (!process.HasExited && DateTime.Now < until)
            {
                try
                {
                    using (new System.Net.Sockets.TcpClient("127.0.0.1", port))
                        return true;
                }
                catch (System.Net.Sockets.SocketException)
                {
                    System.Threading.Thread.Sleep(250);
                }
            }
            return false;
        }
    }
}
