/*
 * Holds one machine's deployment settings for five service components: Core, Store, Search,
 * Welbetra and AspNet. The same object serves a Windows Forms PropertyGrid and XmlSerializer. Each
 * component's values live in a nested options object that is hidden from the grid but written to
 * XML as a child element. Flat wrapper properties, nearly all marked XmlIgnore, show those nested
 * values in the grid under per-component categories. A grid edit therefore passes through a
 * wrapper straight into the nested object, and that object is what gets saved. Three top-level
 * settings and four Search wrappers have no XmlIgnore and are written directly as elements of the
 * root.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using System.Drawing.Design;
using System.Diagnostics;

namespace DeploymentManager {
    /// <summary>
    /// DefaultProperty makes AdminGroup the entry a PropertyGrid selects first. XmlRoot fixes the
    /// root element's name and namespace, so XmlSerializer only reads a file back into this type
    /// when both match.
    /// </summary>
    [Serializable]    
    [DefaultProperty("AdminGroup")]
    [XmlRoot("MailArchiverSettings", Namespace="http://www.vendor.example/bradatro",IsNullable = false)]    
    public class DeploymentOptions {
        const string _cat = "Deployment";
        /// <summary>
        /// Starts as null, not as the empty string that AdminGroup's DefaultValue names, so a fresh
        /// instance and a reloaded instance can differ in that way.
        /// </summary>
        string adminGroup;
        /// <summary>
        /// The initializer matches DefaultValue(true) on AdaUseGlobalCatalog. XmlSerializer omits
        /// the element when the value is true, and on reading a file without it this initializer is
        /// what restores true. If the two ever disagreed, a saved true would come back as the
        /// initializer's value.
        /// </summary>
        bool adaUseGlobalCatalog = true;

        /// <summary>
        /// Null until set, so callers reading CentralCoreUrl see null rather than an empty string
        /// on a fresh instance.
        /// </summary>
        string centralCoreUrl;

        /// <summary>
        /// The five component objects are created in the constructor and can be replaced through
        /// the public properties. Every wrapper of a component reads and writes through the
        /// matching object, so they hold all of that component's persisted state.
        /// </summary>
        CoreOptions core;
        StoreOptions store;
        SearchOptions search;
        WelbetraOptions welbetra;
        AspNetOptions aspNet;

        static byte [] IV = new byte[16] { 10, 7, 1, 9, 0, 11, 11, 2, 1, 5, 15, 14, 1, 12, 11, 4 };

        /// <summary>
        /// XmlSerializer calls this parameterless constructor before reading. A component element
        /// missing from the file therefore leaves a freshly constructed options object in place
        /// rather than null, and the wrappers work on a new instance at once.
        /// </summary>
        public DeploymentOptions() {
            core = new CoreOptions();
            store = new StoreOptions();
            search = new SearchOptions();
            aspNet = new AspNetOptions();
            welbetra = new WelbetraOptions();
        }
        #region Formatting properties
        /// <summary>
        /// Serialized at the root because it has no XmlIgnore. With DefaultValue(""), XmlSerializer
        /// skips the element when the value is empty. So an empty group that is saved and reloaded
        /// comes back as the field's initial null, not as "".
        /// </summary>
        [DefaultValue("")]
        [Description("Use this field to setup the resolution of MailArchiver Administrators with the directory service. Leave this field empty (default) to use local machine's Administrators group. Use DOMAIN\\Group notation for the Active Directory group")]
        [DisplayName("Custom Administrators")]
        [Category("All")]
        public string AdminGroup {
            get {
                return adminGroup;
            }
            set {
                adminGroup = value;
            }
        }
        /// <summary>
        /// Same empty-versus-null behavior as AdminGroup: an empty URL is not written, and on
        /// reading it comes back null. No format check happens here, so any string, even one
        /// without a scheme, is stored as given.
        /// </summary>
        [DisplayName("Remote Central Core URL")]
        [DefaultValue("")]
        [Description("Use this field to setup the URL for the remote Central Core service. Leave this field empty (default) if the Central Core Service is running on this machine. There should be only one Central Core Service and it shall run in Full or ConfigurationOnly mode")]
        [Category("All")]
        public string CentralCoreUrl {
            get {
                return centralCoreUrl;
            }
            set {
                centralCoreUrl = value;
            }
        }
        /// <summary>
        /// One of the three settings kept directly in this class rather than in a component object.
        /// All three share the All category in the grid.
        /// </summary>
        [DefaultValue(true)]
        [Category("All")]
        [DisplayName("Use GC")]
        [Description("Use Active Directory Global Catalog (GC) to resolve users and email addresses. Otherwise only local domain is used")]
        public bool AdaUseGlobalCatalog {
            get {
                return adaUseGlobalCatalog;
            }
            set {
                adaUseGlobalCatalog = value;
            }
        }
        #endregion
        #region Options
        /// <summary>
        /// Browsable(false) hides it from the grid, but XmlSerializer still writes it as a child
        /// element, which is the only way Core* wrapper values reach the file. Every Core* wrapper
        /// dereferences this property, so assigning null makes them throw as soon as the grid reads
        /// them.
        /// </summary>
        [Browsable(false)]
        public CoreOptions Core {
            get {
                return core;
            }
            set {
                core = value;
            }
        }
        /// <summary>
        /// XmlIgnore keeps the mode out of the root element; the only persisted copy sits inside
        /// the Core element. Because this wrapper is never serialized, its DefaultValue only drives
        /// the grid's bold display and its Reset command. The same holds for every other XmlIgnore
        /// wrapper below.
        /// </summary>
        [Description("Run this component in full, polling, configuration service only or passive mode on this machine. Make sure to setup the Central Core URL if you set the PollingOnly or Passive mode")]
        [XmlIgnore]
        [Category("Core")]
        [DefaultValue(CoreMode.Full)]
        [DisplayName("Active mode")]
        public CoreMode CoreEnable {
            get {
                return Core.Mode;
            }
            set {
                Core.Mode = value;
            }
        }
        /// <summary>
        /// Passes straight through to Core.DebugLogs. The folder in CoreDebugLogsPath is stored
        /// whether or not this is on.
        /// </summary>
        [Description("Enable debug logs")]
        [DefaultValue(false)]
        [XmlIgnore]
        [Category("Core")]
        [DisplayName("Debug logs")]
        public bool CoreDebugLogs {
            get {
                return Core.DebugLogs;
            }
            set {
                Core.DebugLogs = value;
            }
        }
        /// <summary>
        /// The default is a verbatim string ending in a backslash. The setter stores whatever it is
        /// given, without checking that the path is relative or adding a trailing separator.
        /// </summary>
        [DisplayName("Debug logs folder")]
        [XmlIgnore]
        [DefaultValue(@"DebugLogs\")]
        [Description("Relative path to debug logs")]
        [Category("Core")]
        public string CoreDebugLogsPath {
            get {
                return Core.DebugLogsPath;
            }
            set {
                Core.DebugLogsPath = value;
            }
        }
        /// <summary>
        /// The Editor attribute makes the grid open ServiceAccountEditor for this value; the same
        /// editor is attached to the password, and the pairing repeats for Store, Search and
        /// Welbetra. The default .\LocalSystem is a plain string, and nothing here normalizes case
        /// or notation.
        /// </summary>
        [Category("Core")]
        [XmlIgnore]
        [Editor(typeof(ServiceAccountEditor), typeof(UITypeEditor))]
        [DisplayName("Log On As")]
        [Description("Security account for the service. Use Local System (default) or a domain user account only. In case of a domain account use DOMAIN\\Username notation. Fill even if component is disabled. Make sure to use the same account for the same component across all installations")]
        [DefaultValue(@".\LocalSystem")]
        public string CoreServiceUserName {
            get {
                return Core.ServiceUserName;
            }
            set {
                Core.ServiceUserName = value;
            }
        }
        /// <summary>
        /// PasswordPropertyText only masks the value in the grid. XmlIgnore keeps it out of the
        /// root element, so any copy written to XML comes from the Core element.
        /// </summary>
        [PasswordPropertyText(true)]
        [Description("Account password for the service. Leave empty for the predefined accounts")]
        [Category("Core")]
        [DefaultValue("")]
        [DisplayName("Log On Password")]
        [XmlIgnore]
        [Editor(typeof(ServiceAccountEditor), typeof(UITypeEditor))]
        public string CoreServicePassword {
            get {
                return Core.ServicePassword;
            }
            set {
                Core.ServicePassword = value;
            }
        }
        /// <summary>
        /// Stored on Core like the other Core settings; this class does nothing to stop two
        /// installations from both enabling it.
        /// </summary>
        [XmlIgnore]
        [DefaultValue(true)]
        [DisplayName("Run misc plugins")]
        [Description("Enable miscellaneous plugins (Licensing Notifications, Ticket Service etc) that are only required to run on a single machine")]
        [Category("Core")]
        public bool CoreMiscPlugins {
            get {
                return Core.EnableMiscPlugins;
            }
            set {
                Core.EnableMiscPlugins = value;
            }
        }
        /// <summary>
        /// Works together with AspNetServerTags: the tag is stored on the Core object, while the
        /// switch that uses it lives on the AspNet object. Nothing in this class couples the two,
        /// so each must be set on its own.
        /// </summary>
        [Category("Core")]
        [XmlIgnore]
        [DisplayName("Server tag")]
        [DefaultValue("Local System")]
        [Description("Use this field to change the default 'server tag' for this machine. Server tag is used to distribute the datasource polling between multiple installations. Leave this field empty to use the default tag (machine name). Make sure to enable server tags for the AspNet component to make use of this feature")]
        public string CoreServerTag {
            get {
                return Core.ServerTag;
            }
            set {
                Core.ServerTag = value;
            }
        }
        [Category("Core")]
        [XmlIgnore]
        [Description("Use this field to change the default remoting TCP port if the default one is in use. If this server is running the Central Core, make sure to update the Central Core2 URL on other installations accordingly")]
        [DefaultValue(8017)]
        [DisplayName("Remoting port")]
        public int CoreRemotingPort {
            get {
                return Core.RemotingPort;
            }
            set {
                Core.RemotingPort = value;
            }
        }
        [Description("Use this field to change the default remoting TCP port if the default one is in use")]
        [DisplayName("Remoting port (Core 2)")]
        [XmlIgnore]
        [Category("Core")]
        [DefaultValue(8014)]
        public int CoreRemotingPort2 {
            get {
                return Core.RemotingPort2;
            }
            set {
                Core.RemotingPort2 = value;
            }
        }
        /// <summary>
        /// Value is in seconds per its description, default 30. No lower bound is enforced here, so
        /// 0 or a negative number is stored unchanged.
        /// </summary>
        [DisplayName("Polling interval")]
        [XmlIgnore]
        [Description("Data source polling and processing interval (sec)")]
        [Category("Core")]
        [DefaultValue(30)]
        public int CorePollingInterval {
            get {
                return Core.PollingInterval;
            }
            set {
                Core.PollingInterval = value;
            }
        }
        /// <summary>
        /// Also in seconds; the default 180 is three minutes.
        /// </summary>
        [Description("IMAP data source timeout (sec)")]
        [DefaultValue(180)]
        [DisplayName("IMAP timeout")]
        [XmlIgnore]
        [Category("Core")]
        public int CoreImapTimeout {
            get {
                return Core.ImapTimeout;
            }
            set {
                Core.ImapTimeout = value;
            }
        }
        /// <summary>
        /// The IMAP and ExOleDB batch limits are stored in separate Core fields, even though both
        /// default to 200.
        /// </summary>
        [DisplayName("IMAP batch size")]
        [Category("Core")]
        [Description("Maximum number of emails dowloaded in one batch using IMAP")]
        [XmlIgnore]
        [DefaultValue(200)]
        public int CoreImapBatchSize {
            get {
                return Core.ImapBatchSize;
            }
            set {
                Core.ImapBatchSize = value;
            }
        }
        [Category("Core")]
        [DefaultValue(200)]
        [DisplayName("ExOleDB batch size")]
        [XmlIgnore]
        [Description("Maximum number of emails dowloaded in one batch using ExOleDB")]
        public int CoreExOledbBatchSize {
            get {
                return Core.ExOledbBatchSize;
            }
            set {
                Core.ExOledbBatchSize = value;
            }
        }
        /// <summary>
        /// Shown as the upload batch size but stored in Core.LoggingBatchSize. Trace the value in
        /// Core under that name, not this one.
        /// </summary>
        [DefaultValue(100)]
        [XmlIgnore]
        [Category("Core")]
        [Description("Maximum number of emails uploaded to the Store in one batch")]
        [DisplayName("Upload batch size")]
        public int CoreUploadBatchSize {
            get {
                return Core.LoggingBatchSize;
            }
            set {
                Core.LoggingBatchSize = value;
            }
        }
        /// <summary>
        /// Per its description, one limit covers the Pickup and Queue folders together. It defaults
        /// to 1000 and is not range-checked here.
        /// </summary>
        [DefaultValue(1000)]
        [Description("Maximum number of emails kept in the Pickup and Queue folders")]
        [XmlIgnore]
        [Category("Core")]
        [DisplayName("Maximum Queue size")]
        public int CoreMaxQueueSize {
            get {
                return Core.MaxQueueSize;
            }
            set {
                Core.MaxQueueSize = value;
            }
        }
        /// <summary>
        /// Value is in bytes per its description. The default 81920 equals 80 × 1024.
        /// </summary>
        [DisplayName("Memory stream limit")]
        [XmlIgnore]
        [DefaultValue(81920)]
        [Description("Maximum email size to be processed in-memory (bytes)")]
        [Category("Core")]
        public int CoreDsMaxMemoryStream {
            get {
                return Core.DsMaxMemoryStreamSize;
            }
            set {
                Core.DsMaxMemoryStreamSize = value;
            }
        }
        /// <summary>
        /// Stored as Core.EnvelopingThreads; default 15. No check here relates it to
        /// CoreLoggingThreads.
        /// </summary>
        [Description("Maximum number of email processing threads")]
        [XmlIgnore]
        [Category("Core")]
        [DefaultValue(15)]
        [DisplayName("Enveloping threads")]
        public int CoreEnvelopingThreads {
            get {
                return Core.EnvelopingThreads;
            }
            set {
                Core.EnvelopingThreads = value;
            }
        }
        /// <summary>
        /// Shown as uploading threads but stored in Core.LoggingThreads, matching the naming used
        /// by CoreUploadBatchSize.
        /// </summary>
        [Description("Maximum number of email uploading threads")]
        [DefaultValue(5)]
        [XmlIgnore]
        [Category("Core")]
        [DisplayName("Uploading threads")]
        public int CoreLoggingThreads {
            get {
                return Core.LoggingThreads;
            }
            set {
                Core.LoggingThreads = value;
            }
        }
        /// <summary>
        /// Same pattern as Core: hidden from the grid, serialized as a child element, and
        /// dereferenced by every Store wrapper, so it must not be null while the grid is showing
        /// this object.
        /// </summary>
        [Browsable(false)]
        public StoreOptions Store {
            get {
                return store;
            }
            set {
                store = value;
            }
        }
        /// <summary>
        /// The mode lives only in the Store element; this wrapper is never written to XML.
        /// </summary>
        [Category("Store")]
        [Description("Run this component in full, upload or retrieval only mode on this machine. When installed on a machine with the full or polling Core, set this field to Full or UploadOnly. When installed on a machine with WELBETRA enabled, set this field to Full")]
        [XmlIgnore]
        [DisplayName("Active mode")]
        [DefaultValue(StoreMode.Full)]
        public StoreMode StoreEnable {
            get {
                return Store.Mode;
            }
            set {
                Store.Mode = value;
            }
        }
        /// <summary>
        /// Unlike its neighbors it has no Store prefix, yet it reads and writes
        /// Store.RunMaintenance.
        /// </summary>
        [DefaultValue(true)]
        [Description("Run Maintenance and DB roll-over components on this machine. It is recommended to have only one installation running Maintenance")]
        [XmlIgnore]
        [Category("Store")]
        [DisplayName("Run maintenance and DB rollover")]
        public bool RunMaintenance {
            get {
                return Store.RunMaintenance;
            }
            set {
                Store.RunMaintenance = value;
            }
        }
        [Description("Enable debug logs")]
        [DefaultValue(false)]
        [XmlIgnore]
        [Category("Store")]
        [DisplayName("Debug logs")]
        public bool StoreDebugLogs {
            get {
                return Store.DebugLogs;
            }
            set {
                Store.DebugLogs = value;
            }
        }
        /// <summary>
        /// Same trailing-backslash default as the other components' debug folders; each component
        /// keeps its own copy.
        /// </summary>
        [Description("Relative path to debug logs")]
        [DefaultValue(@"DebugLogs\")]
        [XmlIgnore]
        [Category("Store")]
        [DisplayName("Debug logs folder")]
        public string StoreDebugLogsPath {
            get {
                return Store.DebugLogsPath;
            }
            set {
                Store.DebugLogsPath = value;
            }
        }
        /// <summary>
        /// Same account editor and default as the Core account. Each component stores its own user
        /// name, so changing one leaves the others alone.
        /// </summary>
        [Category("Store")]
        [Editor(typeof(ServiceAccountEditor), typeof(UITypeEditor))]
        [XmlIgnore]
        [DisplayName("Log On As")]
        [Description("Security account for the service. Use Local System (default) or a domain user account only. In case of a domain account use DOMAIN\\Username notation. Fill even if component is disabled. Make sure to use the same account for the same component across all installations")]
        [DefaultValue(@".\LocalSystem")]
        public string StoreServiceUserName {
            get {
                return Store.ServiceUserName;
            }
            set {
                Store.ServiceUserName = value;
            }
        }
        /// <summary>
        /// Masked in the grid only; any persisted copy comes from the Store element.
        /// </summary>
        [Category("Store")]
        [PasswordPropertyText(true)]
        [Description("Account password for the service. Leave empty for the predefined accounts")]
        [DefaultValue("")]
        [DisplayName("Log On Password")]
        [Editor(typeof(ServiceAccountEditor), typeof(UITypeEditor))]
        [XmlIgnore]
        public string StoreServicePassword {
            get {
                return Store.ServicePassword;
            }
            set {
                Store.ServicePassword = value;
            }
        }
        [DefaultValue(8018)]
        [Description("Use this field to change the default remoting TCP port if the default one is in use. If this component is running in full or data retrieval mode make sure to update Store URLs for Search and ASPNET components on this and other (if required) installations accordingly")]
        [XmlIgnore]
        [Category("Store")]
        [DisplayName("Remoting port")]
        public int StoreRemotingPort {
            get {
                return Store.RemotingPort;
            }
            set {
                Store.RemotingPort = value;
            }
        }
        /// <summary>
        /// Hidden, serialized child element dereferenced by every Search wrapper, including the
        /// four that are also written at the root.
        /// </summary>
        [Browsable(false)]
        public SearchOptions Search {
            get {
                return search;
            }
            set {
                search = value;
            }
        }
        /// <summary>
        /// The property has the same name as its enum type. C# still resolves SearchMode.Full in
        /// the DefaultValue attribute to the enum member, so a rename of either must keep that
        /// lookup working.
        /// </summary>
        [Description("Run this component in full, search only or disabled mode on this machine")]
        [DefaultValue(SearchMode.Full)]
        [XmlIgnore]
        [Category("Search")]
        [DisplayName("Active mode")]
        public SearchMode SearchMode {
            get {
                return Search.Mode;
            }
            set {
                Search.Mode = value;
            }
        }
        [Description("Enable debug logs")]
        [DefaultValue(false)]
        [XmlIgnore]
        [Category("Search")]
        [DisplayName("Debug logs")]
        public bool SearchDebugLogs {
            get {
                return Search.DebugLogs;
            }
            set {
                Search.DebugLogs = value;
            }
        }
        /// <summary>
        /// Unlike the other debug folder descriptions this one does not say relative, but the
        /// setter treats the value the same way: stored as given.
        /// </summary>
        [Description("Path to debug logs")]
        [DefaultValue(@"DebugLogs\")]
        [XmlIgnore]
        [Category("Search")]
        [DisplayName("Debug logs folder")]
        public string SearchDebugLogsPath {
            get {
                return Search.DebugLogsPath;
            }
            set {
                Search.DebugLogsPath = value;
            }
        }
        /// <summary>
        /// Same account editor and default as the other components.
        /// </summary>
        [Category("Search")]
        [XmlIgnore]
        [Editor(typeof(ServiceAccountEditor), typeof(UITypeEditor))]
        [DefaultValue(@".\LocalSystem")]
        [DisplayName("Log On As")]
        [Description("Security account for the service. Use Local System (default) or a domain user account only. In case of a domain account use DOMAIN\\Username notation. Fill even if component is disabled. Make sure to use the same account for the same component across all installations")]
        public string SearchServiceUserName {
            get {
                return Search.ServiceUserName;
            }
            set {
                Search.ServiceUserName = value;
            }
        }
        [XmlIgnore]
        [PasswordPropertyText(true)]
        [Editor(typeof(ServiceAccountEditor), typeof(UITypeEditor))]
        [Category("Search")]
        [DefaultValue("")]
        [DisplayName("Log On Password")]
        [Description("Account password for the service. Leave empty for the predefined accounts")]
        public string SearchServicePassword {
            get {
                return Search.ServicePassword;
            }
            set {
                Search.ServicePassword = value;
            }
        }
        [DefaultValue(8019)]
        [DisplayName("Remoting port")]
        [Description("Use this field to change the default remoting TCP port if the default one is in use. If this component is running in full or search only mode make sure to update Search URL for ASPNET component on this and other (if required) installations accordingly")]
        [XmlIgnore]
        [Category("Search")]
        public int SearchRemotingPort {
            get {
                return Search.RemotingPort;
            }
            set {
                Search.RemotingPort = value;
            }
        }
        /// <summary>
        /// No XmlIgnore, so XmlSerializer also writes this as an element of the root whenever it
        /// differs from the default. On reading, the setter forwards into whatever object Search
        /// holds at that moment, so it depends on Search not being null.
        /// </summary>
        [Category("Search")]
        [DefaultValue(@"tcp://localhost:8018/Store")]
        [Description("Use this field to setup the URL for the data retrieval Store service. Leave this field to the default value if the data retrieval Store Service is running on this machine")]
        [DisplayName("Store service URL")]
        public string SearchStoreUrl {
            get {
                return Search.StoreUrl;
            }
            set {
                Search.StoreUrl = value;
            }
        }
        
        /// <summary>
        /// Serialized at the root like SearchStoreUrl. Any string is accepted; nothing here checks
        /// that a value such as ja-JP is a valid culture name.
        /// </summary>
        [Category("Search")]
        [Description("Select the locale to be used for a word breaker (e.g. ja-JP). Default is Neutral")]
        [DisplayName("Word breaker locale")]
        [DefaultValue ("Neutral")]
        public string WbLocale
        {
            get
            {
                return Search.WbLocale;
            }
            set
            {
                Search.WbLocale = value;
            }
        }


        /// <summary>
        /// Also serialized at the root and forwarded into Search. An element equal to the default
        /// 20 is omitted on write.
        /// </summary>
        [Category("Search")]
        [Description("Select the maximum word breaker token size. Default is 20")]
        [DefaultValue(20)]
        [DisplayName("Word breaker token size")]
        public int WbTokenSize
        {
            get
            {
                return Search.WbTokenSize;
            }
            set
            {
                Search.WbTokenSize = value;
            }
        }

        /// <summary>
        /// The one boolean Search wrapper without XmlIgnore. When it is true, matching its
        /// DefaultValue, it is omitted on write.
        /// </summary>
        [DefaultValue(true)]
        [Description("Index email attachments")]
        [Category("Search")]
        [DisplayName("Index attachments")]
        public bool SearchIndexAttachments {
            get {
                return Search.IndexAttachments;
            }
            set {
                Search.IndexAttachments = value;
            }
        }
        /// <summary>
        /// Value is in megabytes per its description. Its recommended 50 or 100 is advice only;
        /// nothing here enforces a range.
        /// </summary>
        [Category("Search")]
        [Description("Maximum amount of memory to be allocated per email during the indexing. Recommended - 50 MB for 1GB RAM and 100 MB for 2GB RAM")]
        [XmlIgnore]
        [DefaultValue(50)]
        [DisplayName("Indexing memory limit")]
        public int SearchMemoryLimit {
            get {
                return Search.MemoryLimit;
            }
            set {
                Search.MemoryLimit = value;
            }
        }
        /// <summary>
        /// Stored as Search.BatchSize; default 1000 emails per batch.
        /// </summary>
        [Description("Maximum amount of emails to be indexed in one batch. Default value is 1000")]
        [DefaultValue(1000)]
        [DisplayName("Indexing batch size")]
        [XmlIgnore]
        [Category("Search")]
        public int SearchBatchSize {
            get {
                return Search.BatchSize;
            }
            set {
                Search.BatchSize = value;
            }
        }
        /// <summary>
        /// No unit is given in the code; the default is 50, and the value passes through unchanged.
        /// </summary>
        [XmlIgnore]
        [Category("Search")]
        [DisplayName("Maximum attachment size")]
        [Description("Maximum size of the attachment to be processed")]
        [DefaultValue(50)]
        public int SearchMaxAttachmentSize {
            get {
                return Search.MaxAttachmentSize;
            }
            set {
                Search.MaxAttachmentSize = value;
            }
        }
        /// <summary>
        /// This and the next two settings are separate limits on unzipping: file count per archive,
        /// nesting depth, and per-file size. They are stored independently, and no cross-check
        /// between them happens here.
        /// </summary>
        [XmlIgnore]
        [Category("Search")]
        [Description("Maximum number of files to be extracted froma single Zip archive. Default is 100")]
        [DisplayName("Unzip files limit")]
        [DefaultValue(100)]
        public int SearchMaxFilesInZip {
            get {
                return Search.MaxFilesInZip;
            }
            set {
                Search.MaxFilesInZip = value;
            }
        }
        /// <summary>
        /// The default 4 bounds how many nested archive levels are unpacked.
        /// </summary>
        [XmlIgnore]
        [Description("Maximum number of recursive UnZip iterations")]
        [DisplayName("Unzip recursion treshold")]
        [DefaultValue(4)]
        [Category("Search")]
        public int SearchRecursionDepth {
            get {
                return Search.RecursionDepth;
            }
            set {
                Search.RecursionDepth = value;
            }
        }
        [XmlIgnore]
        [Description("Maximum size of the file to be extracted from the Zip archive")]
        [DisplayName("Unzip maximum file size")]
        [DefaultValue(20)]
        [Category("Search")]
        public int SearchMaxDecompressedFileSize {
            get {
                return Search.MaxDecompressedFileSize;
            }
            set {
                Search.MaxDecompressedFileSize = value;
            }
        }
        /// <summary>
        /// This property is serialized as a child element. Welbetra* wrappers throw if it is set to
        /// null.
        /// </summary>
        [Browsable(false)]
        public WelbetraOptions Welbetra {
            get {
                return welbetra;
            }
            set {
                welbetra = value;
            }
        }
        /// <summary>
        /// The mode lives only in the Welbetra element, and the grid groups it under the WELBETRA
        /// category.
        /// </summary>
        [DefaultValue(WelbetraMode.Full)]
        [Description("Run this component in full or disabled mode on this machine")]
        [XmlIgnore]
        [DisplayName("Active mode")]
        [Category("WELBETRA")]
        public WelbetraMode WelbetraEnable {
            get {
                return Welbetra.Mode;
            }
            set {
                Welbetra.Mode = value;
            }
        }
        [DefaultValue(false)]
        [Description("Enable debug logs")]
        [XmlIgnore]
        [DisplayName("Debug logs")]
        [Category("WELBETRA")]
        public bool WelbetraDebugLogs {
            get {
                return Welbetra.DebugLogs;
            }
            set {
                Welbetra.DebugLogs = value;
            }
        }
        [Description("Relative path to debug logs")]
        [DefaultValue(@"DebugLogs\")]
        [XmlIgnore]
        [DisplayName("Debug logs folder")]
        [Category("WELBETRA")]
        public string WelbetraDebugLogsPath {
            get {
                return Welbetra.DebugLogsPath;
            }
            set {
                Welbetra.DebugLogsPath = value;
            }
        }
        /// <summary>
        /// Same account editor and default as the other components, stored separately on the
        /// Welbetra object.
        /// </summary>
        [Editor(typeof(ServiceAccountEditor), typeof(UITypeEditor))]
        [Description("Security account for the service. Use Local System (default) or a domain user account only. In case of a domain account use DOMAIN\\Username notation. Fill even if component is disabled. Make sure to use the same account for the same component across all installations")]
        [Category("WELBETRA")]
        [DefaultValue(@".\LocalSystem")]
        [DisplayName("Log On As")]
        [XmlIgnore]
        public string WelbetraServiceUserName {
            get {
                return Welbetra.ServiceUserName;
            }
            set {
                Welbetra.ServiceUserName = value;
            }
        }
        [Category("WELBETRA")]
        [Editor(typeof(ServiceAccountEditor), typeof(UITypeEditor))]
        [PasswordPropertyText(true)]
        [Description("Account password for the service. Leave empty for the predefined accounts")]
        [DefaultValue("")]
        [DisplayName("Log On Password")]
        [XmlIgnore]
        public string WelbetraServicePassword {
            get {
                return Welbetra.ServicePassword;
            }
            set {
                Welbetra.ServicePassword = value;
            }
        }
        /// <summary>
        /// The default 8020 is not referenced by any URL default in this class.
        /// </summary>
        [DefaultValue(8020)]
        [DisplayName("Remoting port")]
        [Description("Use this field to change the default remoting TCP port if the default one is in use")]
        [XmlIgnore]
        [Category("WELBETRA")]
        public int WelbetraRemotingPort {
            get {
                return Welbetra.RemotingPort;
            }
            set {
                Welbetra.RemotingPort = value;
            }
        }
        /// <summary>
        /// Same pattern as the other component properties. The AspNetSkip* wrappers reach this
        /// object through the aspNet field rather than this property, which is the same reference.
        /// </summary>
        [Browsable(false)]
        public AspNetOptions AspNet {
            get {
                return aspNet;
            }
            set {
                aspNet = value;
            }
        }
        /// <summary>
        /// Shares its name with the AspNetMode enum, resolved the same way as SearchMode.
        /// </summary>
        [Description("Run this component in full, administration only (not implemented yet) or disabled mode on this machine")]
        [DisplayName("Active mode")]
        [XmlIgnore]
        [Category("AspNet")]
        [DefaultValue(AspNetMode.Full)]
        public AspNetMode AspNetMode {
            get {
                return AspNet.Mode;
            }
            set {
                AspNet.Mode = value;
            }
        }
        /// <summary>
        /// Defaults to Forms. The wrapper stores the enum value without reconciling it with any
        /// other setting here.
        /// </summary>
        [DisplayName("Authentication mode")]
        [XmlIgnore]
        [Category("AspNet")]
        [DefaultValue(AspNetAuthentication.Forms)]
        [Description("Choose the authentication type: Windows (NTLM, Active Directory only) or Forms (plain text, Active Directory and LDAP")]
        public AspNetAuthentication AspNetAuthenticationMode {
            get {
                return AspNet.AuthenticationMode;
            }
            set {
                AspNet.AuthenticationMode = value;
            }
        }
        [DefaultValue(false)]
        [Description("Enable debug logs")]
        [XmlIgnore]
        [DisplayName("Debug logs")]
        [Category("AspNet")]
        public bool AspNetDebugLogs {
            get {
                return AspNet.DebugLogs;
            }
            set {
                AspNet.DebugLogs = value;
            }
        }
        [Description("Relative path to debug logs")]
        [DefaultValue(@"DebugLogs\")]
        [XmlIgnore]
        [DisplayName("Debug logs folder")]
        [Category("AspNet")]
        public string AspNetDebugLogsPath {
            get {
                return AspNet.DebugLogsPath;
            }
            set {
                AspNet.DebugLogsPath = value;
            }
        }
        /// <summary>
        /// Only the switch lives here; the tag value itself is CoreServerTag on the Core object.
        /// </summary>
        [DefaultValue(false)]
        [XmlIgnore]
        [Category("AspNet")]
        [Description("Enable 'server tag' feature. See the corresponding field of the Core component for details")]
        [DisplayName("Enable server tagging")]
        public bool AspNetServerTags {
            get {
                return AspNet.EnableServerTags;
            }
            set {
                AspNet.EnableServerTags = value;
            }
        }
        /// <summary>
        /// A separate copy of the Store URL from SearchStoreUrl: editing one leaves the other
        /// unchanged. Unlike that one, this is XmlIgnore, so its only persisted copy is inside the
        /// AspNet element.
        /// </summary>
        [Description("Use this field to setup the URL for the data retrieval Store service. Leave this field to the default value if the data retrieval Store Service is running on this machine")]
        [DefaultValue(@"tcp://localhost:8018/Store")]
        [XmlIgnore]
        [DisplayName("Store service URL")]
        [Category("AspNet")]
        public string AspNetStoreUrl {
            get {
                return AspNet.StoreUrl;
            }
            set {
                AspNet.StoreUrl = value;
            }
        }
        /// <summary>
        /// Points by default at the Core remoting port 8017. It is a plain string, so it does not
        /// follow later changes to CoreRemotingPort.
        /// </summary>
        [DefaultValue(@"tcp://localhost:8017/Core")]
        [Description("Use this field to setup the URL for the user mailbox synchronisation role. Leave this field to the default value if the Core Service is running on this machine")]
        [XmlIgnore]
        [DisplayName("Store service URL")]
        [Category("AspNet")]
        public string AspNetUMSyncUrl {
            get {
                return AspNet.UMSyncUrl;
            }
            set {
                AspNet.UMSyncUrl = value;
            }
        }
        /// <summary>
        /// Independent string; it does not follow SearchRemotingPort.
        /// </summary>
        [DefaultValue("tcp://localhost:8019/Search")]
        [Description("Use this field to setup the URL for the Search service. Leave this field to the default value if the Search Service is running on this machine")]
        [XmlIgnore]
        [DisplayName("Search service URL")]
        [Category("AspNet")]
        public string AspNetSearchUrl {
            get {
                return AspNet.SearchUrl;
            }
            set {
                AspNet.SearchUrl = value;
            }
        }
        
        /// <summary>
        /// Stored as AspNet.EnableScrubber; defaults to true.
        /// </summary>
        [XmlIgnore]
        [DisplayName("Enable HTML scrubber")]
        [Category("AspNet")]
        [DefaultValue(true)]
        [Description("Block suspicious content from the body when email is opened in the UI")]
        public bool AspNetScrubber {
            get {
                return AspNet.EnableScrubber;
            }
            set {
                AspNet.EnableScrubber = value;
            }
        }
        /// <summary>
        /// Points by default at Core's second remoting port 8014, independent of CoreRemotingPort2.
        /// </summary>
        [DefaultValue("tcp://localhost:8014/Core2")]
        [Description("Use this field to setup the URL for the Core2 (Data Collection) service. Leave this field to the default value if the Data Collection is running on this machine")]
        [XmlIgnore]
        [DisplayName("Core2 service URL")]
        [Category("AspNet")]
        public string AspNetCore2Url {
            get {
                return AspNet.Core2Url;
            }
            set {
                AspNet.Core2Url = value;
            }
        }
        
        /// <summary>
        /// Reads the aspNet field directly. Since AspNet returns that same field, the result is
        /// identical, including the throw if the object has been set to null.
        /// </summary>
        [XmlIgnore]
        [DefaultValue(false)]
        [Description("Skip the Store connection test")]
        [DisplayName("Skip Store Test")]
        [Category("AspNet")]
        public bool AspNetSkipStoreTest {
            get {
                return aspNet.SkipStoreTest;
            }
            set {
                aspNet.SkipStoreTest = value;
            }
        }
        /// <summary>
        /// Same direct field access as AspNetSkipStoreTest.
        /// </summary>
        [Category("AspNet")]
        [DisplayName("Skip Search Test")]
        [XmlIgnore]
        [DefaultValue(false)]
        [Description("Skip the Search connection test")]
        public bool AspNetSkipSearchTest {
            get {
                return aspNet.SkipSearchTest;
            }
            set {
                aspNet.SkipSearchTest = value;
            }
        }
        /// <summary>
        /// Displayed as the Core2 test switch but stored in aspNet.SkipDSTest. Trace it under that
        /// name in AspNetOptions.
        /// </summary>
        [DefaultValue(false)]
        [Description("Skip the Data Sources connection test")]
        [DisplayName("Skip Core2 Test")]
        [XmlIgnore]
        [Category("AspNet")]
        public bool AspNetSkipCore2Test {
            get {
                return aspNet.SkipDSTest;
            }
            set {
                aspNet.SkipDSTest = value;
            }
        }
        #endregion
    }
}
