/*
 * Provides the shared base for metadata engines: it works out which users' data a caller may see,
 * hands that set to a derived engine or to the metadata cache, and manages one shared database
 * connection for derived classes. Both public query methods enter the caller's call context,
 * authenticate, decide full access, build a SearchFilterInfo carrying the resolved user list, and
 * delegate to an abstract lookup that the concrete engine implements. Before any lookup the result
 * is set to match nothing, and GetSearchFilter returns to that state when an exception is raised
 * inside its try. Derived classes must assign DatabaseConnection before using the open, close,
 * command or transaction helpers, and should pair each open with a close so the nesting counter
 * returns to zero.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data.Common;
using System.IO;
using System.Security.Principal;
using System.Threading;

using BradaTro.Ada.Security;
using Dal = Store.Dal;

using System.Configuration;
using System.Security;
using System.Xml.XPath;

namespace Search.Meta.Engine
{
    /// <summary>
    /// Concrete subclasses supply schema creation, data writes and the two backend lookups; this
    /// class owns access resolution and connection bookkeeping.
    /// </summary>
    internal abstract class EngineBase : IEngine, IDisposable
    {
        /// <summary>
        /// Trace category for connection warnings; it is static, so every engine instance shares
        /// it.
        /// </summary>
        protected static string CATEGORY_ERROR = "Meta.Error";

        protected IndexDetails indexDetails;

        /// <summary>
        /// Built from the configured switch named Global; this class never reads it.
        /// </summary>
        protected TraceSwitch globalSwitch;

        protected string CATEGORY_READ = "Search.Meta.BaseEngine";

        /// <summary>
        /// One connection shared by all helpers; it is null until a derived class sets
        /// DatabaseConnection, and the open, close, command and transaction helpers throw
        /// MetaException(DbInitFailed) while it is null.
        /// </summary>
        private DbConnection dbConnection;

        public static readonly int MAX_SUBINDEX = 10;   // Max of subindexes / tables

        protected bool ignoreSubIndexes = false;

        /// <summary>
        /// Only stores configuration; no connection exists until a derived class assigns
        /// DatabaseConnection.
        /// </summary>
        public EngineBase(IndexDetails indexDetails)
        {
            globalSwitch = new TraceSwitch("Global", "All purpose switch");

            // TryParse writes false on failure, so a missing key or a value such as "yes" leaves
            // subindexes in use.
            bool.TryParse(ConfigurationManager.AppSettings["IgnoreSubIndexes"], out ignoreSubIndexes);
            if (ignoreSubIndexes)
            {
                Trace.WriteLine("SubIndexes are set to be ignored.", CATEGORY_READ);
            }

            this.indexDetails = indexDetails;

            this.dbConnection = null;
        }

        #region Abstract methods

        /// <summary>
        /// Each engine implements this to build its schema; nothing in this class calls it.
        /// </summary>
        protected abstract void CreateDatabase();

        /// <summary>
        /// Backend lookup used when the cache is off or does not apply; users arrives already
        /// formatted by Utilities.FormatUsersList, and the filter is filled in place.
        /// </summary>
        internal abstract void GetSearchFilter(string users, SearchQuery searchQuery, bool hasFullAccess, ref SearchFilterInfo sfi);

        /// <summary>
        /// runInFAMode is true only when the caller has full access and named no users.
        /// </summary>
        internal abstract void GetDocId(int messageId, string[] users, bool runInFAMode, ref SearchFilterInfo searchFilterInfo);
        #endregion

        #region IMetaEngine Members

        public string IndexId
        {
            get
            {
                // The store GUID serves as the engine's identifier and also appears in
                // FormatMethodName output.
                return indexDetails.MetaEngineConfiguration.StoreGuid.ToString();
            }
        }

        /// <summary>
        /// Virtual so a derived engine can report a different name in ToString; by default it is
        /// the configured engine type.
        /// </summary>
        protected virtual string EngineName
        {
            get
            {
                return indexDetails.MetaEngineType.ToString();
            }
        }

        public abstract void RecreateDatabase();

        public abstract void Merge();

        public abstract void AddMessages(int subIndex, Dictionary<int, Dal.Elements.Email.DetailedMessage> messages);

        public abstract void RemoveMessages(List<int> messageIds);

        public abstract void ChangeTags(List<Dal.Elements.Email.TagUpdate> messages);

        public abstract DBInfo GetStatistics();

        /// <summary>
        /// Gets document identifiers. Only documents which are accessible to a user are
        /// returned. For users with Full access, or equivalent, no security restrictions are applied.
        /// </summary>
        /// <param name="indexList">List of directories that need to be searched.</param>
        /// <param name="users">List of users.</param>
        /// <param name="tagsSearchQuery">Tags and Folders filter query to be applied.</param>
        /// <returns>Returns list of document which found.</returns>
        public SearchFilterInfo GetSearchFilter(string[] indexList, string[] users, SearchQuery tagsSearchQuery)
        {
            // indexList is read here, before the try, so a null list throws to the caller instead
            // of producing the failsafe result; users and tagsSearchQuery are null-checked.
            Trace.WriteLine(string.Format(
                "GetSearchFilter - GUID[{0}], indexes[{3}], users[|{1}|], tags[{2}]",
                indexDetails.MetaEngineConfiguration.StoreGuid.ToString(),
                users == null ? "null" : users.Length.ToString(),
                tagsSearchQuery == null ? "no tags" : "tags/folder filter",
                indexList.Length 
                ), CATEGORY_READ);

            SearchFilterInfo searchFilterInfo = new SearchFilterInfo(indexList, null, null);

            // Failsafe mode
            searchFilterInfo.SetAllNone();

            try
            {
                //
                // We will use the caller's identity (the principal the Ada server sink set) to enter this call
                //
                // Authentication below sets the principal of this context on the thread; the
                // full-access check and subordinate lookup depend on it (the service's own identity
                // would search the service account's mail).
                using (AdaCallContext context = AdaCallContext.Enter(true))
                {
                    //
                    // Authenticate this call
                    //
                    AdaAuthentication authenticator = AdaAuthentication.CreateInstance();
                    authenticator.Authenticate();

                    Boolean hasFullAccess = Utilities.IsFullAccess();

                    if (hasFullAccess)
                    {
                        // A full-access caller who names no users and asks for no tag or folder
                        // filter gets null, meaning no filtering at all; with one tag, newCount is
                        // 1 and the method carries on.
                        if (users == null || users.Length == 0)
                        {
                            int newCount = 0;
                            if (tagsSearchQuery != null)
                            {
                                newCount = tagsSearchQuery.Tags != null ? tagsSearchQuery.Tags.Length : 0;
                                newCount += tagsSearchQuery.Folders != null ? tagsSearchQuery.Folders.Length : 0;
                            }

                            if (newCount == 0)
                            {
                                Trace.WriteLine("User has full access and no filtering is asked.", CATEGORY_READ);
                                return null;
                            }
                        }
                    }

                    // userList stays empty when a full-access caller passes null users together
                    // with a tag or folder filter, so the backend receives an empty user list.
                    List<string> userList = new List<string>();
                    // A caller without full access is narrowed to the subordinates that Utilities
                    // resolves from the requested users; a full-access caller's names are copied
                    // unchecked.
                    if (!hasFullAccess || users != null)
                    {
                        if (!hasFullAccess)
                        {
                            // Calculate users on whose data our query must apply.
                            userList = Utilities.GetSubordinatesUsers(users);
                        }
                        else
                        {
                            // These are the users that were passed in - active directory was bypassed!
                            for (int i = 0; i < users.Length; i++)
                            {
                                userList.Add(users[i]);
                            }
                        }

                        Trace.WriteLine(" Current user [" + (Thread.CurrentPrincipal.Identity as AdaIdentity).Name + "] has " + userList.Count + " valid subordinates for this query.", CATEGORY_READ);
                    }

                    //
                    // The cache/table is built under user's own identity and is named a GUID
                    //
                    string myGuid = Utilities.MyGuid();
                    // Replaces the failsafe filter; from here on the object carries the caller's
                    // GUID and the resolved users.
                    searchFilterInfo = new SearchFilterInfo(indexList, myGuid, userList.ToArray());
 
                    //
                    // Retrieve document information
                    //
                    if (MetaStore.CacheEnabled)
                    {
                        // Data is cached!
                        if ((users == null || users.Length <= 1) &&
                            (userList.Count <= 1) &&
                               (tagsSearchQuery == null ||
                                      ((tagsSearchQuery.Tags == null || tagsSearchQuery.Tags.Length == 0) &&
                                       (tagsSearchQuery.Folders == null || tagsSearchQuery.Folders.Length == 0)
                                      )
                               )
                           )
                        {
                            // The cache serves only single-user, unfiltered requests: at most one
                            // user passed, at most one resolved, and no tags or folders; anything
                            // else falls through to the backend.
                            Trace.WriteLine(">>Retrieving data from meta data store cache...", CATEGORY_READ);
                            // When no user is passed, the cache is keyed by the caller's own GUID.
                            string userId = myGuid;
                            if (users != null && (users.Length == 1))
                            {
                                // Single user passed, use the one that passed the access check
                                if (userList.Count == 0)
                                {
                                    // The one requested user failed the subordinate check, so the
                                    // result matches nothing rather than falling back to the
                                    // caller's own data.
                                    searchFilterInfo.SetAllNone();
                                    return searchFilterInfo;
                                }
                                userId = userList[0];
                            }
                            // Wraps the key in single quotes with embedded quotes doubled, so a'b
                            // becomes 'a''b'; it is then upper-cased before the cache lookup.
                            userId = string.Format("'{0}'", userId.Replace("'", "''"));
                            
                            // Retrieve data from CACHE
                            MetaStore.Cache.GetSearchFilter(this, indexDetails, userId.ToUpper(), hasFullAccess, ref searchFilterInfo);

                            Trace.WriteLine("<<Data retrieved.", CATEGORY_READ);
                            return searchFilterInfo;
                        }
                    }

                    Trace.WriteLine(">>Retrieving data directly from back end meta data store...", CATEGORY_READ);

                    // No caching, retrieve data directly from BACKEND!
                    GetSearchFilter(Utilities.FormatUsersList(userList), tagsSearchQuery, hasFullAccess, ref searchFilterInfo);

                    Trace.WriteLine("<<Data retrieved.", CATEGORY_READ);
                }
            }
            catch (Exception e)
            {
                // Any exception raised inside the try ends here, and the method then returns a
                // filter that matches nothing instead of propagating the exception.
                Trace.WriteLine("error: GetSearchFilter() - " + e.Message, CATEGORY_READ);

                if (searchFilterInfo == null)
                {
                    searchFilterInfo = new SearchFilterInfo(indexList, null, null); 
                }
                
                searchFilterInfo.SetAllNone();
            }

            return searchFilterInfo;
        }
        #endregion

        /// <summary>
        /// Gets document identifierand user access list 
        /// </summary>
        /// <param name="indexList">List of directories that need to be searched.</param>
        /// <param name="users">List of users.</param>
        /// <param name="messageId">message unique identifier for which properties have been requested</param>
        /// <returns>Returns list of document which found.</returns>
        public SearchFilterInfo GetDocumentId(string[] indexList, string[] users, int messageId)
        {
            // Unlike GetSearchFilter, this method has no cache path and no null early return of
            // its own.
            System.Diagnostics.Trace.WriteLine(string.Format(
                "GetDocumentId: [{2}], [{0}], [|{1}|]",
                messageId, 
                (users != null ?users.Length.ToString():"NULL"),
                indexDetails.MetaEngineConfiguration.StoreGuid.ToString()), CATEGORY_READ);
            
            SearchFilterInfo searchFilterInfo = new SearchFilterInfo(indexList, null, null);
            // Failsafe mode
            searchFilterInfo.SetAllNone();

            try
            {
                //
                // We will use the caller's identity (the principal the Ada server sink set) to enter this call
                //
                using (AdaCallContext context = AdaCallContext.Enter(true))
                {
                    //
                    // Authenticate this call
                    //
                    AdaAuthentication authenticator = AdaAuthentication.CreateInstance();
                    authenticator.Authenticate();

                    Boolean hasFullAccess = Utilities.IsFullAccess();

                    Boolean runInFAMode = false;
                    List<string> userList = new List<string>();

                    string myGuid = Utilities.MyGuid();
                    // Full access with no named users is the only case that sets runInFAMode;
                    // userList then stays empty.
                    if (hasFullAccess && (users == null || users.Length == 0))
                    {
                        System.Diagnostics.Trace.WriteLine(" Current user [" +
                            (Thread.CurrentPrincipal.Identity as AdaIdentity).Name + "] is Full Access",CATEGORY_READ);
                        runInFAMode = true;
                    }
                    else
                    {
                        runInFAMode = false;
                        // A full-access caller's named users are taken as given, a restricted
                        // caller who names no one is limited to their own GUID, and otherwise the
                        // requested users are narrowed to permitted subordinates.
                        if (hasFullAccess)
                            userList.AddRange(users);
                        else if (users == null ||  users.Length == 0)
                        {
                            userList.Add(myGuid);
                        }
                        else
                        {
                            // Calculate users on whose data our query must apply.
                            userList = Utilities.GetSubordinatesUsers(users);
                        }

                        System.Diagnostics.Trace.WriteLine(" Current user [" +
                           (Thread.CurrentPrincipal.Identity as AdaIdentity).Name + "] has " +
                           userList.Count + " valid subordinates for this query.", CATEGORY_READ);
                    }

                    // Rebuilt with the resolved users just before the lookup; GetDocId fills it in
                    // place.
                    searchFilterInfo = new SearchFilterInfo(indexList, myGuid, userList.ToArray());
                    GetDocId(messageId, userList.ToArray(), runInFAMode, ref searchFilterInfo);
                }
            }
            catch (Exception e)
            {
                // This catch only logs, so the caller gets whichever filter was last assigned,
                // which is the all-none one if the failure came before the rebuild above.
                Trace.WriteLine("error: GetDocumentId() - " + e.Message, CATEGORY_READ);
            }

            return searchFilterInfo;
        }

        public override string ToString()
        {
            return string.Format(
                "Engine: {0}; Store id: {1}",
                this.EngineName, indexDetails.MetaEngineConfiguration.StoreGuid.ToString());
        }

        protected string DatabaseName
        {
            get
            {
                // FireBird and user-instance MsSql databases are named by the full path of their
                // file, the latter lower-cased, while a server MsSql database uses its configured
                // name; any other engine type yields an empty string.
                switch (indexDetails.MetaEngineType)
                {
                    case BradaTro.CS.MetaDbEngine.FireBird:
                        return Path.GetFullPath(indexDetails.MetaEngineConfiguration.File);

                    case BradaTro.CS.MetaDbEngine.MsSql:
                        if (indexDetails.MetaEngineConfiguration.UserInstance)
                        {
                            return Path.GetFullPath(indexDetails.MetaEngineConfiguration.File).ToLowerInvariant();
                        }
                        else
                        {
                            return indexDetails.MetaEngineConfiguration.DB;
                        }
                }

                return string.Empty;
            }
        }

        #region Protected helper methods

        protected DbConnection DatabaseConnection
        {
            set { dbConnection = value; }
        }

        /// <summary>
        /// Counts OpenConnection calls that still await a matching close; the physical connection
        /// is opened when the count goes from 0 to 1 and closed when it goes from 1 to 0.
        /// </summary>
        private int connectionCount = 0;

        protected DbConnection OpenConnection()
        {
            if (dbConnection == null)
            {
                throw new MetaException(Error.DbInitFailed);
            }

            // Atomically moves the count from 0 to 1 and opens; any other count is just
            // incremented, so three nested opens give 3 with a single Open call. An Open that
            // fails with DbException is logged as a warning, and the connection is returned
            // anyway.
            if(Interlocked.CompareExchange(ref connectionCount, 1,0) == 0)
            {
                try
                {
                    dbConnection.Open();
                }
                catch (DbException e)
                {
                    Trace.WriteLine("warning: connection is already open - " + e.Message, CATEGORY_ERROR);
                }
            }
            else
            {
                Interlocked.Increment(ref connectionCount);
            }

            return dbConnection;
        }

        protected DbConnection CloseConnection()
        {
            if (dbConnection == null)
            {
                throw new MetaException(Error.DbInitFailed);
            }

            // Mirrors OpenConnection: only the close that takes the count from 1 to 0 calls Close,
            // so from 3 the count drops to 2 and the connection stays open.
            if(Interlocked.CompareExchange(ref connectionCount, 0, 1) == 1)
            {
                try
                {
                    dbConnection.Close();
                }
                catch (DbException e)
                {
                    Trace.WriteLine("warning: connection is already closed - " + e.Message, CATEGORY_ERROR);
                }
            }
            else
            {
                Interlocked.Decrement(ref connectionCount);
            }

            return dbConnection;
        }

        protected DbConnection CloseConnection(bool allConnections)
        {
            if (dbConnection == null)
            {
                throw new MetaException(Error.DbInitFailed);
            }

            // true closes unconditionally and resets the count to zero whatever opens are
            // outstanding; false behaves like the parameterless overload.
            if (allConnections)
            {
                try
                {
                    dbConnection.Close();
                }
                catch (DbException e)
                {
                    Trace.WriteLine("warning: connection is already closed - " + e.Message, CATEGORY_ERROR);
                }
                connectionCount = 0;
            }
            else
            {
                if (Interlocked.CompareExchange(ref connectionCount, 0, 1) == 1)
                {
                    try
                    {
                        dbConnection.Close();
                    }
                    catch (DbException e)
                    {
                        Trace.WriteLine("warning: connection is already closed - " + e.Message, CATEGORY_ERROR);
                    }
                }
                else
                {
                    Interlocked.Decrement(ref connectionCount);
                }
            }
            return dbConnection;
        }

        protected DbCommand CreateCommand()
        {
            if (dbConnection == null)
            {
                throw new MetaException(Error.DbInitFailed);
            }
            
            // Commands are bound to the shared connection and need it opened through
            // OpenConnection before they execute.
            return dbConnection.CreateCommand();
        }

        protected DbTransaction BeginTransaction()
        {
            if (dbConnection == null)
            {
                throw new MetaException(Error.DbInitFailed);
            }

            // DbConnection.BeginTransaction needs an open connection, so callers open first.
            return dbConnection.BeginTransaction(); 
        }

        protected int CheckSubIndexConstraint(int subIndex)
        {
            // Maps a zero-based subindex to a one-based one: 0 gives 1 and 9 gives 10, while 10 or
            // -1 throws IndexOutOfRangeException.
            if (subIndex >= 0 && subIndex <= (MAX_SUBINDEX - 1))
            {
                return subIndex + 1;
            }
            else
            {
                throw new IndexOutOfRangeException("SubIndex value must be within range of 0 to " + EngineBase.MAX_SUBINDEX);
            }
        }

        protected string FormatMethodName(string methodName)
        {
            // Produces text such as Merge() - [store guid], using the store GUID from IndexId.
            return string.Format("{0}() - [{1}]", methodName, IndexId);
        }

        public virtual void Dispose()
        {
            if (this.dbConnection != null)
            {
                // Closes and disposes the shared connection without touching the nesting count; if
                // no connection was ever set, nothing happens.
                this.dbConnection.Close();
                this.dbConnection.Dispose();
            }
        }
        #endregion
    }
}
