using System;
using System.Configuration;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;
using LANDETRO.VSS;
using BradaTro.Ada.Services;

using DLE.Base;

namespace Store.Core
{
	/// <summary>
	/// The DataStorageResolver provides a single point of access to various data stores.
	/// The DataStorageResolver uses a DataStorageProvider to invoke assemblies that implement an store.
	/// 
	/// Use the ResolveDal method to obtain the uploader for a data item.
	/// </summary>
	public class DataStorageResolver : IDalResolver
	{
		private const string CATEGORY = "DataStorageResolver";

		/// <summary>
		/// Providers loaded from the configuration file (SPSettings.xml)
		/// </summary>
		private DataStoreProviders providers = null;

		private Dictionary<string, DataStorageProviderInfo> dataStoreProviderTable = null;
		private ReaderWriterLock rwlProviderTable;

		private System.Timers.Timer houseKeepingTimer;
		private VssWriterListener vssWriterListener;

		/// <summary>
		/// Lifetime (in minutes) of an unused cache entry
		/// </summary>
		private int cacheObjectLifeTime;

		/// <summary>
		/// Constructor
		/// </summary>
		public DataStorageResolver()
		{
			System.Diagnostics.Trace.WriteLine("Instantiating DataStorageResolver", CATEGORY);
			System.Diagnostics.Trace.WriteLine("Getting data storage providers", CATEGORY);

			dataStoreProviderTable = new Dictionary<string, DataStorageProviderInfo>();
			rwlProviderTable = new ReaderWriterLock();

			// Load the set of known data storage providers
			try
			{
				DataStoreProviderSettings s = new DataStoreProviderSettings();
				providers = s.DataStorageProviders;
				System.Diagnostics.Trace.WriteLine("Found " + providers.Providers.Length + " data storage providers", CATEGORY);
				for ( int i = 0; i < providers.Providers.Length; i++ )
				{
					System.Diagnostics.Trace.WriteLine("  Provider for type [" + providers.Providers[i].Type + "]", CATEGORY);
				}
			}
			catch(Exception e)
			{
				System.Diagnostics.Trace.WriteLine("error:" + e.Message, CATEGORY);
				throw new DataStoreCoreException("DataStorageResolver is unable to get a list of providers.", e);
			}

			vssWriterListener = new VssWriterListener(CATEGORY, "LANDETRO.MailArchiver.Store");

			// Configure the housekeeping timer
			houseKeepingTimer = new System.Timers.Timer();
			houseKeepingTimer.Elapsed += new System.Timers.ElapsedEventHandler(Event_houseKeepingTimer_Elapsed);
			int interval;

			try
			{
				// TryParse leaves interval at 0 when the setting is missing or not a number, so
				// the default below applies; a very large number of minutes can overflow to a
				// negative value and also fall back to the default.
				int.TryParse(ConfigurationManager.AppSettings["CoreCacheHouseKeeping"], out interval);
				interval = interval * 1000 * 60; // minutes -> milliseconds
			}
			catch( Exception )
			{
				interval = 0;
			}

			// If interval was not read from configuration, default to 5 minutes
			if( interval <= 0 )
			{
				// default to value
				interval = 300000;
				houseKeepingTimer.Interval = interval; // 5 minutes
			}
			else
			{
				houseKeepingTimer.Interval = interval;
			}
			// Enabling the timer this early means housekeeping can start before the lifetime below
			// has been read.
			houseKeepingTimer.Enabled = true;

			// read cache entry lifetime (in minutes)
			try
			{
				int.TryParse(ConfigurationManager.AppSettings["CoreCacheObjectLifetime"], out cacheObjectLifeTime);
			}
			catch( Exception )
			{
				cacheObjectLifeTime = 0;
			}

			// Zero, negative or missing lifetimes fall back to 30 minutes.
			if( cacheObjectLifeTime <= 0 )
			{
				// default to 30 minutes
				cacheObjectLifeTime = 30;
			}

			System.Diagnostics.Trace.WriteLine(
				string.Format(
					"Cache settings: housekeeping interval = {0} minutes, lifetime = {1} minutes",
					interval / 1000 / 60, cacheObjectLifeTime),
				CATEGORY);
		}

		void Event_houseKeepingTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// Call the method that will look for unused provider entries
			PerformHouseKeeping();
		}

		#region IDalResolver members

		/// <summary>
		/// Returns null when a shutdown is in progress, when the type has no configured provider,
		/// when the class is missing from the assembly, or when loading fails with a
		/// non-ApplicationException; callers must handle a null uploader.
		/// </summary>
		IDalUpload IDalResolver.ResolveDal(DataItem xact)
		{
			System.Diagnostics.Trace.WriteLine(
				string.Format("GetDataStorage([{0}], [{1}])", xact.ApplicationID, xact.Type), CATEGORY);

			IStoreUpload dsUpload = null;

			using (VssWriterListener.VssParticipation vssLock = this.vssWriterListener.CheckVssParticipation())
			{
				if (vssLock.Equals(VssWriterListener.VssParticipation.ShutdownInProgress))
				{
					// A shutdown operation might put the data on a stale state
					System.Diagnostics.Trace.WriteLine(
						"Resolving of DAL operation is aborted as a shutdown operation is in progress.",
						CATEGORY);
				}
				else
				{
					try
					{
						DataStorageProviderInfo providerInfo = null;

						// This key has to be unique, since every type of connection is different (ODBC or SP or other etc.)
						// Do not attempt to use the type parameter on its own as the unique key thatis determined by it's configuration is the combination of type and application id
						string strKey = string.Format("{0}-{1}", xact.ApplicationID, xact.Type);

						// AcquireReaderLock and UpgradeToWriterLock throw ApplicationException on
						// timeout, which the outer catch turns into a DataStoreCoreException.
						rwlProviderTable.AcquireReaderLock(5000); // 5 second timeout
						try
						{
							if (dataStoreProviderTable.TryGetValue(strKey, out providerInfo))
							{
								// Provider was already resolved and put in the cache.
								System.Diagnostics.Trace.WriteLine("Resolved provider from cache.", CATEGORY);

								// Update the age of this provider
								providerInfo.Age = DateTime.Now;

								// Create an instance of the provider (could be generic)
								dsUpload = (IStoreUpload)Activator.CreateInstance(providerInfo.DalUploadType);
								// A null ExtraInfo is stored as an empty string, so DestStoreGuid
								// is never null.
								dsUpload.DestStoreGuid = xact.ExtraInfo == null ? String.Empty : xact.ExtraInfo;
								dsUpload.ItemType = xact.Type;
							}
							else
							{
								// Provider is not in the cache.
								// We upgrade our lock to a writer lock and load the provider and add it to the cache.
								// Since we hold already the data, we use its extraInfo parameter, that gets
								// filled with the container id of the item or null.
								LockCookie lc = rwlProviderTable.UpgradeToWriterLock(5000); // 5 second timeout
								try
								{
									System.Diagnostics.Trace.WriteLine("Loading provider from disk.", CATEGORY);

									string assemblyName, objectName;
									if( GetProvider(xact.Type, out assemblyName, out objectName) )
									{
										try
										{
											// Load the provider assembly from our current AppDomain
											Assembly asm = Assembly.LoadFrom(assemblyName);

											Type t = asm.GetType(objectName);

											if (t != null)
											{
												// Create an instance of the store uploader class
												dsUpload = (IStoreUpload)Activator.CreateInstance(t);

												// Create an entry for the provider cache
												providerInfo = new DataStorageProviderInfo(t);
												dataStoreProviderTable.Add(strKey, providerInfo);
												dsUpload.DestStoreGuid = xact.ExtraInfo == null ? String.Empty : xact.ExtraInfo;
												dsUpload.ItemType = xact.Type;

												System.Diagnostics.Trace.WriteLine("Provider is added to the cache.", CATEGORY);
											}
											else
											{
												System.Diagnostics.Trace.WriteLine($"error: Cannot find class [{objectName}] for type [{xact.Type}] in providers.", CATEGORY);
												dsUpload = null;
											}
										}
										catch(System.IO.FileNotFoundException fex)
										{
											System.Diagnostics.Trace.WriteLine($"error: [fex] {fex.Message}", CATEGORY);
										}
										catch( ApplicationException ex )
										{
											System.Diagnostics.Trace.WriteLine("warning: Cannot upgrade to writer lock. " + ex.Message, CATEGORY);
											throw new DataStoreCoreException(CoreError.FactoryFailed, ex);
										}
										catch(Exception ex)
										{
											System.Diagnostics.Trace.WriteLine($"error: [ex] {ex.Message}, {ex.StackTrace}", CATEGORY);

											if (ex.InnerException != null)
												System.Diagnostics.Trace.WriteLine($"error: [ex] InnerException {ex.InnerException.Message}", CATEGORY);
										}
									}
									else
									{
										System.Diagnostics.Trace.WriteLine(string.Format("warning: Cannot find type [{0}] in providers list.", xact.Type), CATEGORY);
										dsUpload = null;
									}
								}
								finally
								{
									// Must run before ReleaseReaderLock below, because the
									// downgrade restores the reader lock that the upgrade took
									// away.
									rwlProviderTable.DowngradeFromWriterLock(ref lc);
								}
							}
						}
						finally
						{
							rwlProviderTable.ReleaseReaderLock();
						}
					}
					catch( ApplicationException ex )
					{
						System.Diagnostics.Trace.WriteLine("warning: Cannot acquire reader/writer lock. " + ex.Message, CATEGORY);
						throw new DataStoreCoreException(CoreError.FactoryFailed, ex);
					}
				}
			}

			return dsUpload;
		}

		#endregion


		/// <summary>
		/// Matches the item type against configured providers without regard to case and takes the
		/// first match; on no match both out values stay empty and false is returned.
		/// </summary>
		private bool GetProvider(string type, out string assemblyName, out string objectName)
		{
			assemblyName = string.Empty;
			objectName = string.Empty;
			
			string t1 = type.ToLower();

			bool bRes = false;
			for ( int i = 0; i < providers.Providers.Length && bRes == false; i++ )
			{
				// See if the type matches
				if ( providers.Providers[i].Type.ToLower().CompareTo(t1) == 0 )
				{
					assemblyName = providers.Providers[i].AssemblyName;
					objectName = providers.Providers[i].ObjectName;
					bRes = true;
				}
			}

			return bRes;
		}


		/// <summary>
		/// Removes cache entries not used within cacheObjectLifeTime minutes. Example: with a 30
		/// minute lifetime at 10:00, entries last used before 09:30 are removed.
		/// </summary>
		private void PerformHouseKeeping()
		{
			System.Diagnostics.Trace.WriteLine("Cache house keeping", CATEGORY);

			System.Collections.Specialized.StringCollection lstRemove = new System.Collections.Specialized.StringCollection();

			// Obtain age limit, which is cacheObjectLifeTime (in minutes) back from the current time
			DateTime dtLimit = DateTime.Now.AddMinutes(-1 * this.cacheObjectLifeTime);

			try
			{
				try
				{
					rwlProviderTable.AcquireWriterLock(5000); // 5 second timeout

					// Iterate through the list of resolved providers and determine
					// the age of the entries

					foreach( KeyValuePair<string, DataStorageProviderInfo> entry in dataStoreProviderTable )
					{
						if( entry.Value.Age < dtLimit)
						{
							// the lifetime has passed since the last time this provider was used
							// remove it from the cache
							lstRemove.Add(entry.Key);
						}
					}

					// Now remove the identified providers from the cache
					foreach( string strKey in lstRemove )
					{
						System.Diagnostics.Trace.WriteLine($"Removing provider for {strKey} from cache.", CATEGORY);
						dataStoreProviderTable.Remove(strKey);
					}
				}
				catch (ApplicationException ex)
				{
					System.Diagnostics.Trace.WriteLine("warning: Cannot acquire writer lock. " + ex.Message, CATEGORY);
				}
				finally
				{
					// If AcquireWriterLock timed out this thread holds no lock, and
					// ReleaseWriterLock then throws ApplicationException, which the outer catch
					// logs.
					rwlProviderTable.ReleaseWriterLock();
				}
			}
			catch( ApplicationException ex )
			{
				System.Diagnostics.Trace.WriteLine("warning: Cannot acquire reader/writer lock. " + ex.Message, CATEGORY);
			}
		}
	}

	/// <summary>
	/// Cache entry for one resolved provider: the uploader type and the time it was last used.
	/// </summary>
	internal class DataStorageProviderInfo
	{
		private Type dalUploadType;

		public Type DalUploadType
		{
			get { return this.dalUploadType; }
		}

		/// <summary>
		/// This property will hold the timestamp of when the provider was last used
		/// </summary>
		private DateTime age;

		public DateTime Age
		{
			get { return age; }
			set { age = value; }
		}


		/// <summary>
		/// Constructor that initializes the DataStorageProviderInfo object's members
		/// </summary>
		/// <param name="dalUploadType">an already "loaded" IStorageUpload handler type</param>
		public DataStorageProviderInfo( Type dalUploadType )
		{
			// A new entry starts as just used, so it survives at least one full lifetime.
			age = DateTime.Now;
			this.dalUploadType = dalUploadType;
		}
	}

	/// <summary>
	/// Summary description for AdaHelper.
	/// </summary>
	internal class AdaHelper
	{
		private AdaHelper()
		{
		}

		public static BradaTro.Ada.Security.AdaToken FullAccessToken
		{
			get 
			{
				return BradaTro.Ada.Security.AdaAuthentication.CreateInstance().FullAccessToken; 
			}
		}

		/// <summary>
		/// The current user's token always comes first, followed by one token per subordinate in
		/// the order GetSubordinates returns them.
		/// </summary>
		public static BradaTro.Ada.Security.AdaToken[] CurrentUserTokens
		{
			get
			{
				// Return all tokens
				BradaTro.Ada.Security.AdaIdentity[] sub = ((BradaTro.Ada.Security.AdaPrincipal)Thread.CurrentPrincipal).GetSubordinates();
				if( sub == null || sub.Length == 0 )
				{
					return new BradaTro.Ada.Security.AdaToken[] { ((BradaTro.Ada.Security.AdaIdentity)Thread.CurrentPrincipal.Identity).Token };
				}
				else
				{
					BradaTro.Ada.Security.AdaToken[] toks = new BradaTro.Ada.Security.AdaToken[sub.Length + 1];
					toks[0] = ((BradaTro.Ada.Security.AdaIdentity)Thread.CurrentPrincipal.Identity).Token;
					for( int i = 1; i <= sub.Length; i++ )
					{
						toks[i] = sub[i-1].Token;
					}
					return toks;
				}
			}
		}

		public static string CurrentUserGuid
		{
			get { return ((BradaTro.Ada.Security.AdaIdentity)Thread.CurrentPrincipal.Identity).Guid; }
		}

		public static string CurrentUserName
		{
			get { return Thread.CurrentPrincipal.Identity.Name; }
		}

		public static string CurrentUserDisplayName
		{
			get { return ((BradaTro.Ada.Security.AdaIdentity)Thread.CurrentPrincipal.Identity).DisplayName; }
		}

		/// <summary>
		/// Callers in the CoreService or System role get a token for any user Guid; others only for
		/// themselves or a subordinate. When there is no match, userName stays empty and a token
		/// built from 0 is returned.
		/// </summary>
		public static BradaTro.Ada.Security.AdaToken GetUserTokenFromSubordinates(string userGuid, out string userName)
		{
			userName = String.Empty;

			// Check if CoreService (or System) identity is making the request,
			// which might be from merge.
			if (Thread.CurrentPrincipal.IsInRole("CoreService") ||
				Thread.CurrentPrincipal.IsInRole("System"))
			{
				// If the user belongs in the CoreService (or System) role then return the requested token
				BradaTro.Ada.Services.AdaInformation information = BradaTro.Ada.Services.AdaInformation.CreateInstance();
				userName = information.GetUserByID(userGuid).DisplayName;
				BradaTro.Ada.Security.AdaAuthentication authentication = BradaTro.Ada.Security.AdaAuthentication.CreateInstance();
				BradaTro.Ada.Security.AdaToken token = authentication.HashString(userGuid);
				return token;
			}
			else
			{
				// Guids are compared with ordinal-style CompareTo, so case differences count as a
				// mismatch.
				if(((BradaTro.Ada.Security.AdaIdentity)Thread.CurrentPrincipal.Identity).Guid.CompareTo(userGuid) == 0)
				{
					// Search first the current user
					userName = ((BradaTro.Ada.Security.AdaIdentity)Thread.CurrentPrincipal.Identity).DisplayName;
					return ((BradaTro.Ada.Security.AdaIdentity)Thread.CurrentPrincipal.Identity).Token;
				}
				else
				{
					// Check if the token is in the subordinates
					foreach ( BradaTro.Ada.Security.AdaIdentity ident in ((BradaTro.Ada.Security.AdaPrincipal)Thread.CurrentPrincipal).GetSubordinates() )
					{
						if ( ident.Guid.CompareTo(userGuid) == 0 )
						{
							userName = ident.DisplayName;
							return ident.Token;
						}
					}
				}
			}

			// If we cannot also find it in the current user's subordinates, then we have no right to access it.
			return new BradaTro.Ada.Security.AdaToken(0);
		}

		public static BradaTro.Ada.Security.AdaToken GetUserByGuid(string guid)
		{
			return BradaTro.Ada.Security.AdaAuthentication.CreateInstance().HashString(guid);
		}
	}
}
