/*
 * Holds the single in-memory settings tree (CSRoot) for the service. Init loads it once from
 * BradaTroSettings.xml in the given directory, together with an optional key that an ini-backed
 * registry helper supplies; that key decrypts and re-encrypts Password elements. Each section
 * property reads straight from the tree. Each setter replaces its section, writes the whole tree
 * back to disk through Save inside a VSS participation scope, then moves that section's timestamp
 * and raises SettingsChanged. Init must run before any property or Save, since root, path and
 * timestamps are set only there; the first constructed instance is kept statically and handed out
 * by CreateInstance and CreateNotifications.
 */
using System;
using ML.Remoting;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;
using System.Security.Permissions;
using System.Runtime.Serialization;
using System.Threading;
using System.Security.Cryptography;
using Utilities = BradaTro.Utilities;
using System.Configuration;
using BradaTro.Exceptions;
using ConfigurationException = BradaTro.Exceptions.ConfigurationException;
using System.Diagnostics.CodeAnalysis;
using LANDETRO.VSS;

namespace BradaTro.CS
{
	/// <summary>
	/// Central configuration storage and notification services
	/// </summary>
	public class CSCoordinator : MarshalByRefObject, IRemotingComponent
	{
		const string settingsFile = "BradaTroSettings.xml";
		const int keyLength = 16;
		const string _cat = "ConfigurationServices";
		/// <summary>
		/// First instance constructed in this process; set by the constructor and never cleared, so
		/// later instances do not replace it.
		/// </summary>
		static CSCoordinator INSTANCE;
		CSRoot root;
		string path;
		/// <summary>
		/// True when Init found no key; Save then passes no key to CSRoot.Save, so passwords are
		/// written as plain text.
		/// </summary>
		bool defaultKeyUsed;
		VssWriterListener _vssWriter;

		/// <summary>
		/// Created lazily on the first Save or UnInit, so an instance that never saves and is never
		/// uninitialized builds no listener.
		/// </summary>
		VssWriterListener VssWriter
		{
			get
			{
				if (_vssWriter == null)
					_vssWriter = new VssWriterListener("ConfigurationServices_vss");

				return _vssWriter;
			}
		}

		#region Notification code

		public event SettingsChangedEventHandler SettingsChanged;

		protected virtual void OnSettingsChanged(SettingsEventArgs e)
		{
			// The timestamp moves whether or not anyone is subscribed: polling caches compare
			// against it.
			if (timestamps != null)
			{
				timestamps[(int)e.SectionChanged] = DateTime.UtcNow;
			}
			if (SettingsChanged != null)
			{
				SettingsChangedEventHandler eventDelegate = null;
				// Iterates a snapshot from GetInvocationList, so removing a handler inside the
				// loop does not disturb it; each call is isolated so one failing subscriber does
				// not stop the rest from being notified.
				foreach (Delegate d in SettingsChanged.GetInvocationList())
				{
					try
					{
						eventDelegate = (SettingsChangedEventHandler)d;
						eventDelegate(this, e);
					}
					catch (Exception ex)
					{
						Trace.WriteLine("Warning: event is disconnected :" + ex.ToString(), _cat);
						// A handler that throws is treated as gone and unsubscribed, so it is not
						// called again on later changes.
						SettingsChanged -= eventDelegate;
					}
				}
			}
		}

		#endregion Notificiation code

		/// <summary>
		/// Only the first constructed instance becomes INSTANCE; a second one still works on its
		/// own but is not what CreateInstance returns.
		/// </summary>
		public CSCoordinator()
		{
			// We can try to do that earlier because current instance creator should be thought as 'configuration server'
			if (INSTANCE == null)
				INSTANCE = this;
		}

		/// <summary>
		/// Loads setting from the file and checks if they are valid
		/// </summary>
		public bool Init(string configDir)
		{
			//read the key from the registry
			byte[] key = null;
			// Key loading is best effort: any failure here leaves key null and Init goes on,
			// ending up with a Dummy key type instead of throwing.
			try
			{
				if (ConfigurationManager.AppSettings["SecureRegistry"] != null)
				{
					//we check first that the file exists
					string iniFile = "registrykey.ini";
					string productPath;
					// The ini file is looked up in the working directory first and only then under
					// ProductPath; if that setting is missing, Path.Combine throws and the catch
					// below turns it into a warning.
					if (!File.Exists(iniFile))
					{
						//if the file does not exist, we try the product path
						productPath = (string)ConfigurationManager.AppSettings["ProductPath"];
						iniFile = Path.Combine(productPath, "registrykey.ini");
					}

					//we read the key from the file if possible
					string regKey = "SecurityKey";
					using (Utilities.LANDETRORegistry landetroReg = new Utilities.LANDETRORegistry(iniFile))
					{
						// The SecureRegistry setting names the section to read; the value name is
						// always SecurityKey.
						key = landetroReg.GetBinaryVal((string)ConfigurationManager.AppSettings["SecureRegistry"], regKey);
					}
					Trace.WriteLine("Key loaded from registry", _cat);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Warning: Cannot load key from registry - " + ex.Message, _cat);
			}

			try
			{
				path = Path.Combine(configDir, settingsFile);
				Trace.WriteLine("Initializing from: " + path, _cat);
				// The key is passed in so Password elements are decrypted before deserialization;
				// with a null key they are read as stored.
				root = CSRoot.Load(path, key);
				Trace.WriteLine("Configuration loaded ok", _cat);

				DateTime now = DateTime.UtcNow;
				// One timestamp per CSType name, indexed by the enum's integer value, so the
				// values must run from 0 without gaps; all start at load time.
				timestamps = new DateTime[Enum.GetNames(typeof(CSType)).Length];
				for (int i = 0; i < timestamps.Length; i++)
				{
					timestamps[i] = now;
				}
				Trace.WriteLine("Created notifications", _cat);
			}
			catch (IOException ex)
			{
				// IO, XML and serializer format errors are wrapped as ConfigurationException with
				// LoadFailed; any other exception type propagates unchanged.
				Trace.WriteLine("Error: IO - " + ex.Message, _cat);
				throw new ConfigurationException(ConfigurationError.LoadFailed, ex);
			}
			catch (XmlException ex)
			{
				Trace.WriteLine("Error: Format - " + ex.Message, _cat);
				throw new ConfigurationException(ConfigurationError.LoadFailed, ex);
			}
			catch (InvalidOperationException ex)
			{
				Trace.WriteLine("Error: Format - " + ex.Message, _cat);
				throw new ConfigurationException(ConfigurationError.LoadFailed, ex);
			}

			//we then setup the security key
			if (key == null)
			{
				// With no key, KeyType becomes Dummy and defaultKeyUsed makes every later Save
				// write plain text; SecurityKey is not set here.
				Trace.WriteLine("Warning: Key is empty", _cat);
				defaultKeyUsed = true;
				root.Security.KeyType = EncryptionKeyType.Dummy;
				Trace.WriteLine("Dummy key generated", _cat);
			}
			else
			{
				root.Security.KeyType = EncryptionKeyType.Default;
				// The key read at startup replaces whatever the tree held, so the live tree
				// carries the service's key whenever one was found.
				root.Security.SecurityKey = key;
			}

			// Returns true whenever it returns; every load failure is thrown instead.
			return true;
		}

		/// <summary>
		/// Stops the VSS writer listener; the property creates one first if Save never ran.
		/// </summary>
		public void UnInit()
		{
			VssWriter.Stop();
		}

		void Save()
		{
			// Locks on the instance so two setters cannot write the file at the same time; the
			// section assignment in each setter happens before this lock is taken.
			lock (this)
			{
				try
				{
					// The whole write runs inside the scope returned by CheckVssParticipation,
					// which is disposed as soon as the file is written.
					using (VssWriter.CheckVssParticipation())
					{
						if (!defaultKeyUsed)
						{
							//we backup the key
							byte[] key = new byte[root.Security.SecurityKey.Length];
							root.Security.SecurityKey.CopyTo(key, 0);
							// The key is removed from the tree while serializing so it is not
							// written into the file, and restored in finally even if saving
							// throws; the copy is what CSRoot.Save uses to encrypt passwords.
							root.Security.SecurityKey = null;
							try
							{
								CSRoot.Save(path, root, key);
							}
							finally
							{
								root.Security.SecurityKey = key;
							}
						}
						else
						{
							// Dummy key: CSRoot.Save receives null and writes passwords
							// unencrypted.
							CSRoot.Save(path, root, null);
						}
					}

					Trace.WriteLine("Configuration saved", _cat);
				}
				catch (IOException ex)
				{
					// Only IO and serialization failures become SaveFailed; the section the setter
					// already assigned stays in memory even though the file was not updated.
					Trace.WriteLine("Error: IO - " + ex.Message, _cat);
					throw new ConfigurationException(ConfigurationError.SaveFailed, ex);
				}
				catch (SerializationException ex)
				{
					Trace.WriteLine("Error: Format - " + ex.Message, _cat);
					throw new ConfigurationException(ConfigurationError.SaveFailed, ex);
				}
			}
		}

		/// <summary>
		/// Gets copy of all settings
		/// </summary>
		[PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
		public CSRoot GetFullCopy()
		{
			// Round-trips the tree through XML to give the caller a separate copy, so changes to
			// it do not reach the live settings.
			string xml = CSRoot.SaveXml(root);
			return CSRoot.LoadXml(xml);
		}

		/// <summary>
		/// Archiving (POP3 and IMAP4) settings
		/// </summary>
		public CSArchiving Archiving
		{
			[PrincipalPermission(SecurityAction.Demand, Role = "System")]
			[PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
			get { return root.Archiving; }
			[PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
			set
			{
				// Every setter follows this order: replace the section, persist, then notify, so
				// subscribers that reread on the event see the saved value and the new timestamp.
				root.Archiving = value;
				Trace.WriteLine("Configuration change: Archiving", _cat);
				Save();
				this.OnSettingsChanged(new SettingsEventArgs(CSType.Archiving));
			}
		}

		/// <summary>
		/// Security settings
		/// </summary>
		public CSSecurity Security
		{
			[PrincipalPermission(SecurityAction.Demand, Role = "System")]
			[PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
			get { return root.Security; }
			[PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
			set
			{
				// The key is the service's own (from the registry): a client's copy may lack it
				// (the settings file and XML copies never carry it) and must not replace it.
				if (value != null && root.Security != null)
				{
					value.SecurityKey = root.Security.SecurityKey;
					value.KeyType = root.Security.KeyType;
				}
				root.Security = value;
				Trace.WriteLine("Configuration change: Security", _cat);
				Save();
				this.OnSettingsChanged(new SettingsEventArgs(CSType.Security));
			}
		}

		/// <summary>
		/// Data souces settings
		/// </summary>
		public CSDataSources DataSources
		{
			[PrincipalPermission(SecurityAction.Demand, Role = "System")]
			[PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
			get { return root.DataSources; }
			[PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
			set
			{
				root.DataSources = value;
				Trace.WriteLine("Configuration change: DataSources", _cat);
				Save();
				this.OnSettingsChanged(new SettingsEventArgs(CSType.DataSources));
			}
		}

		/// <summary>
		/// Licensing settings
		/// </summary>
		public CSLicensing Licensing
		{
			[PrincipalPermission(SecurityAction.Demand, Role = "System")]
			[PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
			get
			{
				return this.root.Licensing;
			}
			// This setter also lists the System role, as do the setters of the sections from Store
			// onward; the Archiving, Security, DataSources and Other setters list only
			// Administrator.
			[PrincipalPermission(SecurityAction.Demand, Role = "System")]
			[PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
			set
			{
				this.root.Licensing = value;
				Trace.WriteLine("Configuration change: Licensing", _cat);
				this.Save();
				this.OnSettingsChanged(new SettingsEventArgs(CSType.Licensing));
			}
		}

		/// <summary>
		/// Other settings
		/// </summary>
		public CSOther Other
		{
            // The getter carries no role demand, so any caller can read this section.
            get { return this.root.Other; }

            [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
            set
            {
                this.root.Other = value;
                Trace.WriteLine("Configuration change: Other", _cat);
                Save();
                OnSettingsChanged(new SettingsEventArgs(CSType.Other));
            }

		}

		/// <summary>
		/// Databases settings
		/// </summary>
		public CSDatabases Store
		{
			// Returns a CSDatabases built from the live store rather than the store itself; for
			// callers in neither the Administrator nor the System role, each database's
			// ConfigArchive and ConfigBrowse are cleared on that returned object.
			get
			{
				//we prepare the database to return
				CSDatabases cs = new CSDatabases(this.root.Store);

				//we make sure we remove the private data if the user is not administrator
				if (!(Thread.CurrentPrincipal.IsInRole("Administrator") ||
					Thread.CurrentPrincipal.IsInRole("System")))
				{
					foreach (Database db in cs.Databases)
					{
						db.ConfigArchive = null;
						db.ConfigBrowse = null;
					}
				}
				return cs;
			}
			// Reading needs no role, while writing is limited by these demands.
			[PrincipalPermission(SecurityAction.Demand, Role = "System")]
			[PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
			set
			{
				this.root.Store = value;
				Trace.WriteLine("Configuration change: Databases", _cat);
				Save();
				this.OnSettingsChanged(new SettingsEventArgs(CSType.Store));
			}
		}

        /// <summary>
        /// retention settings
        /// </summary>
        public CSRetention Retention
        {
            [PrincipalPermission(SecurityAction.Demand, Role = "System")]
            [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
            get { return this.root.Retention; }
            [PrincipalPermission(SecurityAction.Demand, Role = "System")]
            [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
            set
            {
                this.root.Retention = value;
                Trace.WriteLine("Configuration change: Retention", _cat);
                Save();  //save it in the configuration file
                OnSettingsChanged(new SettingsEventArgs(CSType.Retention));
            }
        }

		/// <summary>
		/// search settings
		/// </summary>
		public CSSearch Search
		{
			[PrincipalPermission(SecurityAction.Demand, Role = "System")]
			[PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
			get { return this.root.Search; }
			[PrincipalPermission(SecurityAction.Demand, Role = "System")]
			[PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
			set
			{
				this.root.Search = value;
				Trace.WriteLine("Configuration change: Search", _cat);
				this.Save(); 
				OnSettingsChanged(new SettingsEventArgs(CSType.Search));
			}
		}

		/// <summary>
		/// pool connections settings
		/// </summary>
		public CSDbPool PoolConnections
		{
			[PrincipalPermission(SecurityAction.Demand, Role = "System")]
			[PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
			get { return this.root.PoolConnections; }
			[PrincipalPermission(SecurityAction.Demand, Role = "System")]
			[PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
			set
			{
				this.root.PoolConnections = value;
				Trace.WriteLine("Configuration change: Pool", _cat);
				Save();  //save it in the configuration file
				OnSettingsChanged(new SettingsEventArgs(CSType.Pool));
			}
		}

		/// <summary>
		/// category settings
		/// catecory, are rules to attach a category to an email 
		/// </summary>
		public CSCategory Category
		{
			[PrincipalPermission(SecurityAction.Demand, Role = "System")]
			[PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
			get { return this.root.Category; }
			[PrincipalPermission(SecurityAction.Demand, Role = "System")]
			[PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
			set
			{
				this.root.Category = value;
				Trace.WriteLine("Configuration change: Category", _cat);
				this.Save();  //save it in the configuration file
				OnSettingsChanged(new SettingsEventArgs(CSType.Category));
			}
		}


		/// <summary>
		/// Auditing Report settings
		/// </summary>
		public CSAuditing Auditing
		{
			[PrincipalPermission(SecurityAction.Demand, Role = "System")]
			[PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
			get { return this.root.Auditing; }
			[PrincipalPermission(SecurityAction.Demand, Role = "System")]
			[PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
			set
			{
				this.root.Auditing = value;
				Trace.WriteLine("Configuration change: Auditing", _cat);
				Save();  //save it in the configuration file
				OnSettingsChanged(new SettingsEventArgs(CSType.Auditing));
			}
		}


		public CSUMPolling UMPolling
		{
			[PrincipalPermission(SecurityAction.Demand, Role = "System")]
			[PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
			get { return this.root.UMPolling; }
			[PrincipalPermission(SecurityAction.Demand, Role = "System")]
			[PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
			set
			{
				this.root.UMPolling = value;
				Trace.WriteLine("Configuration change: UMPolling", _cat);
				Save();  //save it in the configuration file
				OnSettingsChanged(new SettingsEventArgs(CSType.UMPolling));
			}
		}

		#region Infrastructure and creators

		/// <summary>
		/// A null lifetime service means this remoted object is not released by lease expiry while
		/// the process runs.
		/// </summary>
		[SecurityPermission(SecurityAction.LinkDemand, Infrastructure = true)]
		public override Object InitializeLifetimeService()
		{
			//set the lease to never expire - sponsor can do that
			return null;
		}

		/// <summary>
		/// Creates new or uses current instance of configuration server
		/// </summary>
		public static CSCoordinator CreateInstance()
		{
			// Returns the first instance ever constructed; if none exists yet, a new one is made
			// and, through the constructor, becomes that instance. It does not call Init.
			if (INSTANCE != null) return INSTANCE;
			else return new CSCoordinator();
		}

		/// <summary>
		/// Creates new instance of notification service
		/// </summary>
		public static CSNotifications CreateNotifications()
		{
			// Wraps the shared instance; if it was created just now it has not been through Init,
			// so timestamps are still null.
			CSCoordinator instance = CreateInstance();
			return new CSNotifications(instance);
		}
		#endregion

		/// <summary>
		/// Null until Init succeeds; indexed by (int)CSType and updated in OnSettingsChanged.
		/// </summary>
		DateTime[] timestamps;
		public DateTime GetTimestamp(CSType type)
		{
			// Before Init it reports the current time, so every call looks like a fresh change to
			// a caller comparing timestamps.
			if (timestamps != null)
				return timestamps[(int)type];
			else
				return DateTime.UtcNow;
		}
		
		public DateTime[] GetAllTimestamps()
		{
			// Returns a copy so callers cannot alter the stored timestamps; Init must have run
			// first.
			return (DateTime[])timestamps.Clone();
		}

		/// <summary>
		/// Returns a local cache storage
		/// </summary>
		public static CSLocalCache CreateLocalCache()
		{
			// Each call returns a new CSLocalCache; nothing here ties it to the shared instance.
			return new CSLocalCache();
		}
	}
}
