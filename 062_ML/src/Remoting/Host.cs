/*
 * Hosts .NET Remoting server objects, either as a plugin under an IServiceHost or as a standalone
 * console process through Main. Init picks a configuration directory and reads RSettings.xml into
 * a RemotingSettings dataset. It then creates each enabled component listed there by reflection
 * and keeps it in a dictionary keyed by URI. Start configures channels from the executing
 * assembly's .config file, retrying on failure, and then marshals every stored component under its
 * URI. Stop uninitializes the stored components and unregisters all channels, so the calls belong
 * in the order Init, Start, Stop.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;
using System.Data;
using System.IO;

using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;


using System.Threading;

namespace ML.Remoting
{

	public class Host : MarshalByRefObject, ML.Svc.IServicePlugin, IDisposable
	{
		/// <summary>
		/// Trace category attached to every diagnostic line written by this class.
		/// </summary>
		private const string _cat = "Remoting Plugin";
        private const string _pluginName = "Remoting";

        /// <summary>
        /// Parent host; it is null when started through Main, and each LogException call checks it
        /// first, so in that case failures are only traced.
        /// </summary>
        private ML.Svc.IServiceHost hsParent;

        /// <summary>
        /// Filled by Init: the first Remoting row supplies the application name and the Component
        /// rows drive LoadComponents.
        /// </summary>
        private RemotingSettings SettingsDS;

        /// <summary>
        /// Read from settings in Init and assigned to RemotingConfiguration.ApplicationName once
        /// Start has configured the channels.
        /// </summary>
        private string _application;

        /// <summary>
        /// Components that passed every check and initialized, keyed by the row's URI; it stays
        /// null until LoadComponents runs. A later enabled row with the same URI replaces the
        /// earlier entry, so only the last instance for that URI is published and later
        /// uninitialized.
        /// </summary>
        private Dictionary<string, IRemotingComponent> components;




        /// <summary>
        /// Standalone entry point that runs the same Init, Start and Stop sequence a parent host
        /// would, with no parent.
        /// </summary>
        [MTAThread()]
        static void Main(string[] args)
        {
            // ProductPath is used only when it is set, non-empty and an existing directory; making
            // it the current directory lets relative component paths in LoadComponents resolve
            // against it.
            if (System.Configuration.ConfigurationManager.AppSettings["ProductPath"] != null &&
                System.Configuration.ConfigurationManager.AppSettings["ProductPath"] != "" &&
                System.IO.Directory.Exists(
                System.Configuration.ConfigurationManager.AppSettings["ProductPath"]))
            {
                System.IO.Directory.SetCurrentDirectory(System.Configuration.ConfigurationManager.AppSettings["ProductPath"]);
            }

            Host service1 = new Host();

            // The results of Init and Start are not checked here; if Init fails before
            // LoadComponents, components stays null, and PublishComponents and UnloadComponents
            // return at once.
            service1.Init(null);

            service1.Start();

            Console.WriteLine("The host application is currently running. Press Enter to exit.");
            // Blocks the main thread so the published objects stay reachable until Enter is
            // pressed.
            Console.ReadLine();

            service1.Stop();
        }



        public Host()
        {
        }


        /// <summary>
        /// Set in Init and passed to each component's own Init, so components read their settings
        /// from the same directory as RSettings.xml.
        /// </summary>
        private string _configdir = "";

        /// <summary>
        /// A null lease gives this object an unlimited remoting lifetime, so a remote reference to
        /// it does not expire while idle.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Returns false when the settings file cannot be read or has no Remoting row; otherwise it
        /// returns what LoadComponents returns, which is always true, even when no component loads.
        /// </summary>
        public bool Init(ML.Svc.IServiceHost host)
        {
            #region OnStart
            System.Diagnostics.Trace.WriteLine("Init", _cat);


            hsParent = host;

            


            // Directory precedence: the parent host's GetConfigDir, then the SettingsDir app
            // setting, then the application base directory. Only null is tested for SettingsDir,
            // so an empty value yields the bare relative path "RSettings.xml".
            if (host != null)
            {
                _configdir = host.GetConfigDir();
            }
            else
            {
                if (System.Configuration.ConfigurationManager.AppSettings["SettingsDir"] != null)
                {
                    _configdir = System.Configuration.ConfigurationManager.AppSettings["SettingsDir"];
                }
                else
                {
                    _configdir = AppDomain.CurrentDomain.BaseDirectory;
                }
            }

            string SettingsPath;

            // For example, a config directory of C:\cfg gives C:\cfg\RSettings.xml.
            SettingsPath = Path.Combine(_configdir, "RSettings.xml");


            System.Diagnostics.Trace.WriteLine("Init. Loading settings from: " + SettingsPath, _cat);
            SettingsDS = new RemotingSettings();

            try
            {
                // IgnoreSchema reads the data into the typed dataset's existing tables and skips
                // any inline schema in the file.
                SettingsDS.ReadXml(SettingsPath, System.Data.XmlReadMode.IgnoreSchema);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error-Init. Cannot read settings: " + ex.Message, _cat);
                if (hsParent != null)
                {
                    hsParent.LogException(GetPluginName(),
                        new ML.Exceptions.RemotingPluginException(ML.Exceptions.RemotingError.SettingsLoadFailed, ex));
                }
                return false;
            }


            try
            {
                // Indexing row 0 throws when the Remoting table is empty; the catch turns that
                // into a SettingsLoadFailed report and a false result.
                _application = SettingsDS.Remoting[0].ApplicationName;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error-Init. Cannot read settings: " + ex.Message, _cat);
                if (hsParent != null)
                {
                    hsParent.LogException(GetPluginName(),
                        new ML.Exceptions.RemotingPluginException(ML.Exceptions.RemotingError.SettingsLoadFailed, ex));
                }
                return false;
            }

            

            return LoadComponents();


            #endregion
        }

        public bool Start()
        {
            #region Start

            System.Diagnostics.Trace.WriteLine("Start", _cat);

            // Allows five attempts with a five-second pause after each failed one except the last,
            // so the worst case is about twenty seconds of waiting before giving up.
            const int RETRIES = 5;

            for (int retryCount1 = 0; retryCount1 < RETRIES; retryCount1++)
            {
                try
                {
                    System.Diagnostics.Trace.WriteLine("Attempting to start remoting. Retry #" + retryCount1, _cat);


                    // Load the remoting configuration from this assembly's .config file
                    string path = Assembly.GetExecutingAssembly().Location + ".config";

                    // The file name is the assembly's full path plus ".config", for example
                    // C:\app\Host.exe giving C:\app\Host.exe.config.
                    RemotingConfiguration.Configure(path, ensureSecurity: true);

                    // Log the URLs that will be serving the objects.

                    String urls = "";
                    foreach (IChannel chnl in ChannelServices.RegisteredChannels)
                    {
                        if (chnl is System.Runtime.Remoting.Channels.Ipc.IpcChannel)
                        {
                            foreach (String uri in
                                ((System.Runtime.Remoting.Channels.Ipc.IpcChannel)chnl)
                                .GetUrlsForUri(""))
                            {
                                urls = urls + uri + "; ";
                            }
                        }
                        if (chnl is System.Runtime.Remoting.Channels.Tcp.TcpChannel)
                        {
                            foreach (String uri in
                                ((System.Runtime.Remoting.Channels.Tcp.TcpChannel)chnl)
                                .GetUrlsForUri(""))
                            {
                                urls = urls + uri + "; ";
                            }
                        }

                    }
                    RemotingConfiguration.ApplicationName = _application;


                    System.Diagnostics.Trace.WriteLine("Binded to URLs: " + urls, _cat);
                    // Leaves the retry loop on the first attempt that raises no exception.
                    break;
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: Remoting error: " + e.Message, _cat);
                    try
                    {
                        System.Diagnostics.Trace.WriteLine("Unregistering channels", _cat);
                        // Unregisters whatever the failed attempt managed to register before the
                        // next attempt configures the channels again; a failure during this
                        // cleanup is only traced.
                        foreach (IChannel ch in System.Runtime.Remoting.Channels.ChannelServices.RegisteredChannels)
                        {
                            System.Runtime.Remoting.Channels.ChannelServices.UnregisterChannel(ch);
                        }
                    }
                    catch (Exception ea)
                    {
                        System.Diagnostics.Trace.WriteLine("Error: Cannot unregister: " + ea.Message, _cat);
                    }



                    // On the fifth failure it reports InitRetriesFailed and returns false without
                    // publishing any component.
                    if (retryCount1 == (RETRIES - 1))
                    {
                        System.Diagnostics.Trace.WriteLine("Error: Remoting: Give up trying. Exiting", _cat);
                        if (hsParent != null)
                        {
                            hsParent.LogException(GetPluginName(),
                                new ML.Exceptions.RemotingPluginException(ML.Exceptions.RemotingError.InitRetriesFailed, e));
                        }
                        return false;
                    }

                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(5));
                }
            }

            // Publishing waits until channels are configured, so objects are only marshaled once a
            // channel can serve them.
            PublishComponents();

            return true;
            #endregion
        }

        public void Stop()
        {
            System.Diagnostics.Trace.WriteLine("OnStop", _cat);

            // Components are uninitialized before their channels go away.
            UnloadComponents();

            System.Diagnostics.Trace.WriteLine("Unregistering channels", _cat);
            foreach (IChannel ch in System.Runtime.Remoting.Channels.ChannelServices.RegisteredChannels)
            {
                System.Runtime.Remoting.Channels.ChannelServices.UnregisterChannel(ch);
            }

            System.Diagnostics.Trace.WriteLine("Stopped", _cat);
        }

        public string GetPluginName()
        {
            return _pluginName;
        }

        public void Dispose()
        {

        }

        /// <summary>
        /// Walks every Component row and, for each enabled one, loads its assembly, looks up the
        /// named type, and checks that it implements IRemotingComponent and derives from
        /// MarshalByRefObject. It then creates and initializes the object and stores it by URI. Any
        /// failing step is traced, reported to the parent when there is one, and the row is
        /// skipped, so the method always returns true.
        /// </summary>
        protected bool LoadComponents()
        {
            System.Diagnostics.Trace.WriteLine("LoadComponents()", _cat);

            // Creates a new dictionary on every call, so components from an earlier call are no
            // longer reachable through it.
            components = new Dictionary<string, IRemotingComponent>(10);

            string _producthpath = System.Configuration.ConfigurationManager.AppSettings["ProductPath"];

            foreach (RemotingSettings.ComponentRow component in SettingsDS.Component)
            {
                if (component.Enabled == false)
                    continue;

                Assembly assm;
                // This name is used only in trace messages: the file path when no GCName is set,
                // otherwise the GCName.
                string AssemblyName = component.IsGCNameNull() ? component.Path : component.GCName;

                try
                {

                    // Without GCName, the path is tried under ProductPath first. For example,
                    // ProductPath D:\prod and Path bin\A.dll load D:\prod\bin\A.dll if it exists;
                    // otherwise bin\A.dll is loaded as given, relative to the current directory.
                    if (component.IsGCNameNull())
                    {
                        string fileName = component.Path;
                        if (File.Exists(Path.Combine(_producthpath ?? "", component.Path)))
                        {
                            fileName = Path.Combine(_producthpath ?? "", component.Path);

                        }

                        assm = Assembly.LoadFrom(fileName);
                    }
                    else
                    {
                        // With a GCName, the assembly is loaded by its display name instead of a
                        // file path.
                        assm = Assembly.Load(component.GCName);
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning-LoadComponents. Assembly not found: " + AssemblyName + "\r\n" + ex.Message, _cat);
                    if (hsParent != null)
                    {
                        hsParent.LogException(GetPluginName(),
                            new ML.Exceptions.RemotingPluginException(ML.Exceptions.RemotingError.AssemblyNotFound, ex));
                    }
                    continue; // ignore and proceed with next one
                }




                System.Diagnostics.Trace.WriteLine("LoadComponents. Assembly loaded: " + AssemblyName, _cat);

                Type objType = null;

                try
                {
                    // Exceptions from the lookup and a null result, which means the type was not
                    // found, are handled as separate branches below; both are reported as
                    // TypeNotFound.
                    objType = assm.GetType(component.RemotableObject);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning-LoadComponents. Type cannot be loaded: " + component.RemotableObject +
                        ", assembly: " + AssemblyName + ", error: " + ex.Message, _cat);
                    if (hsParent != null)
                    {
                        hsParent.LogException(GetPluginName(),
                            new ML.Exceptions.RemotingPluginException(ML.Exceptions.RemotingError.TypeNotFound));
                    }
                    continue; // ignore and proceed to next one
                }

                if (objType == null)
                {
                    System.Diagnostics.Trace.WriteLine("Warning-LoadComponents. Type not found: " + component.RemotableObject +
                        ", assembly: " + AssemblyName, _cat);
                    if (hsParent != null)
                    {
                        hsParent.LogException(GetPluginName(),
                            new ML.Exceptions.RemotingPluginException(ML.Exceptions.RemotingError.TypeNotFound));
                    }
                    continue; // ignore and proceed to next one
                }

                if (typeof(IRemotingComponent).IsAssignableFrom(objType) == false)
                {
                    System.Diagnostics.Trace.WriteLine("Warning-LoadComponents. Type not supported: " + component.RemotableObject +
                        ", assembly: " + AssemblyName, _cat);
                    if (hsParent != null)
                    {
                        hsParent.LogException(GetPluginName(),
                            new ML.Exceptions.RemotingPluginException(ML.Exceptions.RemotingError.TypeNotSupported));
                    }
                    continue; // ignore and proceed to next one
                }

                // This check is needed because PublishComponents casts each stored component to
                // MarshalByRefObject before marshaling it.
                if (typeof(MarshalByRefObject).IsAssignableFrom(objType) == false)
                {
                    System.Diagnostics.Trace.WriteLine("Warning-LoadComponents. Type is not MarshalByRefObject: " + component.RemotableObject +
                        ", assembly: " + AssemblyName, _cat);
                    if (hsParent != null)
                    {
                        hsParent.LogException(GetPluginName(),
                            new ML.Exceptions.RemotingPluginException(ML.Exceptions.RemotingError.TypeNotSupported));
                    }
                    continue; // ignore and proceed to next one
                }

                System.Diagnostics.Trace.WriteLine("LoadComponents. Create object: " + AssemblyName + ", " + component.RemotableObject, _cat);
                try
                {
                    // Activator.CreateInstance needs a public parameterless constructor; if it
                    // throws, the catch below reports the failure as Unknown.
                    IRemotingComponent newService = Activator.CreateInstance(objType) as IRemotingComponent;

                    System.Diagnostics.Trace.WriteLine("LoadComponents. Initialize component", _cat);

                    // A component whose Init returns false is never stored, so it is neither
                    // published nor uninitialized later.
                    if (!newService.Init(_configdir))
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: LoadComponents. Cannot initialize: " + AssemblyName + ", " + component.RemotableObject, _cat);
                        if (hsParent != null)
                        {
                            hsParent.LogException(GetPluginName(),
                                new ML.Exceptions.RemotingPluginException(ML.Exceptions.RemotingError.InitFailed));
                        }
                        continue; // ignore and proceed to next one
                    }

                    components[component.URI] = newService;

                    System.Diagnostics.Trace.WriteLine("LoadComponents. Component initialized OK", _cat);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error: LoadComponents. Unhandled error: " + ex.Message, _cat);
                    if (hsParent != null)
                    {
                        hsParent.LogException(GetPluginName(),
                            new ML.Exceptions.RemotingPluginException(ML.Exceptions.RemotingError.Unknown, ex));
                    }
                    continue;
                }
            }
            return true;
        }

        /// <summary>
        /// Marshals each stored component under its URI key; a failure on one URI is traced and
        /// reported, and the loop moves on to the rest.
        /// </summary>
        protected void PublishComponents()
        {
            System.Diagnostics.Trace.WriteLine("PublishComponents", _cat);

            if (components == null)
                return; 

            foreach (string uri in components.Keys)
            {
                try
                {

                    System.Diagnostics.Trace.WriteLine("PublishComponents. Publish:" + uri, _cat);

                    // Make the object available for remote use.
                    var objRef = RemotingServices.Marshal(components[uri] as MarshalByRefObject, uri);

                    System.Diagnostics.Trace.WriteLine("PublishComponents. Published:" + objRef.URI, _cat);

                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error: PublishComponents. Publishing error: " + ex.Message, _cat);
                    if (hsParent != null)
                    {
                        hsParent.LogException(GetPluginName(),
                            new ML.Exceptions.RemotingPluginException(ML.Exceptions.RemotingError.PublishFailed, ex));
                    }
                    continue; // ignore error
                }

            }
        }

        /// <summary>
        /// Calls UnInit on every stored component. Unlike the other steps, an exception here is
        /// only traced and not reported to the parent host, and the loop continues with the next
        /// component.
        /// </summary>
        protected void UnloadComponents()
        {
            System.Diagnostics.Trace.WriteLine("UnloadComponents", _cat);

            if (components == null)
                return;

            foreach (string uri in components.Keys)
            {
                try
                {
                    System.Diagnostics.Trace.WriteLine("UnloadComponents. Unload:" + uri, _cat);
                    IRemotingComponent comp = components[uri];

                    // A stored entry is never null, but the check keeps the loop from throwing on
                    // one.
                    if (comp != null)
                    {
                        comp.UnInit();
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: UnloadComponents. Unhandled error: " + ex.Message, _cat);
                    continue; // ignore error
                }


            }
        }

	}
}
