/*
 * Edits an in-memory pool of databases and indexes, and wraps the site's cached configuration
 * sections behind properties. DbManagementHelper works on a CSDbPool it is given. Databases are
 * kept in ascending Priority order by PoolDatabaseComparer, which every GetPoolDatabases call
 * re-applies, and the lookup, update, delete and move methods all work on that sorted view.
 * Indexes keep their stored order and are looked up by DatabaseId. CSHelper loads a CSLocalCache
 * through CacheHelper, or creates and caches one. Each of its section properties reads or writes
 * that object inside an AdaCallContext and falls back to safe defaults on configuration errors.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

/// <summary>
/// Operational object that handles database management operations
/// </summary>
[Serializable]
[XmlRootAttribute(ElementName = "DbManagementSettings", Namespace = "http://www.landetro.com/bradatro", IsNullable = false)]
public class DbManagementHelper
{
    /// <summary>
    /// Setting for Database Management
    /// </summary>
    private BradaTro.CS.CSDbPool csPoolDatabases;

    /// <summary>
    /// Setting for Database Management
    /// </summary>
    public BradaTro.CS.CSDbPool DbManagement
    {
        // Plain access to the pool. This is the only public read/write member, so it is all that
        // SaveXml writes and LoadXml restores.
        get { return csPoolDatabases; }
        set { csPoolDatabases = value; }
    }

    /// <summary>
    /// Databases inside Settings for Database Management
    /// </summary>
    /// <remarks>
    /// CSDbPool.Databases 
    /// </remarks>
    private BradaTro.CS.PoolDatabase[] PoolDatabases
    {
        // Returns null for a missing pool, a missing array or an empty array, so callers only need
        // to test for null. Sort relies on this getter: it sorts what is returned and writes it
        // back through the setter.
        get
        {
            if ((csPoolDatabases == null) || (csPoolDatabases.Databases == null) || (csPoolDatabases.Databases.Length == 0))
            {
                return null;
            }
            else
            {
                return csPoolDatabases.Databases;
            }
        }
        // Writes are dropped when there is no pool. A null or empty array can still be replaced.
        set
        {
            // Assigning null is allowed. It clears the databases, and the getter then returns
            // null.
            if (csPoolDatabases == null)
            {
                return;
            }
            else
            {
                csPoolDatabases.Databases = value;
            }
        }
    }

    /// <summary>
    /// Indexes inside Settings for Database Management
    /// </summary>
    private BradaTro.CS.IndexData[] Indexes
    {
        // Follows the same null rule as PoolDatabases. An empty array reads as null, which
        // GetIndexes turns into an empty list.
        get
        {
            if ((csPoolDatabases == null) || (csPoolDatabases.Indexes == null) || (csPoolDatabases.Indexes.Length == 0))
            {
                return null;
            }
            else
            {
                return csPoolDatabases.Indexes;
            }
        }
        // Writes are dropped when there is no pool.
        set
        {
            if (csPoolDatabases == null)
            {
                return;
            }
            else
            {
                csPoolDatabases.Indexes = value;
            }
        }
    }

    /// <summary>
    /// Empty constructor
    /// </summary>
    public DbManagementHelper()
    {
        //empty constructor
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public DbManagementHelper(BradaTro.CS.CSDbPool pool)
    {
        // Stores the given pool. With a null pool, reads return empty results, FindByGuid and
        // FindIndexByGuid return -1, and every edit method changes nothing.
        csPoolDatabases = pool;
    }

    /// <summary>
    /// Refreshes ordering numbering of DB
    /// </summary>
    private void Sort()
    {
        // Callers must check PoolDatabases for null first, because Array.Sort throws
        // ArgumentNullException on a null array. Array.Sort is not stable, so databases that share
        // a Priority may swap places between calls.
        BradaTro.CS.PoolDatabase[] pooldbs = this.PoolDatabases;
        Array.Sort<BradaTro.CS.PoolDatabase>(pooldbs, new PoolDatabaseComparer());
        this.PoolDatabases = pooldbs;
    }

    /// <summary>
    /// Returns all pool databases within the configuration
    /// </summary>
    /// <returns>List of pool database</returns>
    public List<BradaTro.CS.PoolDatabase> GetPoolDatabases()
    {
        // Starts empty, so a missing or empty pool yields an empty list rather than null.
        List<BradaTro.CS.PoolDatabase> result = new List<BradaTro.CS.PoolDatabase>();
        if (this.PoolDatabases != null)
        {
            // Sorting here changes the stored settings as a side effect. Every caller of
            // GetPoolDatabases, FindByGuid included, reorders the pool's array by Priority.
            Sort();

            // The list is a new container built from the just-sorted array. Adding or removing
            // list items changes the settings only once the array is written back.
            result = new List<BradaTro.CS.PoolDatabase>(this.csPoolDatabases.Databases);
        }

        return result;
    }

    /// <summary>
    /// Updates or inserts pool database within current settings
    /// </summary>
    /// <param name="newPoolDatabase"></param>
    public void UpdatePoolDatabase(BradaTro.CS.PoolDatabase newPoolDatabase)
    {
        // Priority is read as a 1-based position in the sorted list, and the Guid plays no part in
        // choosing. With three databases, a Priority of 2 replaces the element at index 1, while a
        // Priority of 4 or more appends the new entry.
        List<BradaTro.CS.PoolDatabase> pooldbs = GetPoolDatabases(); //get current list

        // Priority must be at least 1. A Priority of 0 gives index -1, which the List indexer
        // rejects with ArgumentOutOfRangeException.
        if (newPoolDatabase.Priority <= pooldbs.Count)//if new priority is less or equal to existing it's an edit operation
        {
            pooldbs[newPoolDatabase.Priority - 1] = newPoolDatabase;//overwrite record
        }
        else
        {
            // Appended entries keep their own Priority and nothing is renumbered. Adding Priority
            // 7 to priorities 1, 2, 3 sorts it last and leaves the numbers 1, 2, 3, 7.
            pooldbs.Add(newPoolDatabase); //record is new so add to list
        }

        //reorder the items
        pooldbs.Sort(new PoolDatabaseComparer());

        //replace in settings database records
        this.PoolDatabases = pooldbs.ToArray();
    }

    /// <summary>
    /// Deletes pool database within current settings
    /// </summary>
    /// <param name="guid">Unique pool database id</param>
    public void DeletePoolDatabase(string guid)
    {
        // FindByGuid fetches and sorts the list again, so indexFound is a position in the same
        // priority order as pooldbs. An unknown Guid gives -1 and leaves the settings untouched.
        List<BradaTro.CS.PoolDatabase> pooldbs = GetPoolDatabases(); //get current list
        int indexFound = FindByGuid(guid); //find existing item  by guid

        if (indexFound != -1)
        {
            pooldbs.RemoveAt(indexFound);//remove item from  list

            // reorder the items below the removed item
            for (int i = 0; i < pooldbs.Count; i++)
            {
                // Renumbering assumes Priority equals position plus one. Example: with priorities
                // 1, 2, 3, deleting index 0 (Priority 1) leaves 2 and 3. Both are greater than 1,
                // so they become 1 and 2.
                if (pooldbs[i].Priority > (indexFound + 1))
                {
                    pooldbs[i].Priority--;
                }
            }

            //order list items
            pooldbs.Sort(new PoolDatabaseComparer());

            //replace with new list
            this.PoolDatabases = pooldbs.ToArray();
        }
    }

    /// <summary>
    /// Searchs pool database within current list by unique id
    /// </summary>
    /// <param name="guid">Unique pool database id</param>
    /// <returns>Index in current list</returns>
    public int FindByGuid(string guid)
    {
        // Compares Guid strings ignoring case under the invariant culture. It returns the first
        // match's position in priority order, or -1 when nothing matches or there are no
        // databases.
        List<BradaTro.CS.PoolDatabase> pooldbs = GetPoolDatabases(); //get current list
        for (int i = 0; i < pooldbs.Count; i++)
        {
            if (pooldbs[i].Guid.Equals(guid,StringComparison.InvariantCultureIgnoreCase))
                return i;
        }
        return -1;
    }

    /// <summary>
    /// Moves pool database display order up within current settings
    /// </summary>
    /// <param name="guid">Unique pool database id</param>
    public void MoveDbUp(string guid)
    {
        // Returns when the pool is missing or empty, which also keeps Sort from receiving a null
        // array.
        if (this.PoolDatabases == null)
            return;

        //order for presentation
        Sort();

        // The loop starts at 1 because the first database cannot move up. Moving swaps Priority
        // values with the neighbour above rather than swapping array slots. Example: with
        // priorities 1, 2, 3 and the Guid at index 2, index 1 becomes 3 and index 2 becomes 2. The
        // array is only reordered at the next Sort, such as the next GetPoolDatabases call. An
        // unknown Guid, or one already first, changes nothing.
        for (int i = 1; i < this.PoolDatabases.Length; i++)
            if (this.PoolDatabases[i].Guid.Equals(guid,StringComparison.InvariantCultureIgnoreCase))
            {
                this.PoolDatabases[i - 1].Priority = this.PoolDatabases[i - 1].Priority + 1;
                this.PoolDatabases[i].Priority = this.PoolDatabases[i].Priority - 1;

                return;
            }
    }

    /// <summary>
    /// Moves pool database display order down within current settings
    /// </summary>
    /// <param name="guid">Unique pool database id</param>
    public void MoveDbDown(string guid)
    {
        if (this.PoolDatabases == null)
            return;

        //order for presentration
        Sort();

        // Mirrors MoveDbUp: the matched database gains 1 and the one below it loses 1. Priorities
        // 1, 2, 3 with the Guid at index 0 become 2, 1, 3 until the next Sort.
        for (int i = 0; i < this.PoolDatabases.Length - 1; i++)// - 1 -> last element can not go down
            if (this.PoolDatabases[i].Guid.Equals(guid,StringComparison.InvariantCultureIgnoreCase))
            {
                this.PoolDatabases[i].Priority = this.PoolDatabases[i].Priority + 1;
                this.PoolDatabases[i + 1].Priority = this.PoolDatabases[i + 1].Priority - 1;

                return;
            }
    
    }

    /// <summary>
    /// Returns all Index within the configuration
    /// </summary>
    /// <returns>List of Indexs</returns>
    public List<BradaTro.CS.IndexData> GetIndexes()
    {
        // Unlike GetPoolDatabases, this does not sort. The list keeps the stored order, so
        // positions from FindIndexByGuid match it.
        List<BradaTro.CS.IndexData> result = new List<BradaTro.CS.IndexData>();

        if (this.Indexes != null)
        {
            result = new List<BradaTro.CS.IndexData>(this.csPoolDatabases.Indexes);
        }

        return result;
    }

    /// <summary>
    /// Updates or inserts pool index within current settings
    /// </summary>
    /// <param name="newIndexData"></param>
    /// <param name="oldIndexGuid">Old Index Guid for selection</param>
    public void UpdateIndex(BradaTro.CS.IndexData newIndexData, string oldIndexGuid)
    {
        // oldIndexGuid is matched against DatabaseId. A null or unknown value appends newIndexData
        // instead of replacing an entry. When there is no pool, the write is dropped by the
        // Indexes setter.
        List<BradaTro.CS.IndexData> idxs = GetIndexes(); //get current list

        int indexFound = FindIndexByGuid(oldIndexGuid); //find existing item  by guid

        if (indexFound != -1)
        {
            // Replaces the entry in place even when newIndexData carries a different DatabaseId,
            // so an index can be re-keyed while keeping its position.
            idxs[indexFound] = newIndexData;//overwrite record
        }
        else
        {
            idxs.Add(newIndexData); //record is new so add to list
        }

        //replace in settings database records
        this.Indexes = idxs.ToArray();
    }

    /// <summary>
    /// Deletes twin index within current settings
    /// </summary>
    /// <param name="guid">Unique index id</param>
    public void DeleteIndex(string guid)
    {
        List<BradaTro.CS.IndexData> idxs = GetIndexes(); //get current list

        // Removes only the first entry whose DatabaseId matches. Later entries with the same id
        // stay.
        int indexFound = FindIndexByGuid(guid); //find existing item  by guid

        if (indexFound != -1)
        {
            idxs.RemoveAt(indexFound);//remove item from  list

            //replace with new list
            this.Indexes = idxs.ToArray();
        }
    }

    /// <summary>
    /// Searchs pool database within current list by unique id
    /// </summary>
    /// <param name="guid">Unique pool database id</param>
    /// <returns>Index in current list</returns>
    public int FindIndexByGuid(string guid)
    {
        // Matches on DatabaseId, ignoring case under the invariant culture, and returns the first
        // position or -1.
        List<BradaTro.CS.IndexData> idxs = GetIndexes(); //get current list

        for (int i = 0; i < idxs.Count; i++)
        {
            if (idxs[i].DatabaseId.Equals(guid,StringComparison.InvariantCultureIgnoreCase))
                return i;
        }
        return -1;
    }

    /// <summary>
    /// Static helper function to save a DbManagementHelper object to XML
    /// </summary>
    ///<remarks>No appropiated for xml serialization, only testing purposes</remarks>
    /// <param name="source">Settings to serialize to XML string</param>
    /// <returns>Returns an XML representation of the setting</returns>
    public static string SaveXml(DbManagementHelper source)
    {
        // XmlSerializer writes only public read/write members, so the output holds the
        // DbManagement pool under a DbManagementSettings root element. The private PoolDatabases
        // and Indexes properties add nothing of their own.
        string result;

        XmlSerializer aSerializer = new XmlSerializer(typeof(DbManagementHelper));

        StringWriter sw = null;

        try
        {
            sw = new StringWriter();
            // Writing to a StringWriter makes the XML declaration state utf-16.
            aSerializer.Serialize(sw, source);  // XmlException, SecurityException
            result = sw.ToString();
        }
        finally
        {
            if (sw != null)
                sw.Close();
        }

        return result;
    }

    /// <summary>
    /// Static helper function to load a DbManagementHelper object from XML
    /// </summary>
    ///<remarks>No appropiated for xml serialization, only testing purposes</remarks>
    /// <param name="source">Settings to serialize from XML string</param>
    /// <returns>Returns a DbManagementHelper</returns>
    public static DbManagementHelper LoadXml(string source)
    {
        // The root element name and namespace must match the XmlRoot attribute on this class, or
        // deserialization fails. Any error reaches the caller, and the StringReader is closed in
        // finally either way.
        DbManagementHelper result;

        // Let's get back the setting
        XmlSerializer aSerializer = new XmlSerializer(typeof(DbManagementHelper));

        StringReader sr = null;

        try
        {
            sr = new StringReader(source);
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            // With DTDs prohibited and no resolver, input containing a DOCTYPE fails to load and
            // no external resources are fetched.
            readerSettings.DtdProcessing = DtdProcessing.Prohibit;
            readerSettings.XmlResolver = null;
            using (XmlReader xr = XmlReader.Create(sr, readerSettings))
            {
                result = (DbManagementHelper)aSerializer.Deserialize(xr);
            }
        }
        finally
        {
            if (sr != null)
                sr.Close();
        }

        return result;
    }


}

/// <summary>
/// Sorting Helper for PoolDatabase[]
/// </summary>
public class PoolDatabaseComparer : IComparer<BradaTro.CS.PoolDatabase>
{
    #region IComparer<PoolDatabase> Members

    /// <summary>
    /// Orders by ascending Priority. The &lt;= branch is reached only for unequal values, so it
    /// behaves as &lt;. Both arguments must be non-null, since Priority is read directly.
    /// </summary>
    public int Compare(BradaTro.CS.PoolDatabase x, BradaTro.CS.PoolDatabase y)
    {
        if (x.Priority == y.Priority)
            return 0;
        else if (x.Priority <= y.Priority)
            return -1;
        else
            return 1;
    }

    #endregion
}


/// <summary>
/// Site's settings serializer object, that will handle settings during whole website execution.
/// </summary>
public class CSHelper : IDisposable
{
    //properties
    private const string _cat = "WebCS";  //category
    private System.Web.HttpContext context;//context
    /// <summary>
    /// Set by any section getter that hits a ConfigurationException and never cleared in this
    /// class. From then on, every setter on this instance skips its write.
    /// </summary>
    private bool safeMode;//safemode flag
    /// <summary>
    /// The settings object obtained from CacheHelper. Every section property reads and writes it.
    /// </summary>
    private BradaTro.CS.CSLocalCache _settings;

    /// <summary>
    /// Constructor:
    /// Create a config holder. Tryes to retrieve any cached config from settings.
    /// If no cached config exists, creates a new one and caches it.
    /// </summary>
    /// <param name="context"></param>
    public CSHelper(System.Web.HttpContext context)
    {
        // Builds a CacheHelper with an empty second argument. When that holds no configuration, a
        // fresh CSLocalCache is created and saved back through the same helper.
        this.context = context;

        //assign settings
        CacheHelper cache = new CacheHelper(context,"");
        _settings = cache.LoadConfiguration();

        if (_settings == null)
        {
            _settings = new BradaTro.CS.CSLocalCache();
            cache.SaveConfiguration(_settings);
            System.Diagnostics.Trace.WriteLine("Holder created and saved to cache", _cat);
        }
        else
        {
            System.Diagnostics.Trace.WriteLine("Holder loaded from Cache", _cat);
        }

    }

    /// <summary>
    /// Is in safe mode, only default settings
    /// </summary>
    public bool IsSafeMode
    {
        // Starts false and turns true only after one of the section getters has fallen back to its
        // safe default.
        get
        {
            return safeMode;
        }
    }

	/// <summary>
	/// Every section property in this class follows this pattern. The getter enters an
	/// AdaCallContext and reads the section. On a ConfigurationException it logs a warning,
	/// switches the instance to safe mode and returns the matching GetSafe default instead of
	/// throwing. Any other exception is logged and rethrown. The context is disposed in finally on
	/// every path.
	/// </summary>
	public BradaTro.CS.CSArchiving Archiving
	{
		get
		{
            BradaTro.CS.CSArchiving result;
            // Enter runs before the try, so if it throws there is nothing to dispose and no trace
            // is written.
            BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(false);
			try
			{
                result = _settings.Archiving;
			}
            catch (BradaTro.Exceptions.ConfigurationException ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: Getting settings in safe mode. " + ex.Message, _cat);
                // Turning on safeMode here affects every setter of this instance, not just
                // Archiving.
                safeMode = true;
                result = _settings.GetSafeArchiving();
            }
			catch(Exception ex)
			{
                System.Diagnostics.Trace.WriteLine("Error: get settings failed. " + ex.Message, _cat);
				// A bare throw keeps the original stack trace for the caller.
				throw;
			}
            finally
            {
                if (ctx != null)
                    ctx.Dispose();

            }

            return result; 
		}
		set
		{
            BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(false);
            try
			{
                // In safe mode the assignment is skipped silently, with no exception and no trace.
                // The caller cannot tell from the call that the value was not stored.
                if (!safeMode)
                    _settings.Archiving = value;
			}
			catch(Exception ex)
			{
                System.Diagnostics.Trace.WriteLine("Error: set settings failed. " + ex.Message, _cat);
				throw;
			}
            finally
            {
                if (ctx != null)
                    ctx.Dispose();

            }

		}
	}

	/// <summary>
	/// Same read, fallback and write rules as Archiving, applied to the Category section and
	/// GetSafeCategory.
	/// </summary>
	public BradaTro.CS.CSCategory Category
	{
		get
		{
            BradaTro.CS.CSCategory result;
            BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(false);
            try
			{
                result = _settings.Category;
			}
            catch (BradaTro.Exceptions.ConfigurationException ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: Getting settings in safe mode. " + ex.Message, _cat);
                safeMode = true;
                result = _settings.GetSafeCategory();
            }
			catch(Exception ex)
			{
                System.Diagnostics.Trace.WriteLine("Error: get settings failed. " + ex.Message, _cat);
				throw;
			}
            finally
            {
                if (ctx != null)
                    ctx.Dispose();

            }
            
            return result;
		}
		set
		{
            BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(false);
            try
			{
                if (!safeMode)
                    _settings.Category = value;
			}
			catch(Exception ex)
			{
                System.Diagnostics.Trace.WriteLine("Error: set settings failed. " + ex.Message, _cat);
				throw;
			}
            finally
            {
                if (ctx != null)
                    ctx.Dispose();

            }

		}
	}

	/// <summary>
	/// Same rules as Archiving, applied to DataSources and GetSafeDataSources.
	/// </summary>
	public BradaTro.CS.CSDataSources DataSources
	{
		get
		{
            BradaTro.CS.CSDataSources result;
            BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(false);
            try
			{
                result = _settings.DataSources;
			}
            catch (BradaTro.Exceptions.ConfigurationException ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: Getting settings in safe mode. " + ex.Message, _cat);
                safeMode = true;
                result = _settings.GetSafeDataSources();
            }
			catch(Exception ex)
			{
                System.Diagnostics.Trace.WriteLine("Error: get settings failed. " + ex.Message, _cat);
				throw;
			}
            finally
            {
                if (ctx != null)
                    ctx.Dispose();

            }

            return result; 
		}
		set
		{
            BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(false);
            try
			{
                if (!safeMode)
                    _settings.DataSources = value;
			}
			catch(Exception ex)
			{
                System.Diagnostics.Trace.WriteLine("Error: set settings failed. " + ex.Message, _cat);
				throw;
			}
            finally
            {
                if (ctx != null)
                    ctx.Dispose();

            }

		}
	}

	/// <summary>
	/// Same rules as Archiving, applied to Licensing and GetSafeLicensing.
	/// </summary>
	public BradaTro.CS.CSLicensing Licensing
	{
		get
		{
            BradaTro.CS.CSLicensing result;
            BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(false);
            try
			{
                result = _settings.Licensing;
			}
            catch (BradaTro.Exceptions.ConfigurationException ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: Getting settings in safe mode. " + ex.Message, _cat);
                safeMode = true;
                result = _settings.GetSafeLicensing();
            }
			catch(Exception ex)
			{
                System.Diagnostics.Trace.WriteLine("Error: get settings failed. " + ex.Message, _cat);
				throw;
			}
            finally
            {
                if (ctx != null)
                    ctx.Dispose();

            }

            return result; 
		}
		set
		{
            BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(false);
            try
			{
                if (!safeMode)
                    _settings.Licensing = value;
			}
			catch(Exception ex)
			{
                System.Diagnostics.Trace.WriteLine("Error: set settings failed. " + ex.Message, _cat);
				throw;
			}
            finally
            {
                if (ctx != null)
                    ctx.Dispose();

            }

		}
	}

	/// <summary>
	/// Same rules as Archiving, applied to Other and GetSafeOther.
	/// </summary>
	public BradaTro.CS.CSOther Other
	{
		get
		{
            BradaTro.CS.CSOther result;
            BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(false);
            try
			{
                result = _settings.Other;
			}
            catch (BradaTro.Exceptions.ConfigurationException ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: Getting settings in safe mode. " + ex.Message, _cat);
                safeMode = true;
                result = _settings.GetSafeOther();
            }
			catch(Exception ex)
			{
                System.Diagnostics.Trace.WriteLine("Error: get settings failed. " + ex.Message, _cat);
				throw;
			}
            finally
            {
                if (ctx != null)
                    ctx.Dispose();

            }

            return result; 
		}
		set
		{
            BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(false);
            try
			{
                if (!safeMode)
                    _settings.Other = value;
			}
			catch(Exception ex)
			{
                System.Diagnostics.Trace.WriteLine("Error: set settings failed. " + ex.Message, _cat);
				throw;
			}
            finally
            {
                if (ctx != null)
                    ctx.Dispose();

            }

		}
	}

	/// <summary>
	/// Same rules as Archiving, applied to Retention and GetSafeRetention.
	/// </summary>
	public BradaTro.CS.CSRetention Retention
	{
		get
		{
            BradaTro.CS.CSRetention result;
            BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(false);
            try
			{
                result = _settings.Retention;
			}
            catch (BradaTro.Exceptions.ConfigurationException ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: Getting settings in safe mode. " + ex.Message, _cat);
                safeMode = true;
                result = _settings.GetSafeRetention();
            }
			catch(Exception ex)
			{
                System.Diagnostics.Trace.WriteLine("Error: get settings failed. " + ex.Message, _cat);
				throw;
			}
            finally
            {
                if (ctx != null)
                    ctx.Dispose();

            }

            return result; 
		}
		set
		{
            BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(false);
            try
			{
                if (!safeMode)
                    _settings.Retention = value;
			}
			catch(Exception ex)
			{
                System.Diagnostics.Trace.WriteLine("Error: set settings failed. " + ex.Message, _cat);
				throw;
			}
            finally
            {
                if (ctx != null)
                    ctx.Dispose();

            }

		}
	}

	/// <summary>
	/// Same rules as Archiving, applied to Search and GetSafeSearch.
	/// </summary>
	public BradaTro.CS.CSSearch Search
	{
		get
		{
            BradaTro.CS.CSSearch result;
            BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(false);
            try
			{
                result = _settings.Search;
			}
            catch (BradaTro.Exceptions.ConfigurationException ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: Getting settings in safe mode. " + ex.Message, _cat);
                safeMode = true;
                result = _settings.GetSafeSearch();
            }
			catch(Exception ex)
			{
                System.Diagnostics.Trace.WriteLine("Error: get settings failed. " + ex.Message, _cat);
				throw;
			}
            finally
            {
                if (ctx != null)
                    ctx.Dispose();

            }

            return result; 
		}
		set
		{
            BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(false);
            try
			{
                if (!safeMode)
                    _settings.Search = value;
			}
			catch(Exception ex)
			{
                System.Diagnostics.Trace.WriteLine("Error: set settings failed. " + ex.Message, _cat);
				throw;
			}
            finally
            {
                if (ctx != null)
                    ctx.Dispose();

            }

		}
	}

	/// <summary>
	/// Same rules as Archiving, applied to Security and GetSafeSecurity.
	/// </summary>
	public BradaTro.CS.CSSecurity Security
	{
		get
		{
            BradaTro.CS.CSSecurity result;
            BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(false);
            try
			{
                result = _settings.Security;
			}
            catch (BradaTro.Exceptions.ConfigurationException ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: Getting settings in safe mode. " + ex.Message, _cat);
                safeMode = true;
                result = _settings.GetSafeSecurity();
            }
			catch(Exception ex)
			{
                System.Diagnostics.Trace.WriteLine("Error: get settings failed. " + ex.Message, _cat);
				throw;
			}
            finally
            {
                if (ctx != null)
                    ctx.Dispose();

            }

            return result; 
		}
		set
		{
            BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(false);
            try
			{
                if (!safeMode)
                    _settings.Security = value;
			}
			catch(Exception ex)
			{
                System.Diagnostics.Trace.WriteLine("Error: set settings failed. " + ex.Message, _cat);
				throw;
			}
            finally
            {
                if (ctx != null)
                    ctx.Dispose();

            }

		}
	}

	/// <summary>
	/// Same rules as Archiving, applied to Store and GetSafeStore.
	/// </summary>
	public BradaTro.CS.CSDatabases Store
	{
		get
		{
            BradaTro.CS.CSDatabases result;
            BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(false);
            try
			{
                result = _settings.Store;
			}
            catch (BradaTro.Exceptions.ConfigurationException ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: Getting settings in safe mode. " + ex.Message, _cat);
                safeMode = true;
                result = _settings.GetSafeStore();
            }
			catch(Exception ex)
			{
                System.Diagnostics.Trace.WriteLine("Error: get settings failed. " + ex.Message, _cat);
				throw;
			}
            finally
            {
                if (ctx != null)
                    ctx.Dispose();

            }

            return result; 
		}
		set
		{
            BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(false);
            try
			{
                if (!safeMode)
                    _settings.Store = value;
			}
			catch(Exception ex)
			{
                System.Diagnostics.Trace.WriteLine("Error: set settings failed. " + ex.Message, _cat);
				throw;
			}
            finally
            {
                if (ctx != null)
                    ctx.Dispose();

            }
		}
	}

    /// <summary>
    /// Data Base Management configuration
    /// </summary>
    public BradaTro.CS.CSDbPool DbManagement
    {
        // Backed by the PoolConnections section, with GetSafePool as the safe fallback. The
        // returned CSDbPool is the type a DbManagementHelper is constructed with.
        get
        {
            BradaTro.CS.CSDbPool result;
            BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(false);
            try
            {
                result = _settings.PoolConnections;
            }
            catch (BradaTro.Exceptions.ConfigurationException ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: Getting settings in safe mode. " + ex.Message, _cat);
                safeMode = true;
                result = _settings.GetSafePool();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: get settings failed. " + ex.Message, _cat);
                throw;
            }
            finally
            {
                if (ctx != null)
                    ctx.Dispose();

            }

            return result;
        }
        set
        {
            BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(false);
            try
            {
                if (!safeMode)
                    _settings.PoolConnections = value;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: set settings failed. " + ex.Message, _cat);
                throw;
            }
            finally
            {
                if (ctx != null)
                    ctx.Dispose();

            }
        }
    }


    /// <summary>
    /// Same rules as Archiving, applied to Auditing and GetSafeAuditing.
    /// </summary>
    public BradaTro.CS.CSAuditing Auditing
    {
        get
        {
            BradaTro.CS.CSAuditing result;
            BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(false);
            try
            {
                result = _settings.Auditing;
            }
            catch (BradaTro.Exceptions.ConfigurationException ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: Getting settings in safe mode. " + ex.Message, _cat);
                safeMode = true;
                result = _settings.GetSafeAuditing();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: get settings failed. " + ex.Message, _cat);
                throw;
            }
            finally
            {
                if (ctx != null)
                    ctx.Dispose();

            }

            return result;
        }
        set
        {
            BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(false);
            try
            {
                if (!safeMode)
                    _settings.Auditing = value;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: set settings failed. " + ex.Message, _cat);
                throw;
            }
            finally
            {
                if (ctx != null)
                    ctx.Dispose();

            }

        }
    }

    /// <summary>
    /// Reads and writes the UMPolling section and falls back to GetSafeUMPolling, under the
    /// property name UMPooling.
    /// </summary>
    public BradaTro.CS.CSUMPolling UMPooling
    {
        get
        {
            BradaTro.CS.CSUMPolling result;
            BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(false);
            try
            {
                result = _settings.UMPolling;
            }
            catch (BradaTro.Exceptions.ConfigurationException ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: Getting settings in safe mode. " + ex.Message, _cat);
                safeMode = true;
                result = _settings.GetSafeUMPolling();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: get settings failed. " + ex.Message, _cat);
                throw;
            }
            finally
            {
                if (ctx != null)
                    ctx.Dispose();

            }
            
            return result;
        }
        set
        {
            BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(false);
            try
            {
                if (!safeMode)
                    _settings.UMPolling = value;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: set settings failed. " + ex.Message, _cat);
                throw;
            }
            finally
            {
                if (ctx != null)
                    ctx.Dispose();

            }

        }
    }


    /// <summary>
    /// Releases nothing: the settings stay in the cache, and each AdaCallContext is already
    /// disposed inside the property that opened it.
    /// </summary>
    public void Dispose()
    {
    }

}
