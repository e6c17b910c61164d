/*
 * Rewrites the configuration files, Windows service settings and debug log settings of each
 * installed product component to match one DeploymentOptions object. Process runs one step per
 * concern (debug logs, ASP.NET, Core, Store, Search, WELBETRA, VSS) and finishes with the shared
 * step that points the remoting clients of all components at a central or local Core. Every step
 * ANDs the booleans of its calls, so one failure does not stop the later calls; it only makes the
 * final result false. File paths are built from basePath and the component name. All XML edits end
 * in the eight-argument UpdateConfigXml, which loads one file, changes, adds or removes one node,
 * and saves it. Service account changes go through the ServiceController map given to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.Xml;
using System.IO;

using BradaTro.UMPolling.Remote;

namespace DeploymentManager
{
	/// <summary>
	/// Holds no state between calls beyond the constructor arguments, so Process can be run again
	/// with the same instance. Each run rewrites the files from the current options.
	/// </summary>
	public class Updater
	{
        /// <summary>
        /// Trace category passed with every Trace.WriteLine, so this class's messages can be told
        /// apart from other output.
        /// </summary>
        private const string _cat = "Deployment";
        /// <summary>
        /// Shared with the caller and changed here: the Core, Store, Search and WELBETRA steps
        /// replace a null ServicePassword with an empty string in this object.
        /// </summary>
        private DeploymentOptions options;
        /// <summary>
        /// Only used when opening the registry helper for the unmanaged debug log settings.
        /// </summary>
        private string machineName;
        /// <summary>
        /// Root folder of the installation; GetComponentPath appends the component name to it, so
        /// each component lives in its own subfolder.
        /// </summary>
        private string basePath;

        /// <summary>
        /// UpdateServiceParams looks up Core, Core2, Store, Search and WELBETRA with the indexer,
        /// so the map needs an entry for each of them, even if that entry is null.
        /// </summary>
        private Dictionary<Component, ServiceController> services;
        
        /// <summary>
        /// Only stores the references. Nothing is validated here, so null options or a missing map
        /// entry only surfaces when Process reaches the code that uses it.
        /// </summary>
        public Updater(
            DeploymentOptions options,
            string machineName,
            string basePath,
            Dictionary<Component, ServiceController> services)
        {
            this.options = options;
            this.machineName = machineName;
            this.basePath = basePath;
            this.services = services;
        }

        /// <summary>
        /// Runs every update step and returns true only if all of them succeeded; individual
        /// failures are written to Trace rather than thrown.
        /// </summary>
        public bool Process()
        {
            bool result = true;
            
            // The non-short-circuit &= means every step still runs after an earlier step has
            // failed.
            result &= UpdateDebugLogs();
            result &= UpdateAspNetSpecific();
            result &= UpdateCoreSpecific();
            result &= UpdateStoreSpecific();
            result &= UpdateSearchSpecific();

            result &= UpdateWelbetraSpecific();

            result &= UpdateVSS();

            // UpdateGeneric runs last, after the component-specific steps. Returning false here
            // gives the same result as ANDing it into result.
            if (!UpdateGeneric()) return (false);
            return result;
        }

        /// <summary>
        /// Sets the entries that link the components to each other: remoting client URLs for
        /// configuration services and tickets, the admin group, the service accounts of the three
        /// services, and the directory lookup mode.
        /// </summary>
        private bool UpdateGeneric()
        {
            Trace.WriteLine("UpdateGeneric", _cat);
            bool result = true;
            // A non-empty CentralCoreUrl switches Core to remote configuration. The flag is
            // written to Core's product config as a lowercase "true" or "false".
            bool CentralCore = !String.IsNullOrEmpty(options.CentralCoreUrl);


            result &= UpdateProductConfigEntry(Component.Core, "RemoteAdaConfiguration", CentralCore.ToString().ToLower());

            string localUrlCS = "ipc://MAR6/Core";
            string localUrlTickets = String.Format("tcp://localhost:{0}/Core", options.Core.RemotingPort);

            string urlCS;
            string urlTickets;
            // With a central Core, Core and the other components all use the central URL. Without
            // one, Core's own bin config uses the local IPC URL, while the other components use
            // the local TCP URL.
            if(CentralCore)
            {
                urlCS = options.CentralCoreUrl;
                urlTickets = options.CentralCoreUrl;

                // Only Core's remoting-hosted config gets a CS client entry in the central case;
                // in the local case that entry is removed, and removing an entry that is already
                // absent still counts as success.
                result &= UpdateRemotingClientEntry(Component.Core, true, "BradaTro.CS.CSCoordinator, BradaTro.ConfigurationServices", urlCS + "/CS");
            }
            else
            {
                urlCS = localUrlCS;
                urlTickets = localUrlTickets;
                result &= DeleteRemotingClientEntry(Component.Core, true, "BradaTro.CS.CSCoordinator, BradaTro.ConfigurationServices");
            }

            // Core's bin config (runsUnderRemoting false) always gets CS and Tickets clients on
            // urlCS, whichever branch ran above.
            result &= UpdateRemotingClientEntry(Component.Core, false, "BradaTro.CS.CSCoordinator, BradaTro.ConfigurationServices", urlCS + "/CS");
            result &= UpdateRemotingClientEntry(Component.Core, false, "BradaTro.TS.TicketService, BradaTro.TicketServices", urlCS + "/Tickets");

            // Core2, Store, Search and WELBETRA get their CS client entries in both the remoting
            // config (true) and the bin config (false), both pointing at urlTickets.
            result &= UpdateRemotingClientEntry(Component.Core2, true, "BradaTro.CS.CSCoordinator, BradaTro.ConfigurationServices", urlTickets + "/CS");
            result &= UpdateRemotingClientEntry(Component.Core2, false, "BradaTro.CS.CSCoordinator, BradaTro.ConfigurationServices", urlTickets + "/CS");

            result &= UpdateRemotingClientEntry(Component.Store, true, "BradaTro.CS.CSCoordinator, BradaTro.ConfigurationServices", urlTickets + "/CS");
            result &= UpdateRemotingClientEntry(Component.Store, false, "BradaTro.CS.CSCoordinator, BradaTro.ConfigurationServices", urlTickets + "/CS");

            result &= UpdateRemotingClientEntry(Component.Search, true, "BradaTro.CS.CSCoordinator, BradaTro.ConfigurationServices", urlTickets + "/CS");
            result &= UpdateRemotingClientEntry(Component.Search, false, "BradaTro.CS.CSCoordinator, BradaTro.ConfigurationServices", urlTickets + "/CS");

            // ASP.NET only has the remoting.config side here (true); GetRemotingConfig resolves
            // ASPNET to its remoting.config file.
            result &= UpdateRemotingClientEntry(Component.ASPNET, true, "BradaTro.CS.CSCoordinator, BradaTro.ConfigurationServices", urlTickets + "/CS");

            result &= UpdateRemotingClientEntry(Component.ASPNET, true, "BradaTro.TS.TicketService, BradaTro.TicketServices", urlTickets + "/Tickets");

            // licensing moved to core always
            result &= UpdateRemotingClientEntry(Component.ASPNET, true, "BradaTro.Licensing.RCInformation, BradaTro.Licensing.RCRemoting", urlTickets + "/Licensing");

            result &= UpdateRemotingClientEntry(Component.WELBETRA, true, "BradaTro.CS.CSCoordinator, BradaTro.ConfigurationServices", urlTickets + "/CS");
            result &= UpdateRemotingClientEntry(Component.WELBETRA, false, "BradaTro.CS.CSCoordinator, BradaTro.ConfigurationServices", urlTickets + "/CS");

            // handle admin group resolution
            bool adminInAda = !String.IsNullOrEmpty(options.AdminGroup);
            // Both keys are written together or removed together for Core, Core2, Store, Search
            // and WELBETRA, so they never get out of step. ASP.NET's web.config is left alone.
            if (adminInAda)
            {
                result &= UpdateProductConfigEntry(Component.Core, "AdminResolveInAda", "true");
                result &= UpdateProductConfigEntry(Component.Core2, "AdminResolveInAda", "true");
                result &= UpdateProductConfigEntry(Component.Store, "AdminResolveInAda", "true");
                result &= UpdateProductConfigEntry(Component.Search, "AdminResolveInAda", "true");
                result &= UpdateProductConfigEntry(Component.WELBETRA, "AdminResolveInAda", "true");

                result &= UpdateProductConfigEntry(Component.Core, "AdminsGroup", options.AdminGroup);
                result &= UpdateProductConfigEntry(Component.Core2, "AdminsGroup", options.AdminGroup);
                result &= UpdateProductConfigEntry(Component.Store, "AdminsGroup", options.AdminGroup);
                result &= UpdateProductConfigEntry(Component.Search, "AdminsGroup", options.AdminGroup);
                result &= UpdateProductConfigEntry(Component.WELBETRA, "AdminsGroup", options.AdminGroup);
            }
            else
            {
                result &= DeleteProductConfigEntry(Component.Core, "AdminResolveInAda");
                result &= DeleteProductConfigEntry(Component.Core2, "AdminResolveInAda");
                result &= DeleteProductConfigEntry(Component.Store, "AdminResolveInAda");
                result &= DeleteProductConfigEntry(Component.Search, "AdminResolveInAda");
                result &= DeleteProductConfigEntry(Component.WELBETRA, "AdminResolveInAda");

                result &= DeleteProductConfigEntry(Component.Core, "AdminsGroup");
                result &= DeleteProductConfigEntry(Component.Core2, "AdminsGroup");
                result &= DeleteProductConfigEntry(Component.Store, "AdminsGroup");
                result &= DeleteProductConfigEntry(Component.Search, "AdminsGroup");
                result &= DeleteProductConfigEntry(Component.WELBETRA, "AdminsGroup");
            }

            // ADA service accounts are specified per product
            bool isCoreServiceUser = !options.Core.ServiceUserName.Equals(@".\LocalSystem", StringComparison.InvariantCultureIgnoreCase);
            bool isStoreServiceUser = !options.Store.ServiceUserName.Equals(@".\LocalSystem", StringComparison.InvariantCultureIgnoreCase);
            bool isSearchServiceUser = !options.Search.ServiceUserName.Equals(@".\LocalSystem", StringComparison.InvariantCultureIgnoreCase);

            // An account counts as a custom service user unless its name is ".\LocalSystem" in any
            // letter case. ServiceUserName has to be non-null, because Equals is called on it
            // outside any try. Each account name is copied into the product configs of Core, Store
            // and Search, or removed from all three.
            if (isCoreServiceUser)
            {
                result &= UpdateProductConfigEntry(Component.Core, "CoreService", options.Core.ServiceUserName);
                result &= UpdateProductConfigEntry(Component.Store, "CoreService", options.Core.ServiceUserName);
                result &= UpdateProductConfigEntry(Component.Search, "CoreService", options.Core.ServiceUserName);
            }
            else
            {
                result &= DeleteProductConfigEntry(Component.Core, "CoreService");
                result &= DeleteProductConfigEntry(Component.Store, "CoreService");
                result &= DeleteProductConfigEntry(Component.Search, "CoreService");
            }

            if (isStoreServiceUser)
            {
                result &= UpdateProductConfigEntry(Component.Core, "StoreService", options.Store.ServiceUserName);
                result &= UpdateProductConfigEntry(Component.Store, "StoreService", options.Store.ServiceUserName);
                result &= UpdateProductConfigEntry(Component.Search, "StoreService", options.Store.ServiceUserName);
            }
            else
            {
                result &= DeleteProductConfigEntry(Component.Core, "StoreService");
                result &= DeleteProductConfigEntry(Component.Store, "StoreService");
                result &= DeleteProductConfigEntry(Component.Search, "StoreService");
            }

            if (isSearchServiceUser)
            {
                result &= UpdateProductConfigEntry(Component.Core, "SearchService", options.Search.ServiceUserName);
                result &= UpdateProductConfigEntry(Component.Store, "SearchService", options.Search.ServiceUserName);
                result &= UpdateProductConfigEntry(Component.Search, "SearchService", options.Search.ServiceUserName);
            }
            else
            {
                result &= DeleteProductConfigEntry(Component.Core, "SearchService");
                result &= DeleteProductConfigEntry(Component.Store, "SearchService");
                result &= DeleteProductConfigEntry(Component.Search, "SearchService");
            }

            // The value written is the inverse of AdaUseGlobalCatalog: with the global catalog
            // enabled, every listed component gets "false".
            result &= UpdateProductConfigEntry(Component.Core, "DSUseLoggedOnDomain",(!options.AdaUseGlobalCatalog).ToString().ToLower());
            result &= UpdateProductConfigEntry(Component.Core2, "DSUseLoggedOnDomain", (!options.AdaUseGlobalCatalog).ToString().ToLower());
            result &= UpdateProductConfigEntry(Component.Store, "DSUseLoggedOnDomain", (!options.AdaUseGlobalCatalog).ToString().ToLower());
            result &= UpdateProductConfigEntry(Component.Search, "DSUseLoggedOnDomain", (!options.AdaUseGlobalCatalog).ToString().ToLower());
            result &= UpdateProductConfigEntry(Component.WELBETRA, "DSUseLoggedOnDomain", (!options.AdaUseGlobalCatalog).ToString().ToLower());
            return result;
        }
        
        /// <summary>
        /// Writes the ASP.NET appSettings in web.config, the remoting client URLs in
        /// remoting.config, and the httpRuntime enable flag.
        /// </summary>
        private bool UpdateAspNetSpecific()
        {
            Trace.WriteLine("UpdateAspNetSpecific", _cat);
            bool result = true;

            // Booleans are written in lowercase via ToString().ToLower(), because bool.ToString
            // gives "True"/"False". AuthenticationMode is written as its enum name without
            // lowercasing.
            result &= UpdateProductConfigEntry(Component.ASPNET, "InstallationID", options.AspNet.EnableServerTags.ToString().ToLower());
            result &= UpdateProductConfigEntry(Component.ASPNET, "AuthenticationMode", options.AspNet.AuthenticationMode.ToString());
            result &= UpdateProductConfigEntry(Component.ASPNET, "noScrubber", (!options.AspNet.EnableScrubber).ToString().ToLower());
            result &= UpdateProductConfigEntry(Component.ASPNET, "EnableDelete", options.AspNet.EnableDelete.ToString().ToLower());
            result &= UpdateProductConfigEntry(Component.ASPNET, "SkipDSTest", options.AspNet.SkipDSTest.ToString().ToLower());
            result &= UpdateProductConfigEntry(Component.ASPNET, "SkipStoreTest", options.AspNet.SkipStoreTest.ToString().ToLower());

            result &= UpdateProductConfigEntry(Component.ASPNET, "SkipSearchTest", options.AspNet.SkipSearchTest.ToString().ToLower());
            
            // remote url bits
            string localUrlTickets = String. Format("tcp://localhost:{0}/Core",options.Core.RemotingPort);
            string urlCore2 = options.AspNet.Core2Url;
            if (String.IsNullOrEmpty(urlCore2))
            {
                if (!String.IsNullOrEmpty(options.CentralCoreUrl))
                {
                    // UriBuilder parses the central URL only to take its host. A value it cannot
                    // parse throws here, and nothing in this method catches it.
                    UriBuilder uri = new UriBuilder(options.CentralCoreUrl);
                    urlCore2 = String.Format("tcp://{0}:{1}/Core2", uri.Host, options.Core.RemotingPort2);
                }
                else
                {
                    urlCore2 = String.Format("tcp://localhost:{0}/Core2", options.Core.RemotingPort2);
                }
            }

            // aspnet default pipe only works for the first default instance
            // we use local tcp (non default pipe) port for now.
            result &= UpdateRemotingClientEntry(Component.ASPNET, true,
                "BradaTro.Ada.Security.AdaAuthentication, BradaTro.Ada.Authentication",
                localUrlTickets + "/ADA");

            // Information and Notifications go to the local Core TCP port, while Exchange and
            // DSTests go to Core2 and may be remote.
            result &= UpdateRemotingClientEntry(Component.ASPNET, true,
                "BradaTro.Ada.Services.AdaInformation, BradaTro.Ada.Services",
                localUrlTickets + "/Information");

            result &= UpdateRemotingClientEntry(Component.ASPNET, true,
                "BradaTro.Ada.Services.AdaExchange, BradaTro.Ada.Services",
                 urlCore2 + "/Exchange");
            
            result &= UpdateRemotingClientEntry(Component.ASPNET, true,
                "ML.NS.NotificationServices, ML.NS",
                localUrlTickets + "/Notifications");

            result &= UpdateRemotingClientEntry(Component.ASPNET, true,
                "BradaTro.DS.DSTests, BradaTro.DataSources.Factory",
                urlCore2 + "/DSTests");

            // UMSyncUrl, StoreUrl and SearchUrl are appended without checks. In C#, a null base
            // plus a suffix gives just the suffix, for example "/UMPolling".
            result &= UpdateRemotingClientEntry(Component.ASPNET, true,
                "BradaTro.UMPolling.Remote.UMRemote, BradaTro.UMPolling.Remote",
                 options.AspNet.UMSyncUrl + "/UMPolling");

            result &= UpdateRemotingClientEntry(Component.ASPNET, true,
                "Store.Core.EmailMessageRetrieval, Store.Core",
                 options.AspNet.StoreUrl + "/EmailRetrieval");

            result &= UpdateRemotingClientEntry(Component.ASPNET, true,
                "BradaTro.Store.Management, BradaTro.Store.Management",
                 options.AspNet.StoreUrl + "/StoreManagement");

            result &= UpdateRemotingClientEntry(Component.ASPNET, true,
                "Store.UpdatesNotification.Updates, Store.UpdatesNotification",
                 options.AspNet.StoreUrl + "/UpdatesNotification");

            result &= UpdateRemotingClientEntry(Component.ASPNET, true,
                "Search.Query.SearchQuery, Search.Query",
                 options.AspNet.SearchUrl + "/Query");

            result &= UpdateRemotingClientEntry(Component.ASPNET, true,
                "BradaTro.Store.AuditDataRetrieval, BradaTro.Store.Audit",
                 options.AspNet.StoreUrl + "/AuditRetrieval");

            result &= UpdateRemotingClientEntry(Component.ASPNET, true,
                "BradaTro.Store.AuditDataUpload, BradaTro.Store.Audit",
                 options.AspNet.StoreUrl + "/AuditUpload");

            // line includes entire httpRuntime because remoting may be missing if aspnet was uninstalled first
            bool enable = !(options.AspNet.Mode == AspNetMode.Disabled);
            // The attribute query finds an existing enable attribute. If there is none,
            // isAttribute true makes UpdateConfigXml set an attribute named "enable" on the
            // httpRuntime element found by the root query. If httpRuntime itself is missing, the
            // call returns false.
            string xQuery = "//system.web/httpRuntime/@enable";
            string xmlNewNode = "//system.web/httpRuntime";
            result &= UpdateConfigXml(GetBinConfig(Component.ASPNET), xQuery, enable.ToString().ToLower(), false, "enable", xmlNewNode, true);


            return result;
        }

        /// <summary>
        /// Applies the Core options to Core and Core2: the TCP port, which plugins are enabled for
        /// each CoreMode, polling intervals, batch and thread sizes, the server tag, and the two
        /// service registrations.
        /// </summary>
        private bool UpdateCoreSpecific()
        {
            Trace.WriteLine("UpdateCoreSpecific", _cat);
            bool result = true;

            // The Existing helpers never insert: if the channel port attribute is absent, the call
            // logs "Xml node not found" and returns false.
            result &= UpdateConfigXmlExisting(GetRemotingConfig(Component.Core), "//channels/channel[@ref='tcp']/@port", options.Core.RemotingPort.ToString());

            // EnableMiscPlugins drives both the notifications scheduler plugin in ASettings.xml
            // and the Tickets remoting component in RSettings.xml.
            result &= UpdateConfigXmlExisting(GetAttendantPluginsConfig(Component.Core),
                "//PlugIn[StartupObject='BradaTro.Licensing.NotificationsScheduler']/@Enabled", options.Core.EnableMiscPlugins.ToString().ToLower());

            result &= UpdateConfigXmlExisting(GetRemotingPluginsConfig(Component.Core),
                "//Component[URI='Tickets']/@Enabled", options.Core.EnableMiscPlugins.ToString().ToLower());


            // Each CoreMode value turns on its own mix of three features: Core2 polling, data
            // sources/CS, and UM polling. Full enables all three, while Passive and the other
            // values not listed leave them off.
            bool core2Enable = (options.Core.Mode == CoreMode.Full || options.Core.Mode == CoreMode.PollingOnly || 
            options.Core.Mode == CoreMode.ConfigAndPolling || options.Core.Mode == CoreMode.PollingAndUMPolling);

            bool datasources = (options.Core.Mode == CoreMode.Full || options.Core.Mode == CoreMode.ConfigurationOnly ||
                options.Core.Mode == CoreMode.ConfigAndPolling || options.Core.Mode == CoreMode.ConfigAndUMPolling);

            bool umpolling = (options.Core.Mode == CoreMode.Full || options.Core.Mode == CoreMode.UMPollingOnly ||
                options.Core.Mode == CoreMode.ConfigAndUMPolling || options.Core.Mode == CoreMode.PollingAndUMPolling);

            // disable DS polling and envelopes if core2 is disabled.
            // disable UMPolling

            result &= UpdateConfigXmlExisting(GetAttendantPluginsConfig(Component.Core2), "//PlugIn[StartupObject='BradaTro.DS.DSScheduler']/@Enabled", core2Enable.ToString().ToLower());
            // Both Core2 attendant plugins and Core's log scheduler follow core2Enable. For
            // example, ConfigurationOnly turns all three off, while ConfigAndPolling turns them
            // on.
            result &= UpdateConfigXmlExisting(GetAttendantPluginsConfig(Component.Core2), "//PlugIn[StartupObject='BradaTro.Enveloping.Enveloper']/@Enabled", core2Enable.ToString().ToLower());

            // disable logging if core2 disabled
            result &= UpdateConfigXmlExisting(GetAttendantPluginsConfig(Component.Core), "//PlugIn[StartupObject='BradaTro.Logging.LogScheduler']/@Enabled", core2Enable.ToString().ToLower());
            
            // The UM polling attendant plugin and the UMPolling remoting component both follow the
            // same umpolling flag, so they are enabled or disabled together.
            result &= UpdateConfigXmlExisting(GetAttendantPluginsConfig(Component.Core), "//PlugIn[StartupObject='BradaTro.UMPolling.Core.Core']/@Enabled", umpolling.ToString().ToLower());
            
            // disable CS if datasources are disabled
            result &= UpdateConfigXmlExisting(GetRemotingPluginsConfig(Component.Core), "//Component[URI='CS']/@Enabled", datasources.ToString().ToLower());

            result &= UpdateConfigXmlExisting(GetRemotingPluginsConfig(Component.Core), "//Component[URI='UMPolling']/@Enabled", umpolling.ToString().ToLower());


            string remotingUrl = String.Format("tcp://localhost:{0}/Store", options.Store.RemotingPort);
            result &= UpdateRemotingClientEntry(Component.Core, false, "DLE.Agent, DLE.Agent",
                remotingUrl + "/DLEAgent");

            // An empty tag removes the ServerTag key instead of writing an empty value.
            if (!String.IsNullOrEmpty(options.Core.ServerTag))
            {
                result &= UpdateProductConfigEntry(Component.Core2, "ServerTag", options.Core.ServerTag);
            }
            else
            {
                result &= DeleteProductConfigEntry(Component.Core2, "ServerTag");
            }
            // PollingInterval is divided by 60.0 before it is written, so a value of 90 becomes
            // "1.5". ToString uses the invariant culture, so the decimal separator is always a
            // period.
            string pollingInterval = (options.Core.PollingInterval / 60.0).ToString(System.Globalization.CultureInfo.InvariantCulture);
            // The same converted interval goes to the data sources settings, which are queried
            // without a namespace, and to the enveloper and logging settings, which need the ns
            // prefix bound to their schema namespace.
            result &= UpdateConfigXmlExisting(GetDataSourcesConfig(Component.Core2), "//Settings/@Interval", pollingInterval);

            result &= UpdateConfigXmlExisting(GetEnveloperConfig(Component.Core2),
                "//ns:Settings/@Interval", pollingInterval, "http://www.landetro.com/BradaTro/EnveloperSettings.xsd");

            result &= UpdateConfigXmlExisting(GetLoggingConfig(Component.Core),
                "//ns:Settings/@Interval", pollingInterval, "http://www.landetro.com/bradatro/LogSettings.xsd");

            // Numeric options are written with the current culture's ToString. Only the polling
            // interval uses the invariant culture.
            result &= UpdateProductConfigEntry(Component.Core2, "ImapTimeout", options.Core.ImapTimeout.ToString());
            result &= UpdateProductConfigEntry(Component.Core2, "ImapBatchSize", options.Core.ImapBatchSize.ToString());
            result &= UpdateProductConfigEntry(Component.Core, "ExOledbBatchSize", options.Core.ExOledbBatchSize.ToString());

            result &= UpdateConfigXmlExisting(GetLoggingConfig(Component.Core), "//ns:Settings/ns:BatchSize",
                options.Core.LoggingBatchSize.ToString(), "http://www.landetro.com/bradatro/LogSettings.xsd");

            result &= UpdateProductConfigEntry(Component.Core2, "MaxQueueSize", options.Core.MaxQueueSize.ToString());
            result &= UpdateProductConfigEntry(Component.Core2, "DSMaxMemoryStream", options.Core.DsMaxMemoryStreamSize.ToString());

            result &= UpdateConfigXmlExisting(GetEnveloperConfig(Component.Core2), "//ns:Settings/@MaxRequests",
                options.Core.EnvelopingThreads.ToString(), "http://www.landetro.com/BradaTro/EnveloperSettings.xsd");

            result &= UpdateConfigXmlExisting(GetLoggingConfig(Component.Core), "//ns:Settings/ns:MaxThreads",
                options.Core.LoggingThreads.ToString(), "http://www.landetro.com/bradatro/LogSettings.xsd");

            // A null password is replaced with an empty string in the shared options object before
            // it reaches the service account call; the Store, Search and WELBETRA steps do the same.
            if (options.Core.ServicePassword == null)
            {
                options.Core.ServicePassword = "";
            }

            // Core's service is always registered as enabled. Core2 uses the same account and
            // password, but its start mode follows core2Enable.
            result &= UpdateServiceParams(Component.Core, options.Core.ServiceUserName, options.Core.ServicePassword, true);
            result &= UpdateServiceParams(Component.Core2, options.Core.ServiceUserName, options.Core.ServicePassword, core2Enable);

            return result;
        }
        
        /// <summary>
        /// Applies the Store options: the TCP port, which plugins and remoting components are on
        /// for each StoreMode, the client entries that Core and Store use to reach Store and UM
        /// polling, and the Store service registration.
        /// </summary>
        private bool UpdateStoreSpecific()
        {
            Trace.WriteLine("UpdateStoreSpecific", _cat);
            bool result = true;

            result &= UpdateConfigXmlExisting(GetRemotingConfig(Component.Store), "//channels/channel[@ref='tcp']/@port", options.Store.RemotingPort.ToString());

            // Tracing the modes: Disabled gives storeEnabled false and leaves dle and retrieval
            // true. RetrievalOnly gives dle false. UploadOnly gives retrieval false. Any other
            // mode leaves all three true.
            bool storeEnabled = (options.Store.Mode != StoreMode.Disabled);
            bool dleEnabled = (options.Store.Mode != StoreMode.RetrievalOnly);
            bool retrievalEnabled = (options.Store.Mode != StoreMode.UploadOnly);


            bool runMaintenance = options.Store.RunMaintenance;
            result &= UpdateConfigXmlExisting(GetAttendantPluginsConfig(Component.Store), "//PlugIn[StartupObject='Store.Maintenance.Scheduler']/@Enabled", runMaintenance.ToString().ToLower());
            result &= UpdateConfigXmlExisting(GetAttendantPluginsConfig(Component.Store), "//PlugIn[StartupObject='BradaTro.PoolBuilder.PoolScheduler']/@Enabled", runMaintenance.ToString().ToLower());

            // EmailRetrieval, EmailManipulation, UpdatesNotification and AuditRetrieval follow
            // retrievalEnabled. AuditUpload follows storeEnabled, and DLEAgent follows dleEnabled.
            result &= UpdateConfigXmlExisting(GetRemotingPluginsConfig(Component.Store), "//Component[URI='EmailRetrieval']/@Enabled", retrievalEnabled.ToString().ToLower());
            result &= UpdateConfigXmlExisting(GetRemotingPluginsConfig(Component.Store), "//Component[URI='EmailManipulation']/@Enabled", retrievalEnabled.ToString().ToLower());
            result &= UpdateConfigXmlExisting(GetRemotingPluginsConfig(Component.Store), "//Component[URI='UpdatesNotification']/@Enabled", retrievalEnabled.ToString().ToLower());

            // ams plugins enabled state tracks store instead of dle enabled state
            result &= UpdateConfigXmlExisting(GetRemotingPluginsConfig(Component.Store), "//Component[URI='AuditUpload']/@Enabled", storeEnabled.ToString().ToLower());
            result &= UpdateConfigXmlExisting(GetRemotingPluginsConfig(Component.Store), "//Component[URI='AuditRetrieval']/@Enabled", retrievalEnabled.ToString().ToLower());
            
            result &= UpdateConfigXmlExisting(GetRemotingPluginsConfig(Component.Store), "//Component[URI='DLEAgent']/@Enabled", dleEnabled.ToString().ToLower());

            // Core's remoting-hosted config gets local Licensing and Notifications clients on
            // Core's own TCP port, the same base URL that UpdateGeneric builds.
            string localUrlTickets = String.Format("tcp://localhost:{0}/Core", options.Core.RemotingPort);
            result &= UpdateRemotingClientEntry(Component.Core, true, "BradaTro.Licensing.RCInformation, BradaTro.Licensing.RCRemoting", localUrlTickets + "/Licensing");
            result &= UpdateRemotingClientEntry(Component.Core, true, "ML.NS.NotificationServices, ML.NS", localUrlTickets + "/Notifications");

            // Core's bin config and Store's remoting config take their Store and UM polling URLs
            // from the AspNet options, not the Store options.
            result &= UpdateRemotingClientEntry(Component.Core, false, "Store.Core.EmailMessageRetrieval, Store.Core",
                options.AspNet.StoreUrl + "/EmailRetrieval");

            result &= UpdateRemotingClientEntry(Component.Core, false, "BradaTro.UMPolling.Remote.UMRemote, BradaTro.UMPolling.Remote",
                options.AspNet.UMSyncUrl + "/UMPolling");

            result &= UpdateRemotingClientEntry(Component.Store, true, "BradaTro.UMPolling.Remote.UMRemote, BradaTro.UMPolling.Remote",
                options.AspNet.UMSyncUrl + "/UMPolling");

            result &= UpdateProductConfigEntry(Component.Store, "EnableDelete", options.Store.EnableDelete.ToString().ToLower());

            if (options.Store.ServicePassword == null)
            {
                options.Store.ServicePassword = "";
            }
            // Store's service start mode follows storeEnabled, so only StoreMode.Disabled
            // registers it as disabled.
            result &= UpdateServiceParams(Component.Store, options.Store.ServiceUserName, options.Store.ServicePassword, storeEnabled);

            return result;
        }

        /// <summary>
        /// Applies the Search options: the TCP port, client entries pointing at Search's own
        /// StoreUrl, the indexer plugin, the word breaker and indexing limits, the attachment
        /// indexing flag, and the Search service registration.
        /// </summary>
        private bool UpdateSearchSpecific()
        {
            Trace.WriteLine("UpdateSearchSpecific", _cat);
            bool result = true;

            result &= UpdateConfigXmlExisting(GetRemotingConfig(Component.Search), "//channels/channel[@ref='tcp']/@port", options.Search.RemotingPort.ToString());
            // These URLs come from options.Search.StoreUrl. That is a separate value from
            // options.AspNet.StoreUrl, which the ASP.NET and Core steps use.
            result &= UpdateRemotingClientEntry(Component.Search, false, "Store.UpdatesNotification.Updates, Store.UpdatesNotification",
                options.Search.StoreUrl + "/UpdatesNotification");

            result &= UpdateRemotingClientEntry(Component.Search, false, "Store.Core.EmailMessageRetrieval, Store.Core",
                options.Search.StoreUrl + "/EmailRetrieval");

            result &= UpdateRemotingClientEntry(Component.Search, true, "BradaTro.Store.AuditDataUpload, BradaTro.Store.Audit",
                 options.Search.StoreUrl + "/AuditUpload");

            // SearchMode.Disabled turns the service off, and SearchOnly keeps the service but
            // turns the indexer plugin off. Every other mode enables both.
            bool storeEnabled = (options.Search.Mode != SearchMode.Disabled);
            bool indexerEnabled = (options.Search.Mode != SearchMode.SearchOnly);

            result &= UpdateConfigXmlExisting(GetAttendantPluginsConfig(Component.Search), "//PlugIn[StartupObject='Search.Indexer.IndexScheduler']/@Enabled", indexerEnabled.ToString().ToLower());


            // WbLocale is written as given; if the key is missing, UpdateProductConfigEntry
            // appends a new add element under appSettings.
            result &= UpdateProductConfigEntry(Component.Search, "WBLocale", options.Search.WbLocale);
            result &= UpdateProductConfigEntry(Component.Search, "WBMaxTokenSize", options.Search.WbTokenSize.ToString());
            result &= UpdateProductConfigEntry(Component.Search, "memory_limit", options.Search.MemoryLimit.ToString());

            result &= UpdateProductConfigEntry(Component.Search, "batch_size", options.Search.BatchSize.ToString());
            result &= UpdateProductConfigEntry(Component.Search, "max_files", options.Search.MaxFilesInZip.ToString());
            result &= UpdateProductConfigEntry(Component.Search, "max_sourcefile", options.Search.MaxDecompressedFileSize.ToString());
            result &= UpdateProductConfigEntry(Component.Search, "max_attachment_size", options.Search.MaxAttachmentSize.ToString());
            result &= UpdateConfigXmlExisting(GetSearchConfig(Component.Search), "//indexing_options/attachments/@indexing",
                options.Search.IndexAttachments.ToString().ToLower());

            if (options.Search.ServicePassword == null)
            {
                options.Search.ServicePassword = "";
            }

            result &= UpdateServiceParams(Component.Search, options.Search.ServiceUserName, options.Search.ServicePassword, storeEnabled);

            return result;
        }

        /// <summary>
        /// Applies the WELBETRA options: the TCP port, the configurator's client URL, the Store
        /// client entries, and the WELBETRA service registration.
        /// </summary>
        private bool UpdateWelbetraSpecific()
        {
            Trace.WriteLine("UpdateWelbetraSpecific", _cat);
            bool result = true;

            result &= UpdateConfigXmlExisting(GetRemotingConfig(Component.WELBETRA), "//channels/channel[@ref='tcp']/@port", options.Welbetra.RemotingPort.ToString());

            // The configurator's client URL is built from the same port just written to WELBETRA's TCP
            // channel, so the two stay consistent.
            string welbetraConfigUrl = String.Format("tcp://localhost:{0}/WELBETRA/Configuration", options.Welbetra.RemotingPort);
            result &= UpdateConfigXmlExisting(GetWelbetraConfiguratorBinConfig(), "//wellknown[@type='WELBETRA.Configuration.Config, WELBETRA.Configuration']/@url", welbetraConfigUrl);

            
            // WELBETRA reaches Store on the local Store port: EmailRetrieval from its remoting
            // config, DLEAgent from its bin config.
            string remotingUrl = String.Format("tcp://localhost:{0}/Store", options.Store.RemotingPort);

            result &= UpdateRemotingClientEntry(Component.WELBETRA, true, "Store.Core.EmailMessageRetrieval, Store.Core",
                remotingUrl + "/EmailRetrieval");
            result &= UpdateRemotingClientEntry(Component.WELBETRA, false, "DLE.Agent, DLE.Agent",
                remotingUrl + "/DLEAgent");

            if (options.Welbetra.ServicePassword == null)
            {
                options.Welbetra.ServicePassword = "";
            }
            // Only WelbetraMode.Disabled registers the service as disabled; every other mode
            // enables it.
            bool enabled = (options.Welbetra.Mode != WelbetraMode.Disabled);

            result &= UpdateServiceParams(Component.WELBETRA, options.Welbetra.ServiceUserName, options.Welbetra.ServicePassword, enabled);

            return result;
        }

        /// <summary>
        /// Sets the Enabled flag of each product service's subscriber entry in the VSS component's
        /// settings file, based on the configured modes.
        /// </summary>
        private bool UpdateVSS()
        {
            Trace.WriteLine("UpdateVSS", _cat);
            bool result = true;

            // active or passive
            bool coreCopy = (options.Core.Mode != CoreMode.Passive);

            // Core2 is excluded only for Passive and ConfigurationOnly. This differs from
            // core2Enable in UpdateCoreSpecific: UMPollingOnly, for example, leaves Core2's
            // plugins off but keeps core2Copy true.
            bool core2Copy = ((options.Core.Mode != CoreMode.Passive) && (options.Core.Mode != CoreMode.ConfigurationOnly));
            bool storeCopy = (options.Store.Mode != StoreMode.Disabled);
            bool searchCopy = (options.Search.Mode != SearchMode.Disabled);
            bool welbetraCopy = (options.Welbetra.Mode != WelbetraMode.Disabled);

            // The bool overload lowercases the value; the subscriber must already exist, since no
            // fragment is supplied for insertion.
            result &= UpdateConfigXmlExisting(GetVSSConfig(), @"//VssSubscriber[ServiceName='LANDETRO.MailArchiver.Core']/@Enabled",
                coreCopy);
            result &= UpdateConfigXmlExisting(GetVSSConfig(), @"//VssSubscriber[ServiceName='LANDETRO.MailArchiver.Core2']/@Enabled",
                core2Copy);
            result &= UpdateConfigXmlExisting(GetVSSConfig(), @"//VssSubscriber[ServiceName='LANDETRO.MailArchiver.Store']/@Enabled",
                storeCopy);
            result &= UpdateConfigXmlExisting(GetVSSConfig(), @"//VssSubscriber[ServiceName='LANDETRO.MailArchiver.Search']/@Enabled",
                searchCopy);
            result &= UpdateConfigXmlExisting(GetVSSConfig(), @"//VssSubscriber[ServiceName='LANDETRO.MailArchiver.WELBETRA']/@Enabled",
                welbetraCopy);

            return result;
        }

        /// <summary>
        /// Applies the account, password and start mode through the service handle. A missing
        /// service (except on Unix) or any exception returns false instead of throwing.
        /// </summary>
        private bool UpdateServiceParams(Component component, string accountName, string password, bool enabled)
        {
            Trace.WriteLine("UpdateServiceParams, account: " + accountName + " enabled:" + enabled, _cat);

            // The indexer throws KeyNotFoundException if the component has no entry, and that
            // happens outside the try; an entry present but null returns false, except on Unix,
            // where a component without a service runs as a console process of the user who
            // starts it and has no account or start mode to set.
            ServiceController service = services[component];

			if (service == null)
				return Environment.OSVersion.Platform == PlatformID.Unix;
			
			try 
            {
				// The using block disposes the handle even when ConfigureService throws. The
				// exception is then caught below.
				using (SafeHandle h = service.ServiceHandle) 
                {
					Interop.ConfigureService(h, accountName, password, enabled);
					return true;
				}
			} 
            catch (Exception e) 
            {
                Trace.WriteLine("Warning: UpdateService failed: " + e.Message, _cat);
				return false;
			}
        }

        /// <summary>
        /// For example, basePath "C:\Product" and Component.Store give "C:\Product\Store"; the
        /// folder name is the exact enum member name.
        /// </summary>
        public string GetComponentPath(Component component)
        {
            return Path.Combine(basePath, component.ToString());
        }
       
        public string GetProductConfig(Component component)
        {
            string fileName;
            // ASP.NET keeps its product, bin and remoting settings under its own folder, in
            // web.config and remoting.config. Other components use Data\product.config and
            // Bin\BradaTro.<Component>[.Remoting].exe.config.
            if(component == Component.ASPNET)
            {
                fileName = Path.Combine(GetComponentPath(component), @"web.config");
            }
            else
            {
                fileName = Path.Combine(GetComponentPath(component), @"Data\product.config");
            }
            return fileName;
        }

        /// <summary>
        /// For components other than ASPNET, the enum name is placed into the executable config
        /// name, so Core2 resolves to its own Bin\....Core2.exe.config.
        /// </summary>
        public string GetBinConfig(Component component)
        {
            string fileName;
            if (component == Component.ASPNET)
            {
                fileName = Path.Combine(GetComponentPath(component), @"web.config");
            }
            else
            {
                fileName = Path.Combine(GetComponentPath(component), String.Format(@"Bin\BradaTro.{0}.exe.config", component));
            }
            return fileName;
        }

        /// <summary>
        /// Non-ASPNET components have a separate remoting host executable whose config is chosen
        /// when an entry is marked runsUnderRemoting.
        /// </summary>
        public string GetRemotingConfig(Component component)
        {
            string fileName;
            if (component == Component.ASPNET)
            {
                fileName = Path.Combine(GetComponentPath(component), @"remoting.config");
            }
            else
            {
                fileName = Path.Combine(GetComponentPath(component), String.Format(@"Bin\BradaTro.{0}.Remoting.exe.config", component));
            }
            return fileName;
        }

        /// <summary>
        /// ASettings.xml and RSettings.xml hold the attendant plugins and the remoting components
        /// that the mode flags switch on and off.
        /// </summary>
        public string GetAttendantPluginsConfig(Component component)
        {
            return Path.Combine(GetComponentPath(component), @"Data\ASettings.xml");
        }

        public string GetRemotingPluginsConfig(Component component)
        {
            return Path.Combine(GetComponentPath(component), @"Data\RSettings.xml");
        }

        public string GetDataSourcesConfig(Component component)
        {
            return Path.Combine(GetComponentPath(component), @"Data\DSSettings.xml");
        }

        public string GetLoggingConfig(Component component)
        {
            return Path.Combine(GetComponentPath(component), @"Data\LogSettings.xml");
        }

        public string GetEnveloperConfig(Component component)
        {
            return Path.Combine(GetComponentPath(component), @"Data\ESettings.xml");
        }

        public string GetSearchConfig(Component component)
        {
            return Path.Combine(GetComponentPath(component), @"Data\search.core.xml");
        }

        /// <summary>
        /// The configurator lives in WELBETRA's Bin folder and has its own config, which gets both
        /// the service URL and the debug listener.
        /// </summary>
        public string GetWelbetraConfiguratorBinConfig()
        {
            return Path.Combine(GetComponentPath(Component.WELBETRA), @"Bin\WELBETRA.Configurator.exe.config");
        }
        
        /// <summary>
        /// The settings file sits under the VSS component folder, independent of which product
        /// component is being changed.
        /// </summary>
        public string GetVSSConfig()
        {
            return Path.Combine(GetComponentPath(Component.VSS), @"Data\vsswritersettings.xml");
        }
        
        /// <summary>
        /// Core2 shares Core's debug options, and only ASP.NET and Core also get the unmanaged log
        /// settings. WELBETRA applies its options to both its service config and the configurator's
        /// config.
        /// </summary>
        private bool UpdateDebugLogs()
        {
            bool result = true;
            result &= SetupManagedDebugLogs(options.AspNet.DebugLogs, Component.ASPNET, options.AspNet.DebugLogsPath);
            result &= SetupUnManagedDebugLogs(options.AspNet.DebugLogs, Component.ASPNET, options.AspNet.DebugLogsPath);

            result &= SetupManagedDebugLogs(options.Core.DebugLogs, Component.Core, options.Core.DebugLogsPath);
            result &= SetupUnManagedDebugLogs(options.Core.DebugLogs, Component.Core, options.Core.DebugLogsPath);
            
            // handle both core instances in the same way
            result &= SetupManagedDebugLogs(options.Core.DebugLogs, Component.Core2, options.Core.DebugLogsPath);

            result &= SetupManagedDebugLogs(options.Store.DebugLogs, Component.Store, options.Store.DebugLogsPath);
            result &= SetupManagedDebugLogs(options.Search.DebugLogs, Component.Search, options.Search.DebugLogsPath);

            result &= SetupManagedDebugLogs(options.Welbetra.DebugLogs, Component.WELBETRA, options.Welbetra.DebugLogsPath);
            // The string overload is used here because the configurator config is not one of the
            // per-component bin configs.
            result &= SetupManagedDebugLogs(options.Welbetra.DebugLogs, GetWelbetraConfiguratorBinConfig(), options.Welbetra.DebugLogsPath);
            
            return result;
        }

        /// <summary>
        /// Writes a trace line, resolves the component's bin config with GetBinConfig, and passes
        /// it to the file-based overload.
        /// </summary>
        private bool SetupManagedDebugLogs(bool enable, Component component, string debugLogsPath)
        {
            if (enable)
            {
                Trace.WriteLine("EnableManagedDebugLogs for - " + component.ToString() + " to " + debugLogsPath, _cat);
            }
            else
            {
                Trace.WriteLine("DisableManagedDebugLogs for - " + component.ToString(), _cat);
            }

            string binConfig = GetBinConfig(component);
            return SetupManagedDebugLogs(enable, binConfig, debugLogsPath);
        }

        /// <summary>
        /// Enabling sets the initializeData of the listener named TextListener to the log path, or
        /// appends a new listener element to the first listeners element. Disabling removes that
        /// listener. An already absent listener still counts as success.
        /// </summary>
        private bool SetupManagedDebugLogs(bool enable, string binConfig, string debugLogsPath)
        {
            // A component whose bin config is not installed makes this return false, which turns
            // the overall Process result false.
            if (!File.Exists(binConfig))
                return false;

            if (enable)
            {
                string xQuery = "//listeners/add[@name='TextListener']/@initializeData";
                string xmlNewNode = String.Format("<add name=\"TextListener\" type=\"LANDETRO.Common.DirectoryListener, LANDETRO.Common.Tracing, " +
                    "Version=1.0.0.1, Culture=neutral, PublicKeyToken=4637077a7a2c17fb\" initializeData=\"{0}\" />", debugLogsPath);
                string xQueryNewNodeRoot = "//listeners";
                // Only the first listeners element and the first TextListener match are touched,
                // because UpdateConfigXml uses SelectSingleNode.
                if (UpdateConfigXml(binConfig, xQuery, debugLogsPath,
                    false, xmlNewNode, xQueryNewNodeRoot))
                {
                    Trace.WriteLine("EnableManagedDebugLogs done", _cat);
                    return true;
                }
                else
                {
                    Trace.WriteLine("Warning: EnableManagedDebugLogs failed", _cat);
                    return false;
                }
            }
            else
            {
                // The element query (not its attribute) is used for removal, since an XmlAttribute
                // has no ParentNode and could not be deleted.
                string xQuery = "//listeners/add[@name='TextListener']";

                if (UpdateConfigXmlRemove(binConfig, xQuery))
                {
                    Trace.WriteLine("DisableManagedDebugLogs done", _cat);
                    return true;
                }
                else
                {
                    Trace.WriteLine("Warning: DisableManagedDebugLogs failed", _cat);
                    return false;
                }

            }
        }

        /// <summary>
        /// Writes the Debug flag (1 or 0) and LogDir into an ini-backed registry section for the
        /// target machine. Any exception is logged and returns false.
        /// </summary>
        private bool SetupUnManagedDebugLogs(bool enable, Component component, string debugLogsPath)
        {
            if (enable)
            {
                Trace.WriteLine("EnableUnManagedDebugLogs for - " + component.ToString() + " to " + debugLogsPath, _cat);
            }
            else
            {
                Trace.WriteLine("DisableUnManagedDebugLogs for - " + component.ToString(), _cat);
            }

            try
            {
                // support unit testing, registrykey.ini is relevant to only aspnet               
                string filePath = "registrykey.ini";
                // A registrykey.ini in the working directory wins. Otherwise the ProductPath app
                // setting is used. If that setting is missing, Path.Combine throws on null, and
                // the catch returns false.
                if (!File.Exists(filePath))
                {
                    string productPath = System.Configuration.ConfigurationManager.AppSettings["ProductPath"];
                    filePath = Path.Combine(productPath, "registrykey.ini");
                }
                string section;
                // ASP.NET writes to the Web\Config section, and every other component writes to
                // Config.
                if(component == Component.ASPNET)
                {
                    // force absoute for asp.net component
                    if (!Path.IsPathRooted(debugLogsPath))
                    {
                        // For example, a relative "Logs" becomes basePath\ASPNET\Logs. Paths that
                        // are already rooted are left unchanged.
                        debugLogsPath = Path.Combine(GetComponentPath(component), debugLogsPath);
                    }
                    section = @"Web\Config";
                }
                else
                {
                    section = "Config";
                }
                // Both values are written inside the using block, so the helper is disposed after
                // the second write or after an exception.
                using (BradaTro.Utilities.LANDETRORegistry registry = new BradaTro.Utilities.LANDETRORegistry(filePath, machineName))
                {
                    registry.SetIntVal(section, "Debug", enable ? 1 : 0);
                    registry.SetStringVal(section, "LogDir", debugLogsPath);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Warning: SetupUnManagedDebugLogs failed - :" + e.Message, _cat);
                return false;
            }
            

            Trace.WriteLine("SetupUnManagedDebugLogs done", _cat);
            return true;
        }


        // product config appsetting xml update helper functions
        private bool DeleteProductConfigEntry(Component component, string field)
        {
            Trace.WriteLine("DeleteProductConfig for - " + component.ToString() + " field: " + field, _cat);
            // Returns false when the product config file is missing. A key that is already absent
            // counts as success, because the remove path returns true when nothing matches.
            string file = GetProductConfig(component);
            if (!File.Exists(file))
                return false;

            string xQuery = "//appSettings/add[@key='" + field + "']";
            
            if (UpdateConfigXmlRemove(file, xQuery))
            {
                Trace.WriteLine("DeleteProductConfig done", _cat);
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Sets the value attribute of the appSettings add element with this key. If there is none,
        /// it appends an add element with key and value under the first appSettings element. For
        /// example, "EnableDelete" and "true" give an add element with key "EnableDelete" and value
        /// "true".
        /// </summary>
        private bool UpdateProductConfigEntry(Component component, string field, string value)
        {

            Trace.WriteLine("UpdateProductConfig for - " + component.ToString() + " field: " + field + " to " + value, _cat);
            string file = GetProductConfig(component);
            if (!File.Exists(file))
                return false;

            string xQuery = "//appSettings/add[@key='" + field + "']/@value";
            string xmlNewNode = String.Format("<add key=\"{0}\" value=\"{1}\" />", field, value);
            string xQueryNewNodeRoot = "//appSettings";

            if (UpdateConfigXml(file, xQuery, value, false, xmlNewNode, xQueryNewNodeRoot))
            {
                Trace.WriteLine("UpdateProductConfig done", _cat);
                return true;
            }
           
            return false;
        }

        /// <summary>
        /// Removes the wellknown client element whose type matches exactly. There is no File.Exists
        /// check, so a missing file makes Load throw inside UpdateConfigXml and the call returns
        /// false.
        /// </summary>
        private bool DeleteRemotingClientEntry(Component component, bool runsUnderRemoting, string type)
        {
            Trace.WriteLine("DeleteRemotingConfigEntry for - " + component.ToString() + " type: " + type, _cat);

            string file;

            if (runsUnderRemoting)
            {
                file = GetRemotingConfig(component);
            }
            else
            {
                file = GetBinConfig(component);
            }

            string xQuery = @"//application/client/wellknown[@type='" + type + "']";

            if (UpdateConfigXmlRemove(file, xQuery))
            {
                Trace.WriteLine("DeleteRemotingClientEntry done", _cat);
                return true;
            }

            return false;
        }

        /// <summary>
        /// runsUnderRemoting selects the remoting host config instead of the bin config. The URL
        /// replaces an existing entry's url attribute, or a new wellknown element is appended to
        /// the first application/client element.
        /// </summary>
        private bool UpdateRemotingClientEntry(Component component, bool runsUnderRemoting, string type, string url)
        {
            Trace.WriteLine("UpdateRemotingConfigEntry for - " + component.ToString() + " type: " + type + " url " + url, _cat);

            string file;

            if (runsUnderRemoting)
            {
                file = GetRemotingConfig(component);
            }
            else
            {
                file = GetBinConfig(component);
            }

            string xQuery = @"//application/client/wellknown[@type='" + type + "']/@url";
            string xmlNewNode = String.Format("<wellknown type=\"{0}\" url=\"{1}\" />", type, url);
            string xQueryNewNodeRoot = @"//application/client";

            if (UpdateConfigXml(file, xQuery, url, false, xmlNewNode, xQueryNewNodeRoot))
            {
                Trace.WriteLine("UpdateRemotingClientEntry done", _cat);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Passing remove true with no value or fragment makes a match get deleted, and no match
        /// returns true without rewriting the file.
        /// </summary>
        private bool UpdateConfigXmlRemove(string file, string xQuery)
        {
            return UpdateConfigXml(file, xQuery, null, true, null, null);
        }

        /// <summary>
        /// The Existing overloads only change nodes that are already present; with no fragment, a
        /// missing node returns false.
        /// </summary>
        private bool UpdateConfigXmlExisting(string file, string xQuery, bool value)
        {
            return UpdateConfigXml(file, xQuery, value.ToString().ToLower(), false, null, null, false, "");
        }

        private bool UpdateConfigXmlExisting(string file, string xQuery, string value)
        {
            return UpdateConfigXml(file, xQuery, value, false, null, null, false, "");
        }

        private bool UpdateConfigXmlExisting(string file, string xQuery, string value, string ns)
        {
            return UpdateConfigXml(file, xQuery, value, false, null, null, false, ns);
        }

        /// <summary>
        /// Convenience overload for non-namespaced queries that may insert a fragment as a new
        /// element; isAttribute stays false.
        /// </summary>
        private bool UpdateConfigXml(string file, string xQuery, string value, bool remove, string xmlNewNode, string xQueryNewNodeRoot)
        {
            return UpdateConfigXml(file, xQuery, value, remove, xmlNewNode, xQueryNewNodeRoot, false, "");
        }

        /// <summary>
        /// Used where xmlNewNode is an attribute name rather than a fragment; see the isAttribute
        /// branch below.
        /// </summary>
        private bool UpdateConfigXml(string file, string xQuery, string value, bool remove, string xmlNewNode, string xQueryNewNodeRoot, bool isAttribute)
        {
            return UpdateConfigXml(file, xQuery, value, remove, xmlNewNode, xQueryNewNodeRoot, isAttribute, "");
        }

        /// <summary>
        /// Loads the file, finds the first node matching xQuery and edits it. Depending on the
        /// flags, a match is removed or gets its attribute value or inner XML replaced, and a miss
        /// inserts a new element or attribute under the first node matching xQueryNewNodeRoot. Load
        /// or edit errors return false and leave the file unchanged; otherwise the file is saved.
        /// </summary>
        private bool UpdateConfigXml(string file, string xQuery, string value, bool remove, string xmlNewNode, string xQueryNewNodeRoot, bool isAttribute, string ns)
        {
            XmlDocument xml = new XmlDocument();
            // With no resolver, loading does not fetch external resources such as DTDs or external
            // entities that a config file might reference.
            xml.XmlResolver = null;

            try
            {
                xml.Load(file);

                XmlNamespaceManager namespaceManager = new XmlNamespaceManager(xml.NameTable);
                // The ns prefix is registered on every call so that all queries go through the
                // same code; queries without the prefix are unaffected by it.
                namespaceManager.AddNamespace("ns", ns);

                XmlNode node = xml.SelectSingleNode(xQuery, namespaceManager);
                if (node == null)
                {
                    // A node that is already absent counts as removed, and the method returns
                    // before saving, so the file is not rewritten.
                    if (remove)
                    {
                        return true;
                    }

                    if (String.IsNullOrEmpty(xmlNewNode))
                    {
                        Trace.WriteLine("Warning: Xml node not found", _cat);
                        return false;
                    }

                    // The root query is run without the namespace manager, so it cannot use the ns
                    // prefix.
                    XmlNode nodeRoot = xml.SelectSingleNode(xQueryNewNodeRoot);
                    if (nodeRoot == null)
                    {
                        Trace.WriteLine("Warning: Xml template root node not found", _cat);
                        return false;
                    }

                    // For attribute insertion, xmlNewNode holds the attribute name, and
                    // SetAttribute adds it to the root element with the given value.
                    if (isAttribute && nodeRoot is XmlElement)
                    {
                        Trace.WriteLine("Inserting new attribute", _cat);
                        XmlElement nodeRootE = nodeRoot as XmlElement;
                        nodeRootE.SetAttribute(xmlNewNode, value);
                    }
                    else
                    {
                        // create
                        Trace.WriteLine("Inserting new node", _cat);
                        // The fragment is parsed into its own document and then imported, because
                        // a node can only be appended to the document that owns it. A fragment
                        // that is not well-formed throws and returns false.
                        XmlDocument doc2 = new XmlDocument();
                        doc2.XmlResolver = null;
                        doc2.LoadXml(xmlNewNode);

                        // The import is deep, so child nodes of the fragment come along.
                        // AppendChild puts the new element after the root's existing children.
                        XmlNode importNode = xml.ImportNode(doc2.DocumentElement, true);
                        nodeRoot.AppendChild(importNode);
                    }
                }
                else
                {
                    if (remove)
                    {
                        // Only elements and other child nodes have a parent here; an attribute
                        // match reaches the else branch and returns false.
                        if (node.ParentNode != null)
                        {
                            Trace.WriteLine("Deleting the node", _cat);
                            node.ParentNode.RemoveChild(node);
                        }
                        else
                        {
                            Trace.WriteLine("Warning: cannot delete node because it has no parent", _cat);
                            return false;
                        }

                    }
                    else
                    {
                        // An attribute match gets its value replaced as plain text. An element
                        // match gets its InnerXml replaced, so the value is parsed as markup. Any
                        // other node type is left unchanged, but the file is still saved.
                        XmlAttribute xa = node as XmlAttribute;
                        XmlElement xe = node as XmlElement;
                        if (xa != null)
                        {
                            xa.Value = value;
                        }
                        else if (xe != null)
                        {
                            xe.InnerXml = value;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Warning: Xml - " + e.Message, _cat);
                return false;
            }

            try
            {
                FileAttributes attrtemp = File.GetAttributes(file);

                // The read-only flag is cleared only when it is set. The XOR removes just that bit
                // and keeps the other attributes, and the flag is not restored after saving.
                if((attrtemp & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    File.SetAttributes(file, attrtemp ^ FileAttributes.ReadOnly);
                }

                // The file is saved even when the value was already the same, so every successful
                // call rewrites the file.
                xml.Save(file);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Warning: Write - " + e.Message, _cat);
                return false;
            }

            return true;
        }

    }
}
