using System;
using Store.Dal.Elements;
using System.Diagnostics;
using BradaTro.CS;
using System.Collections.Generic;
using BradaTro.Exceptions;

namespace Store.Core
{
	#region CSHelper
	/// <summary>
	/// Static class to get to CS properties
	/// </summary>
	static internal class CSHelper
	{
		private const string CATEGORY = "CSHelper";

		// local cache
		static private CSLocalCache csLocalCache = null;


		/// <summary>
		/// The cache is created once, before any member is used. Every method reads through it and
		/// falls back to its safe copy.
		/// </summary>
		static CSHelper()			
		{	
			csLocalCache = new CSLocalCache();
		}

		/// <summary>
		/// This starts as true, so the first read that finds transactions off logs the warning.
		/// After that it only logs again when the setting turns on and then off again.
		/// </summary>
		static private bool distributedXACT = true;
		/// <summary>
		/// Returns the live setting, or the cached safe copy's setting if the configuration service
		/// throws ConfigurationException. In that case safeMode is set to true.
		/// </summary>
		static internal bool AreDistributedXACTEnabled(out bool safeMode)
		{
			bool xact = false;
			safeMode = false;
			try
			{
				xact = csLocalCache.Store.DistributedTransactions;
				// Only the live value is compared and stored. The fallback value in the catch
				// block never updates this field, so safe mode does not cause a warning.
				if (xact != distributedXACT)
				{
					if (!xact)
					{
						Trace.WriteLine("warning: Distributed transactions are OFF.  It is recommended to enable them.", CATEGORY);
					}

					distributedXACT = xact;
				}
			}
			catch (ConfigurationException e)
			{
				// now revert to safe mode
				Trace.WriteLine("warning: AreDistributedXACTEnabled - " + e.Message, CATEGORY);
				safeMode = true;
				xact = csLocalCache.GetSafeStore().DistributedTransactions;
			}

			return xact;
		}

		static internal bool AreDistributedXACTEnabled()
		{
			bool xact;
			return AreDistributedXACTEnabled(out xact);
		}

		/// <summary>
		/// Get all databases' name/id
		/// </summary>
		/// <returns></returns>
		static internal List<string> GetDatabaseGuids(bool visibleOnly, out bool safeMode)
		{					
			List<string> ids = new List<string>();
			Database[] dbs;
			bool shutdown = false;
			safeMode = false;

			// convert to store api
			try
			{
				dbs = csLocalCache.Store.Databases;
			}
			catch (ConfigurationException e)
			{
				// now revert to safe mode
				Trace.WriteLine("warning: GetDatabaseIds - " + e.Message, CATEGORY);
				safeMode = true;
				dbs = csLocalCache.GetSafeStore().Databases;
			}
				
			foreach (Database i in dbs)
			{									
				// When visibleOnly is false, every database is listed whatever its Visible flag.
				if (i.Visible || !visibleOnly)
				{
					// BradaTro3 entries go to the front and any other entry to the back. If a BradaTro3
					// entry was seen, the whole list is reversed at the end. Example: A, M
					// (BradaTro3), B builds [M, A, B], which becomes [B, A, M]. With no BradaTro3 entry,
					// A, B stays [A, B]. Callers get BradaTro3 databases last, and the other databases
					// keep their order only when no BradaTro3 entry exists.
					if (i.DatabaseType == DatabaseType.BradaTro3)
					{
						ids.Insert(0, i.Guid);
						shutdown = true;
					}
					else
						ids.Add(i.Guid);
				}
			}

			if(shutdown) 
				ids.Reverse();

			return ids;
		}

		static internal List<string> GetAuditDatabaseGuids(out bool safeMode)
		{
			List<string> ids = new List<string>();
			safeMode = false;
			AuditDatabase[] dbs;
			// convert to store api
			try
			{
				dbs = csLocalCache.Auditing.Databases;
			}
			catch (ConfigurationException e)
			{
				// now revert to safe mode
				Trace.WriteLine("warning: GetAuditDatabaseGuids - " + e.Message, CATEGORY);
				safeMode = true;
				dbs = csLocalCache.GetSafeAuditing().Databases;
			}

			foreach (AuditDatabase i in dbs)
			{
				ids.Add(i.Guid);
			}

			return ids;
		}
		/// <summary>
		/// Get all store names and ids from CS and converts them into a list.
		/// </summary>
		/// <returns>A list with the store names and ids.</returns>
		static internal List<string> GetDatabaseGuids(out bool safeMode)
		{
			return GetDatabaseGuids(false, out safeMode);
		}

		static internal List<string> GetDatabaseGuids()
		{
			bool safeMode;
			return GetDatabaseGuids(false, out safeMode);
		}

		/// <summary>
		/// Function to retrieve non-BradaTro3 databases.
		/// </summary>
		/// <returns>A list with the database ids.</returns>
		static internal List<string> GetNonBradaTro3DatabaseGuids()
		{
			List<string> ids = new List<string>();
			
			Database[] dbs;
			// convert to store api
			try
			{
				dbs = csLocalCache.Store.Databases;
			}
			catch (ConfigurationException e)
			{
				// now revert to safe mode
				Trace.WriteLine("warning: GetNonBradaTro3DatabaseGuids - " + e.Message, CATEGORY);
				// This method uses the fallback but cannot report it, so callers cannot tell
				// whether they got live or cached data. The same holds for GetActiveDatabase,
				// IsReadOnly and IsBradaTro3.
				dbs = csLocalCache.GetSafeStore().Databases;
			}

			foreach (Database i in dbs)
			{
				if (i.DatabaseType != DatabaseType.BradaTro3)
					ids.Add(i.Guid);
			}

			return ids;
		}

		/// <summary>
		/// Gets the active database guid
		/// </summary>
		/// <param name="msgType">message type</param>
		/// <returns>database guid string</returns>
		static internal string GetActiveDatabase(MessageType msgType)
		{
			// The first entry matching msgType wins, so later duplicates for the same type are
			// ignored.
			ActiveDatabase[] activeDbs = new ActiveDatabase[0];

			// convert to store api
			try
			{
				activeDbs = csLocalCache.Store.ActiveDatabases;
			}
			catch (ConfigurationException e)
			{
				// now revert to safe mode
				Trace.WriteLine("warning: GetActiveDatabase - " + e.Message, CATEGORY);
				activeDbs = csLocalCache.GetSafeStore().ActiveDatabases;
			}

			foreach (ActiveDatabase i in activeDbs)
			{
				if (i.MessageType == msgType)
					return i.DatabaseGuid;
			}

			// An empty string means no database is active for this message type. Callers must
			// check for it, because no exception is thrown.
			return string.Empty;
		}

		/// <summary>
		/// Checks if I&UM polling is enabled
		/// </summary>
		/// <returns>if polling is enabled</returns>
		static internal bool IsUmPollingEnabled()
		{			
			CSUMPolling csUMPolling = null;
			try
			{
				 csUMPolling = csLocalCache.UMPolling;
			}
			catch (ConfigurationException e)
			{
				csUMPolling = csLocalCache.GetSafeUMPolling();
				Trace.WriteLine("warning: GetCSUMPolling - failed to connect with CS - " + e.Message, CATEGORY);
			}			
			
			// A missing polling section, live or cached, counts as disabled.
			return (csUMPolling != null ? csUMPolling.Enabled : false);
		}


		/// <summary>
		/// Checks if a database is set to read-only
		/// </summary>
		/// <returns>if set to read-only</returns>
		static internal bool IsReadOnly(string storeGuid)
		{
			bool readOnly = false;
			Database[] dbs;
			// convert to store api
			try
			{
				dbs = csLocalCache.Store.Databases;
			}
			catch (ConfigurationException e)
			{
				// now revert to safe mode
				Trace.WriteLine("warning: IsReadOnly - " + e.Message, CATEGORY);
				dbs = csLocalCache.GetSafeStore().Databases;
			}

			foreach (Database i in dbs)
			{
				// The GUID comparison ignores case. An unknown GUID falls through and reports
				// false, the same as a writable database.
				if (string.Compare(storeGuid, i.Guid, true) == 0)
				{
					readOnly = i.ReadOnly;
					break;
				}
			}
			return readOnly;
		}

		/// <summary>
		/// Checks if a database is BradaTro3 or not
		/// </summary>
		/// <returns>true is database is a BradaTro3 database</returns>
		static internal bool IsBradaTro3(string storeGuid)
		{
			bool v3 = false;
			Database[] dbs;
			// convert to store api
			try
			{
				dbs = csLocalCache.Store.Databases;
			}
			catch (ConfigurationException e)
			{
				// now revert to safe mode
				Trace.WriteLine("warning: IsBradaTro3 - " + e.Message, CATEGORY);
				dbs = csLocalCache.GetSafeStore().Databases;
			}

			foreach (Database i in dbs)
			{
				// The comparison ignores case, and an unknown GUID reports false, so it cannot be
				// told apart from a non-BradaTro3 database.
				if (string.Compare(storeGuid, i.Guid, true) == 0)
				{
					v3 = (i.DatabaseType == DatabaseType.BradaTro3);
					break;
				}
			}
			return v3;
		}

		/// <summary>
		/// Returns true when the cached safe copy was used because the configuration service threw
		/// ConfigurationException. The other GetCS methods below follow the same rule.
		/// </summary>
		static internal bool GetCSDatabases(out CSDatabases csDatabases)
		{
			bool safeMode = false;
            csDatabases = null;
            try
            {
                csDatabases = csLocalCache.Store;
            }
            catch (ConfigurationException e)
            {
                csDatabases = csLocalCache.GetSafeStore();
                safeMode = true;
                Trace.WriteLine("warning: GetCSDatabases - failed to connect with CS - " + e.Message, CATEGORY);
            }            

			return safeMode;

		}

        static internal bool GetCSAuditDatabases(out CSAuditing csAuditing)
        {
            bool safeMode = false;
            csAuditing = null;
            try
            {
                csAuditing = csLocalCache.Auditing;
            }
            catch (ConfigurationException e)
            {
                csAuditing = csLocalCache.GetSafeAuditing();
                safeMode = true;
                Trace.WriteLine("warning: GetCSAuditDatabases - failed to connect with CS - " + e.Message, CATEGORY);
            }

            return safeMode;

        }

        static internal bool GetCSRetention(out CSRetention csRetention)
        {
            bool safeMode = false;
            csRetention = null;
            try
            {
                csRetention = csLocalCache.Retention;
            }
            catch (ConfigurationException e)
            {
                csRetention = csLocalCache.GetSafeRetention();
                safeMode = true;
                Trace.WriteLine("warning: GetCSRetention - failed to connect with CS - " + e.Message, CATEGORY);
            }

            return safeMode;

        }

        static internal bool GetCSCategory(out CSCategory csCategory)
        {
            bool safeMode = false;
            csCategory = null;
            try
            {
                csCategory = csLocalCache.Category;
            }
            catch (ConfigurationException e)
            {
                csCategory = csLocalCache.GetSafeCategory();
                safeMode = true;
                Trace.WriteLine("warning: GetCSCategory - failed to connect with CS - " + e.Message, CATEGORY);
            }

            return safeMode;

        }
	}
   #endregion
}
