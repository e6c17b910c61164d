/*
 * Manages SQL Server databases for the store. It finds which configured schema and version a
 * database holds, decides whether it can be attached or upgraded, and checks that the configured
 * tables, columns, routines, views and roles exist. It also runs the configured SQL scripts that
 * create, upgrade, patch and drop schema objects, and answers user, folder, login, role and server
 * queries. GetSchemaDetails fills the SchemaDetails fields (version table, schema id, version,
 * type) that GetSchemaType, VerifySchema, CreateSchema, UpgradeSchema and the others later read.
 * Script-running operations use one SqlTransaction committed after the last step, except role
 * scripts sent through CreateRoles on a separate connection. Failures are written with TraceError,
 * rethrown as ManagementException, and the builder context is disposed in finally.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Runtime.ConstrainedExecution;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Transactions;
using System.Text;
using System.Security.Cryptography;

using BradaTro.Ada.Security;

using Store.Audit;
using Store.Dal.Elements;

namespace Store.Management
{
    /// <summary>
    /// The only instance field is the builder, so everything about the target database arrives with
    /// each call, as the connection string plus a SchemaDetails. Methods that take SchemaDetails by
    /// ref write their findings back into the caller's object. The others only read from it or set
    /// a few fields such as DbGuid.
    /// </summary>
    public class MsSqlSchemaProvider : ISchemaProvider {

        /// <summary>
        /// Category string passed to every Trace.WriteLine in this class, including TraceError, so
        /// all provider output shares one filterable category.
        /// </summary>
        private const string CATEGORY = "ManagementProviders";

        #region Variable Declarations

        /// <summary>
        /// Comma-separated list of server databases that GetDatabases leaves out. It is searched
        /// with IndexOf, a substring test on this whole string, not a comparison against each
        /// separate name.
        /// </summary>
        private static string SYSTEM_DBS = "master, tempdb, model, msdb";

        /// <summary>
        /// Shared by every method to create connections and commands. Each public method that opens
        /// a connection itself calls DisposeContext on it in a finally block, so that cleanup runs
        /// even when the method throws.
        /// </summary>
        private MsSqlSchemaBuilder sqlBuilder;

		#endregion Variable Declarations

		#region Constructor/Destructors

        /// <summary>
        /// One builder per provider instance, reused by every later call on this object.
        /// </summary>
        public MsSqlSchemaProvider() {            
            this.sqlBuilder = new MsSqlSchemaBuilder();
        }

        #endregion Constructor/Destructors

        #region Public Methods

		#region New and Modified Schema Provider Methods

        /// <summary>
        /// Delegates the whole check to MsSqlSchemaTest.Test for the given connection string; any
        /// exception it raises reaches the caller unwrapped, because there is no catch here.
        /// </summary>
        public void CheckConnection(string connectionString, SchemaDetails schemaDetails) {
            MsSqlSchemaTest schemaTest = new MsSqlSchemaTest(connectionString);
            schemaTest.Test();
        }

        /// <summary>
        /// Reclassifies schemaDetails.SchemaType using the version GetSchemaDetails read earlier
        /// (DbVersion), the latest version configured for this schema, and whether the login can
        /// create objects. It returns true on success and throws ManagementException otherwise, so
        /// false is never returned. It must run after GetSchemaDetails, because it relies on
        /// DbVersion, SchemaGuid, DbType, MetaEngine and the preliminary SchemaType already being
        /// set.
        /// </summary>
        public bool GetSchemaType(string connectionString, Schema schemaConfiguration, ref SchemaDetails schemaDetails) {
            bool retValue = false;
            int dbVersion = schemaDetails.DbVersion;
            string schemaGuid = schemaDetails.SchemaGuid;
            int latestVersion = 0;

            try {
                Trace.WriteLine("(MSSql) Getting Schema Type >>", CATEGORY);

                // True means the probe table could not be created, i.e. the login lacks the rights
                // to change this database. ReadOnly opens its own connection and writes its own
                // audit events.
                bool check = this.ReadOnly(connectionString);

                // The result is saved on schemaDetails so later steps can read it without probing
                // the database again.
                schemaDetails.ReadOnly = check;

                #region  Attach Prior Schema

                // BradaTro1 and BradaTro2 are only rejected when the login is read-only; with
                // write access the type is left unchanged. Versions are not compared for these two
                // types.
                if (schemaDetails.SchemaType.CompareTo(SchemaTypes.BradaTro1) == 0 ||
                    schemaDetails.SchemaType.CompareTo(SchemaTypes.BradaTro2) == 0) {

                    if (check) {
                        schemaDetails.SchemaType = SchemaTypes.NotSupported;
                    }
                }

                #endregion  Attach Prior Schema

                #region Non-Attach : Attach Bradatro3 or New Schema

                else {

                    //determine the latest version for the schema being updated.
                    for (int i = 0; i < schemaConfiguration.Databases.Length; i++) {

                        // The first configured database whose ID contains the schema id, the
                        // DbType name or the MetaEngine name supplies the latest version, and the
                        // search stops there. If nothing matches, latestVersion stays 0. Then, for
                        // a BradaTro3 database, any DbVersion above 0 counts as newer and becomes
                        // NotSupported.
                        if (schemaConfiguration.Databases[i].ID.Contains(schemaDetails.SchemaGuid) ||
                            schemaConfiguration.Databases[i].ID.Contains(schemaDetails.DbType.ToString()) ||
                            schemaConfiguration.Databases[i].ID.Contains(schemaDetails.MetaEngine.ToString())) {

                            latestVersion = schemaConfiguration.Databases[i].Version;
                            break;
                        }
                    }

                    Trace.WriteLine(string.Format("(MSSql) Database version [{0}], Latest schema version [{1}]", dbVersion, latestVersion), CATEGORY);

                    // Only an existing BradaTro3 database can become one of the same-version types
                    // below. An older but writable BradaTro3 database keeps its type, which
                    // signals that an upgrade is possible.
                    if (schemaDetails.SchemaType.CompareTo(SchemaTypes.BradaTro3) == 0) {

                        // The database counts as unsupported for attaching if it is newer than the
                        // configured latest version. It also counts as unsupported if its version
                        // differs from the latest and the user has only read access, because that
                        // user could not upgrade it. For example, dbVersion 3 with latest 5 and
                        // read-only access is unsupported, while the same versions with write
                        // access are left as Attach_BradatroThree so they can be upgraded.
                        if (dbVersion > latestVersion || (dbVersion != latestVersion && check != false)) {
                            schemaDetails.SchemaType = SchemaTypes.NotSupported;
                        }
                        else if (dbVersion == latestVersion) {
                            //if we're trying to attach to same version schema
                            //ensure the users have rights to upgrade the db
                            if (schemaDetails.MsgType == MessageType.Journal) {
                                // The journal message type is checked before access rights. A
                                // same-version journal database therefore becomes
                                // BradaTro3SameVersionJournal even when the login is read-only.
                                schemaDetails.SchemaType = SchemaTypes.BradaTro3SameVersionJournal;
                            }
                            else if (!check) {
                                // Same version and writable: the database can be attached as it
                                // is.
                                schemaDetails.SchemaType = SchemaTypes.BradaTro3SameVersion;
                            }
                            else {
                                // Same version but read-only, for a non-journal type: the database
                                // is classified as lacking the rights needed to attach it.
                                schemaDetails.SchemaType = SchemaTypes.BradaTro3InsufficientRights;
                            }
                        }
                    }
                    else {
                        //if the database schema is older than the latest supported one
                        if (dbVersion < latestVersion) {
                            // For any other type, an older database is rejected. For example,
                            // DbVersion 2 with latest 3 gives NotSupported, while DbVersion 3 with
                            // latest 3 falls through to the read-only test below.
                            schemaDetails.SchemaType = SchemaTypes.NotSupported;
                        }
                        else if (check) {
                            // A current-or-newer database reached with read-only rights is treated
                            // as a same-version BradaTro3 database. With write access its type is
                            // left unchanged.
                            schemaDetails.SchemaType = SchemaTypes.BradaTro3SameVersion;
                        }
                    }
                }

                #endregion Non-Attach : Attach Bradatro3 or New Schema

                // Reached only when no exception was raised, so a normal return always carries
                // true.
                retValue = true;
            } catch (Exception ex) {
                // This also catches failures from ReadOnly, such as a connection that cannot be
                // opened, and rethrows them as QueryFailed with the original as inner exception.
                TraceError("Error: (MSSql) Get Schema. ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            }

            Trace.WriteLine(string.Format("(MSSql) Schema Type [{0}]", schemaDetails.SchemaType), CATEGORY);

            return retValue;
        }

        /// <summary>
        /// Probes the database for each configured schema of the same message type and records the
        /// first one whose version table holds a row for its schema id. It fills ProductVersion,
        /// SchemaGuid, SchemaType, DleTable, SchemaName and DbVersion on the caller's
        /// SchemaDetails. If no schema answers, identity fields come from the first configured
        /// BradaTro3 schema for the message type, and the type stays BradaTro1.
        /// </summary>
        public void GetSchemaDetails(string connectionString, SchemaData[] schemaSettings, ref SchemaDetails schemaDetails) {
            string strCmd = null;
            object retValue = null;

            // Attach_BradatroOne is the fallback result. It survives only if no configured schema for
            // this message type reports a version.
            schemaDetails.SchemaType = SchemaTypes.BradaTro1;

            try {
                Trace.WriteLine("(MSSql) Getting schema details >>", CATEGORY);

                // One connection serves every probe in the loop. It is opened before the inner
                // try, so a failure to open it skips the loop and reaches the outer SqlException
                // handler.
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString, true)) {
                    sqlConnection.Open();
                    try {

                        // Settings are tried in array order, and only those whose MessageType
                        // equals the request's message type are probed. The first one that yields
                        // a usable version ends the search.
                        for (int j = 0; j < schemaSettings.Length; j++) {
                            if (schemaDetails.MsgType.CompareTo(schemaSettings[j].MessageType) == 0) {

                                // The table name is used twice: as the @table parameter for the
                                // sysobjects lookup, and bracket-quoted in FROM, because an
                                // identifier cannot be a parameter. Results: if the table is
                                // missing or has no row with this id, the batch returns -1. If a
                                // row exists, it returns that row's version, for example 4.
                                strCmd = string.Format(@"IF EXISTS(SELECT name FROM sysobjects WHERE  name = @table AND type = 'U')" +
                                    "if (select count(*) from {0} where id = @id) > 0 select version from {0} where id = @id " +
                                    @"else select -1 " +
                                    @"else select -1", QuoteIdentifier(schemaSettings[j].VersionTable));

                                using (SqlCommand sqlCommand = sqlBuilder.PrepareCommand(sqlConnection, CommandType.Text, strCmd)) {
                                    // A null table name or schema id is sent as an empty string. A
                                    // SqlParameter whose value is null is not sent at all, and the
                                    // query would then fail for the missing parameter.
                                    sqlCommand.Parameters.AddWithValue("@table", (object)schemaSettings[j].VersionTable ?? string.Empty);
                                    sqlCommand.Parameters.AddWithValue("@id", (object)schemaSettings[j].SchemaGuid ?? string.Empty);

                                    // ExecuteScalar returns the single value produced by whichever
                                    // branch of the batch ran.
                                    retValue = sqlCommand.ExecuteScalar();

                                    try {
                                        // A value that cannot be converted to int, such as a
                                        // non-numeric version column, marks the database as
                                        // Attach_BradatroTwoProduct with version -1, and the search
                                        // stops there.
                                        schemaDetails.DbVersion = (int)Convert.ToInt32(retValue);
                                    } catch (Exception) {
                                        schemaDetails.ProductVersion = schemaSettings[j].Product;
                                        schemaDetails.DbVersion = -1;
                                        schemaDetails.SchemaGuid = schemaSettings[j].SchemaGuid;
                                        schemaDetails.SchemaType = SchemaTypes.BradaTro2;
                                        schemaDetails.DleTable = schemaSettings[j].VersionTable;
                                        schemaDetails.SchemaName = schemaSettings[j].SchemaName;
                                        // Ends the loop on the first unconvertible version, so
                                        // settings further down the array are never probed.
                                        break; //we've already found this so break the foreach
                                    }

                                    // A value of -1 means this setting's table or row was absent,
                                    // so the loop moves on. If every matching setting returns -1,
                                    // DbVersion is left at -1 and the type at BradaTro1.
                                    if (schemaDetails.DbVersion != -1) {
                                        schemaDetails.ProductVersion = schemaSettings[j].Product;
                                        schemaDetails.SchemaGuid = schemaSettings[j].SchemaGuid;
                                        schemaDetails.SchemaType = schemaSettings[j].SchemaType;
                                        schemaDetails.DleTable = schemaSettings[j].VersionTable;
                                        schemaDetails.SchemaName = schemaSettings[j].SchemaName;
                                        break;
                                    }
                                }
                            }
                        }
                    } catch (Exception ex) {
                        // Errors inside the probe loop are only traced. The method then carries on
                        // with whatever was found, which may be the Attach_BradatroOne fallback.
                        MsSqlSchemaProvider.TraceError("(MSSql) Getting schema details >> failed ", ex);
                    }
                }

                #region Attach Earlier Schema

                //bradatro 2 is an association between two tables containing the marcone schema
                if (schemaDetails.SchemaType.CompareTo(SchemaTypes.BradaTro1) == 0) {
                    // This runs only when no probe succeeded. It copies product, schema id,
                    // version table and schema name from the first BradaTro3 setting with the same
                    // message type, so that later calls such as CreateSchema have a version table
                    // and id to work with. SchemaType and DbVersion are not touched here.
                    for (int i = 0; i < schemaSettings.Length; i++) {
                        if (schemaSettings[i].MessageType.CompareTo(schemaDetails.MsgType) == 0 &&
                            schemaSettings[i].SchemaType.CompareTo(SchemaTypes.BradaTro3) == 0) {

                            schemaDetails.ProductVersion = schemaSettings[i].Product;
                            schemaDetails.SchemaGuid = schemaSettings[i].SchemaGuid;
                            schemaDetails.DleTable = schemaSettings[i].VersionTable;
                            schemaDetails.SchemaName = schemaSettings[i].SchemaName;

                            break;
                        }
                    }
                }

                #endregion Attach Earlier Schema

                Trace.WriteLine("(MSSql) Getting schema details >> successful", CATEGORY);
            } catch (SqlException ex) {
                TraceError("Error: (MSSql) Getting Schema Details. Error execute: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            }

            catch (DataException ex) {
                TraceError("Error: (MSSql) Getting Schema Details. Error execute: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            }

            finally {
                // Runs on success and on failure, so the builder context is released after every
                // call.
                this.sqlBuilder.DisposeContext();
            }
        }

        /// <summary>
        /// Reports whether the login lacks create rights in this database. It creates a uniquely
        /// named table inside a transaction and always rolls it back: true (read-only) is the
        /// default, and only a successful CREATE TABLE sets it to false. A failure to open the
        /// connection is not caught here, so it propagates to the caller.
        /// </summary>
        public bool ReadOnly(string connectionString) {
            bool retValue = true;

            try {
                // Suppress keeps the connection out of any ambient System.Transactions transaction
                // the caller may hold. The probe and its rollback therefore affect only this local
                // SqlTransaction.
                using (TransactionScope txScope = new TransactionScope(TransactionScopeOption.Suppress)) {
                    using (SqlConnection sqlC = this.sqlBuilder.CreateConnection(connectionString, true)) {
                        sqlC.Open();
                                                
                        try {
                            //attempt to create a table
                            //if successful then the user has read/write privileges

                            GenerateUserEvent(sqlC, true, Store.Audit.TraceAction.ReadOnly);

                            // The table is created inside this transaction so that the rollback
                            // below can remove it.
                            using (SqlTransaction trans = sqlC.BeginTransaction()) {
                                try {
                                    // A fresh GUID in brackets gives a table name that cannot
                                    // clash with an existing object. The brackets are needed
                                    // because the GUID contains hyphens.
                                    string strCmd = string.Format("Create Table [{0}] (i int)", Guid.NewGuid().ToString());

                                    using (SqlCommand cmd = this.sqlBuilder.PrepareCommand(sqlC
                                            , CommandType.Text, strCmd)) {
                                        cmd.Transaction = trans;
                                        cmd.ExecuteNonQuery();
                                    }

                                    // Reached only if CREATE TABLE succeeded, which shows the
                                    // login can change the schema.
                                    retValue = false; //had no exception but have success
                                } catch (Exception ex) {
                                    // A refused CREATE is expected for read-only logins. It is
                                    // only traced, so retValue keeps true and the method carries
                                    // on to the rollback.
                                    Trace.WriteLine(string.Format("(MSSql) ReadOnly Failed >> [{0}]",
                                        ex.Message), MsSqlSchemaProvider.CATEGORY);
                                }

                                // The rollback runs on both paths, so the probe table never
                                // survives, whatever the result.
                                trans.Rollback();
                            }
                        } finally {
                            // The finally logs the result and closes the audit bracket opened
                            // before the transaction, even when BeginTransaction or Rollback
                            // throws.
                            Trace.WriteLine(string.Format("(MSSql) ReadOnly [{0}]", retValue), MsSqlSchemaProvider.CATEGORY);
                            GenerateUserEvent(sqlC, false, Store.Audit.TraceAction.None);
                        }
                    }
                }        
            } finally {
                this.sqlBuilder.DisposeContext();
            }

            // True when the table could not be created, false when it could.
            return retValue;
        }

        /// <summary>
        /// Checks that the configured objects exist in the database, in stages: table columns,
        /// stored procedures, functions, views and roles. Each stage runs only if all earlier ones
        /// passed, and each stops at its first missing object. On full success it reads or assigns
        /// the database guid in the version table and, except for audit databases, fills the
        /// message-id statistics. It returns false when anything is missing, and throws
        /// ManagementException on errors.
        /// </summary>
        public bool VerifySchema(string connectionString, Schema schemaConfiguration,
                                    ref SchemaDetails schemaDetails, bool checkFS) {
            bool retValue = true;
            DataTable dt = null;
            ArrayList vals = new ArrayList();
            TableDetails tableDetail = null;
            DataRow[] drows;
            int numOfTables = 0;
            string strFilter = string.Empty;
            // The schema id from GetSchemaDetails. Here it is compared for exact equality with
            // configuration IDs, unlike the Contains tests used by GetSchemaType and
            // UpgradeSchema.
            string db_guid_old = schemaDetails.SchemaGuid;
            string db_guid = string.Empty;
            string strCmd = string.Empty;

            try {
                Trace.WriteLine("(MSSql) Verifing Schema >> ", CATEGORY);


                // One connection is kept open for every stage, the guid update and the statistics
                // queries that follow.
                using (SqlConnection sqlC = this.sqlBuilder.CreateConnection(connectionString, true)) {
                   
                    sqlC.Open();

                    try {
                        GenerateUserEvent(sqlC, true, Store.Audit.TraceAction.VerifySchema);
                       
                        Trace.WriteLine("(MSSql) Getting list of supported tables ", CATEGORY);

                        #region Verifying Tables

                        //build up the list of tables
                        for (int i = 0; i < schemaConfiguration.Databases.Length; i++) {
                            // Picks the first configured database whose ID equals the schema id or
                            // contains the DbType or MetaEngine name. The same test is repeated
                            // before each later stage, so every stage reads the same configuration
                            // entry.
                            if (schemaConfiguration.Databases[i].ID.CompareTo(db_guid_old) == 0 ||
                                schemaConfiguration.Databases[i].ID.Contains(schemaDetails.DbType.ToString()) ||
                                schemaConfiguration.Databases[i].ID.Contains(schemaDetails.MetaEngine.ToString())) {

                                for (int j = 0; j < schemaConfiguration.Databases[i].Tables.Length; j++) {
                                    // This holds the table count of the matched entry and is used
                                    // only in the trace message below.
                                    numOfTables = schemaConfiguration.Databases[i].Tables.Length;

									for (int k = 0; k < schemaConfiguration.Databases[i].Tables[j].Rows.Length; k++) {
										// One TableDetails per configured column, so a table with
										// three columns adds three entries. Entries stay grouped
										// by table, which the trace logic below relies on.
										tableDetail = new TableDetails(schemaConfiguration.Databases[i].Tables[j].Name,
											schemaConfiguration.Databases[i].Tables[j].Rows[k].Name,
											schemaConfiguration.Databases[i].Tables[j].Rows[k].Type);

										vals.Add(tableDetail);
                                    }
                                }
                                break;
                            }
                        }

                        Trace.WriteLine(string.Format("(MSSql) Checking which tables exist. [{0}] found in xml file",
                            numOfTables), CATEGORY);

                        //get schema for table
                        dt = sqlC.GetSchema("Columns");

                        // The loop stops as soon as retValue turns false, so only the first
                        // missing column is reported.
                        for (int i = 0; i < vals.Count && retValue != false; i++) {
                            // Matches the ADO.NET Columns metadata on column name, data type and
                            // table name together. For example, column id of type int in table arc
                            // must appear as one row with all three values, so a column whose type
                            // differs counts as missing.
                            strFilter = string.Format("column_name = '{0}' AND data_type = '{1}' AND table_name = '{2}'",
                                ((TableDetails)vals[i]).Column, ((TableDetails)vals[i]).Type, ((TableDetails)vals[i]).Name);

                            drows = dt.Select(strFilter);

                            //write log message if we we're going to the next table
                            if (i > 0 && ((TableDetails)vals[i]).Name.CompareTo(((TableDetails)vals[i - 1]).Name) != 0) {
                                // Logs the previous table as found when the table name changes.
                                // Because entries are grouped by table, each passing table is
                                // logged once, here or at the last entry.
                                Trace.WriteLine(string.Format("(MSSql) Table [{0}] >> Found [{1}]",
                                    ((TableDetails)vals[i - 1]).Name, retValue), CATEGORY);
                            }

                            // No metadata row means the column is missing or has a different type.
                            // This fails the whole verification and logs the table that failed.
                            if (drows.Length <= 0) {
                                retValue = false;

                                //write table with bad column
                                Trace.WriteLine(string.Format("(MSSql) Table [{0}] >> Found [{1}]",
                                    ((TableDetails)vals[i]).Name, retValue), CATEGORY);
                            }

                            //write last message
                            if (i == vals.Count - 1) {
                                // On the last entry the final table is logged only when everything
                                // passed, because the failure branch above already logged the
                                // failing table.
                                if (retValue) {
                                    //on success with no error
                                    Trace.WriteLine(string.Format("(MSSql) Table [{0}] >> Found [{1}]",
                                        ((TableDetails)vals[i]).Name, retValue), CATEGORY);
                                }
                            }
                        }

                        #endregion Verifying Tables

                        // Later stages are nested under retValue, so a missing column skips the
                        // procedure, function, view and role checks and the guid step entirely.
                        if (retValue) {

                            #region Verifying Stored Procedures

                            Trace.WriteLine("(MSSql) Getting list of stored procedures ", CATEGORY);

                            // vals is reused for the next stage and now holds plain names instead
                            // of TableDetails.
                            vals.Clear();
                            strFilter = string.Empty;

                            //build up the list of stored procedures
                            for (int i = 0; i < schemaConfiguration.Databases.Length; i++) {
                                if (schemaConfiguration.Databases[i].ID.CompareTo(db_guid_old) == 0 ||
                                    schemaConfiguration.Databases[i].ID.Contains(schemaDetails.DbType.ToString()) ||
                                    schemaConfiguration.Databases[i].ID.Contains(schemaDetails.MetaEngine.ToString())) {

                                    for (int j = 0; j < schemaConfiguration.Databases[i].StoredProcs.Length; j++) {
                                        // Collects only the names; existence is checked against
                                        // metadata below, not the routine text.
                                        vals.Add(schemaConfiguration.Databases[i].StoredProcs[j].Name);
                                    }
                                    break;
                                }
                            }

                            Trace.WriteLine(string.Format("(MSSql) Checking which stored procedures exist. [{0}] found in xml file",
                                vals.Count), CATEGORY);

                            //fetch storeproc schema
                            dt = sqlC.GetSchema("Procedures");

                            // As with tables, the loop stops at the first routine missing from the
                            // Procedures metadata.
                            for (int i = 0; i < vals.Count && retValue != false; i++) {
                                // The filter works on specific_name only, so a routine counts as
                                // present under its name whatever its parameters are.
                                strFilter = string.Format("specific_name = '{0}'", vals[i]);

                                drows = dt.Select(strFilter);

                                if (drows.Length <= 0) {
                                    retValue = false;
                                }

                                Trace.WriteLine(string.Format("(MSSql) Stored Procedure [{0}] >> Found [{1}]",
                                    vals[i], retValue), CATEGORY);
                            }

                            #endregion Verifying Stored Procedures

                            // Functions are checked only after every stored procedure was found.
                            if (retValue) {
                                #region Verifying Functions

                                Trace.WriteLine("(MSSql) Getting list of Functions ", CATEGORY);

                                strFilter = string.Empty;
                                vals.Clear();

                                //build up the list of functions
                                for (int i = 0; i < schemaConfiguration.Databases.Length; i++) {
                                    if (schemaConfiguration.Databases[i].ID.CompareTo(db_guid_old) == 0 ||
                                        schemaConfiguration.Databases[i].ID.Contains(schemaDetails.DbType.ToString()) ||
                                        schemaConfiguration.Databases[i].ID.Contains(schemaDetails.MetaEngine.ToString())) {

                                        for (int j = 0; j < schemaConfiguration.Databases[i].Functions.Length; j++) {
                                            vals.Add(schemaConfiguration.Databases[i].Functions[j].Name);
                                        }
                                        break;
                                    }
                                }

                                Trace.WriteLine(string.Format("(MSSql) Checking which Functions exist. [{0}] found in xml file",
                                    vals.Count), CATEGORY);

                                //fetch function schema
                                for (int i = 0; i < vals.Count && retValue != false; i++) {
                                    // dt still holds the Procedures collection fetched above; no
                                    // separate function collection is loaded. Function names are
                                    // therefore searched in that same table by specific_name.
                                    strFilter = string.Format("specific_name = '{0}'", vals[i]);

                                    drows = dt.Select(strFilter);

                                    if (drows.Length <= 0) {
                                        retValue = false;
                                    }

                                    Trace.WriteLine(string.Format("(MSSql) Function [{0}] >> Found [{1}]",
                                        vals[i], retValue), CATEGORY);
                                }

                                #endregion Verifying Functions

                                if (retValue) {
                                    #region Verifying Views

                                    Trace.WriteLine("(MSSql) Getting list of views ", CATEGORY);
                                    vals.Clear();
                                    strFilter = string.Empty;

                                    //build up the list of views
                                    for (int i = 0; i < schemaConfiguration.Databases.Length; i++) {
                                        if (schemaConfiguration.Databases[i].ID.CompareTo(db_guid_old) == 0 ||
                                            schemaConfiguration.Databases[i].ID.Contains(schemaDetails.DbType.ToString()) ||
                                            schemaConfiguration.Databases[i].ID.Contains(schemaDetails.MetaEngine.ToString())) {

                                            for (int j = 0; j < schemaConfiguration.Databases[i].Views.Length; j++) {
                                                vals.Add(schemaConfiguration.Databases[i].Views[j].Name);
                                            }
                                            break;
                                        }
                                    }

                                    Trace.WriteLine(string.Format("(MSSql) Checking which views exist. [{0}] found in xml file",
                                        vals.Count), CATEGORY);

                                    //fetch view schema
                                    dt = sqlC.GetSchema("Views");

                                    // Views are matched by table_name in the Views metadata
                                    // collection.
                                    for (int i = 0; i < vals.Count && retValue != false; i++) {
                                        strFilter = string.Format("table_name = '{0}'", vals[i]);

                                        drows = dt.Select(strFilter);

                                        if (drows.Length <= 0) {
                                            retValue = false;
                                        }

                                        Trace.WriteLine(string.Format("(MSSql) View [{0}] >> Found [{1}]",
                                            vals[i], retValue), CATEGORY);
                                    }

                                    #endregion Verifying Views

                                    if (retValue) {
                                        #region Verifying Roles

                                        Trace.WriteLine("(MSSql) Getting list of Roles ", CATEGORY);
                                        strFilter = string.Empty;
                                        vals.Clear();

                                        //build up the list of roles
                                        for (int i = 0; i < schemaConfiguration.Databases.Length; i++) {
                                            if (schemaConfiguration.Databases[i].ID.CompareTo(db_guid_old) == 0 ||
                                                schemaConfiguration.Databases[i].ID.Contains(schemaDetails.DbType.ToString()) ||
                                                schemaConfiguration.Databases[i].ID.Contains(schemaDetails.MetaEngine.ToString())) {

                                                for (int j = 0; j < schemaConfiguration.Databases[i].Roles.Length; j++) {
                                                    vals.Add(schemaConfiguration.Databases[i].Roles[j].Name);
                                                }
                                                break;
                                            }
                                        }

                                        Trace.WriteLine(string.Format("(MSSql) Checking which Roles exist. [{0}] found in xml file",
                                            vals.Count), CATEGORY);

                                        //fetch roles schema
                                        dt = sqlC.GetSchema("Users");

                                        // Each configured role name must appear in the user_name
                                        // column of the Users metadata collection.
                                        for (int i = 0; i < vals.Count && retValue != false; i++) {
                                            // Role names are compared exactly as the DataTable
                                            // filter matches text, with no extra quoting of the
                                            // name.
                                            strFilter = string.Format("user_name = '{0}'", vals[i]);

                                            drows = dt.Select(strFilter);

                                            if (drows.Length <= 0) {
                                                retValue = false;
                                            }

                                            Trace.WriteLine(string.Format("(MSSql) Role [{0}] >> Found [{1}]",
                                                vals[i], retValue), CATEGORY);
                                        }

                                        #endregion Verifying Roles

                                        // The guid step runs only when every stage passed, so a
                                        // database that fails verification keeps its version row
                                        // unchanged.
                                        if (retValue) {
                                            Trace.WriteLine("(MSSql) Getting database Guid >>", CATEGORY);

                                            // Rows with an empty guid are excluded, so a blank
                                            // guid reads the same as a missing row.
                                            strCmd = string.Format("Select guid From {0} Where guid != '' AND id = @id",
                                                QuoteIdentifier(schemaDetails.DleTable));

                                            using (SqlCommand sqlCmd = this.sqlBuilder.PrepareCommand(sqlC,
                                                CommandType.Text, strCmd)) {
                                                sqlCmd.Parameters.AddWithValue("@id", (object)schemaDetails.SchemaGuid ?? string.Empty);
                                                // Convert.ToString turns a null result into an empty
                                                // string, so "no row" and "blank guid" both lead
                                                // into the branch below.
                                                db_guid = Convert.ToString(sqlCmd.ExecuteScalar());
                                            }

                                            //if guid is empty, update it with a guid
                                            if (db_guid.CompareTo(string.Empty) == 0) {
                                                // A new guid is generated only when none is stored
                                                // yet, so an existing database keeps its guid on
                                                // every later verification.
                                                db_guid = Guid.NewGuid().ToString();

                                                // This UPDATE runs outside any transaction and
                                                // persists right away, even though the method is a
                                                // verification.
                                                strCmd = string.Format("UPDATE {0} SET guid = @guid Where id = @id",
                                                    QuoteIdentifier(schemaDetails.DleTable));

                                                using (SqlCommand sqlCmd = this.sqlBuilder.PrepareCommand(sqlC, CommandType.Text, strCmd)) {
                                                    sqlCmd.Parameters.AddWithValue("@guid", db_guid);
                                                    sqlCmd.Parameters.AddWithValue("@id", (object)schemaDetails.SchemaGuid ?? string.Empty);
                                                    sqlCmd.ExecuteNonQuery();
                                                }
                                            }

                                            Trace.WriteLine(string.Format("(MSSql) Database guid >> [{0}]", db_guid), CATEGORY);

                                            // The guid is returned to the caller through the ref
                                            // parameter, whether it was read or newly generated.
                                            schemaDetails.DbGuid = db_guid;

                                            // Audit-type databases skip the message statistics.
                                            // All other types query the arc table, so that table
                                            // must exist for them.
                                            if (schemaDetails.MsgType != MessageType.Audit) {
                                                // All three helpers reuse this open connection.
                                                // GenerateUserEvent has already switched it back to
                                                // its original database, so they query the database
                                                // named in the connection string.
                                                schemaDetails.FirstMsgID = this.GetFirstMsgId(sqlC);
                                                schemaDetails.TotalMessages = this.GetTotalMessages(sqlC);
                                                schemaDetails.LastMsgID = this.GetLastMsgId(sqlC);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        // This closes the audit bracket even when a stage throws, before the outer
                        // catch converts the error.
                        GenerateUserEvent(sqlC, false, Store.Audit.TraceAction.None);
                    }
                }

                Trace.WriteLine(string.Format("(MSSql) Verifing Schema >> {0}",
                    retValue ? "Successful" : "Failed"), CATEGORY);
            } catch (SqlException ex) {
                TraceError("Error: (MSSql) Verifying Schema. Error execute: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            } catch (DataException ex) {
                TraceError("Error: (MSSql) Verifying Schema. Error execute: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            } catch (Exception ex) {
                TraceError("Error: (MSSql) Verifying Schema. Error execute: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            } finally {
                this.sqlBuilder.DisposeContext();
            }

            // True only when every configured object was found. The guid and statistics are set
            // only in that case.
            return retValue;
        }

        /// <summary>
        /// Builds a new schema from the configuration in one transaction, in this order for each
        /// matching database entry: table steps, the version row, foreign keys, stored procedures,
        /// functions, view steps and role steps. It commits only after all of them, returns true,
        /// and sets schemaDetails.DbGuid to the new guid. Any failure throws ManagementException
        /// after the transaction is disposed uncommitted, except for role first steps, which were
        /// already executed on their own connection.
        /// </summary>
        public bool CreateSchema(string connectionString, Schema schemaConfiguration, ref SchemaDetails schemaDetails)
        {
            string strCmd = null;
            bool retValue = false;
            // The schema id becomes the id column of the version row. DleTable names the version
            // table, which one of the configured table scripts is expected to create.
            string db_guid = schemaDetails.SchemaGuid;
            string dleTable = schemaDetails.DleTable;

            try
            {
                Trace.WriteLine("(MSSql) Creating Schema >>", CATEGORY);

                using (SqlConnection sqlConnection = this.sqlBuilder.CreateConnection(connectionString, true))
                {
                    sqlConnection.Open();

                    try
                    {
                        GenerateUserEvent(sqlConnection, true, Store.Audit.TraceAction.CreateSchema);

                        // Each statement below joins this transaction through
                        // sqlCommand.Transaction. SqlClient rejects commands on a connection with
                        // a pending local transaction unless they are enlisted.
                        using (SqlTransaction trans = sqlConnection.BeginTransaction())
                        {

                            for (int k = 0; k < schemaConfiguration.Databases.Length; k++)
                            {
                                // Every entry whose ID contains the DbType or MetaEngine name is
                                // processed, because the loop has no break. Two matching entries
                                // would each run their full script set and insert their own
                                // version row.
                                if (schemaConfiguration.Databases[k].ID.Contains(schemaDetails.DbType.ToString()) ||
                                    schemaConfiguration.Databases[k].ID.Contains(schemaDetails.MetaEngine.ToString()))
                                {
                                    #region TABLES

                                    Trace.WriteLine(string.Format("(MSSql) Create [{0}] Tables >>",
                                    schemaConfiguration.Databases[k].Tables.Length), CATEGORY);

                                    for (int i = 0; i < schemaConfiguration.Databases[k].Tables.Length; i++)
                                    {
                                        //create this table
                                        for (int j = 0; j < schemaConfiguration.Databases[k].Tables[i].Steps.Length; j++)
                                        {
                                            // The step's SQL text is executed as given, without
                                            // parameters. Steps run in array order, so the
                                            // configuration fixes the order.
                                            strCmd = schemaConfiguration.Databases[k].Tables[i].Steps[j].SQL.Data;

                                            using (SqlCommand sqlCommand = this.sqlBuilder.PrepareCommand(sqlConnection,
                                                CommandType.Text, strCmd))
                                            {
                                                sqlCommand.Transaction = trans;
                                                sqlCommand.ExecuteNonQuery();
                                            }

                                            Trace.WriteLine(string.Format("(MSSql) Table [{0}] >> Step [{1}] Completed",
                                                schemaConfiguration.Databases[k].Tables[i].Name,
                                                schemaConfiguration.Databases[k].Tables[i].Steps[j].Number), CATEGORY);
                                        }

                                        Trace.WriteLine(string.Format("(MSSql) Table [{0}] >> Created",
                                            schemaConfiguration.Databases[k].Tables[i].Name), CATEGORY);
                                    }

                                    #endregion TABLES

                                    //must have created the version table
                                    Guid id = Guid.NewGuid();
                                    // This new guid identifies the database instance, while
                                    // db_guid (the schema id) identifies the schema.
                                    string guid = id.ToString();

                                    // The version row is inserted after the table scripts, because
                                    // the version table only exists once they have run.
                                    strCmd = string.Format("INSERT INTO {0} (id, version, guid) VALUES (@id, @version, @guid)",
                                        QuoteIdentifier(dleTable));

                                    using (SqlCommand sqlCommand = this.sqlBuilder.PrepareCommand(sqlConnection, CommandType.Text, strCmd))
                                    {
                                        sqlCommand.Parameters.AddWithValue("@id", (object)db_guid ?? string.Empty);
                                        sqlCommand.Parameters.AddWithValue("@version", schemaConfiguration.Databases[k].Version);
                                        sqlCommand.Parameters.AddWithValue("@guid", guid);
                                        sqlCommand.Transaction = trans;
                                        sqlCommand.ExecuteNonQuery();
                                    }

                                    Trace.WriteLine(string.Format("(MSSql) Version table updated with latest schema details >> id [{0}], version [{1}], guid [{2}]",
                                        schemaConfiguration.Databases[k].ID, schemaConfiguration.Databases[k].Version, guid), CATEGORY);

                                    // Set before the later scripts run. If they fail, the caller's
                                    // SchemaDetails still holds a guid that was never committed.
                                    schemaDetails.DbGuid = guid;

                                    #region FKs

                                    Trace.WriteLine(string.Format("(MSSql) Create [{0}] Foreign Keys >>",
                                    schemaConfiguration.Databases[k].Foreign_Keys.Length), CATEGORY);

                                    // Foreign keys are added only after every table of the entry
                                    // exists, so a constraint can refer to any table whatever
                                    // order the tables were created in.
                                    for (int i = 0; i < schemaConfiguration.Databases[k].Foreign_Keys.Length; i++)
                                    {
                                        strCmd = schemaConfiguration.Databases[k].Foreign_Keys[i].SQL.Data;

                                        using (SqlCommand sqlCommand = this.sqlBuilder.PrepareCommand(sqlConnection,
                                            CommandType.Text, strCmd))
                                        {
                                            sqlCommand.Transaction = trans;
                                            sqlCommand.ExecuteNonQuery();
                                        }

                                        Trace.WriteLine(string.Format("(MSSql) Foreign Key [{0}] on Table [{1}] >> Created",
                                            schemaConfiguration.Databases[k].Foreign_Keys[i].Name,
                                            schemaConfiguration.Databases[k].Foreign_Keys[i].Table), CATEGORY);
                                    }

                                    #endregion FKs

                                    #region StoredProcs

                                    Trace.WriteLine(string.Format("(MSSql) Create [{0}] Stored Procedures >>",
                                    schemaConfiguration.Databases[k].StoredProcs.Length), CATEGORY);

                                    // Stored procedure scripts each run as a separate command,
                                    // which keeps each CREATE statement in its own batch.
                                    for (int i = 0; i < schemaConfiguration.Databases[k].StoredProcs.Length; i++)
                                    {
                                        strCmd = schemaConfiguration.Databases[k].StoredProcs[i].SQL.Data;

                                        using (SqlCommand sqlCommand = this.sqlBuilder.PrepareCommand(sqlConnection,
                                            CommandType.Text, strCmd))
                                        {
                                            sqlCommand.Transaction = trans;
                                            sqlCommand.ExecuteNonQuery();
                                        }

                                        Trace.WriteLine(string.Format("(MSSql) Stored Procedure [{0}] >> Created",
                                            schemaConfiguration.Databases[k].StoredProcs[i].Name), CATEGORY);
                                    }

                                    #endregion StoredProcs

                                    #region Functions

                                    Trace.WriteLine(string.Format("(MSSql) Create [{0}] Functions >>",
                                    schemaConfiguration.Databases[k].Functions.Length), CATEGORY);

                                    // Function scripts follow the procedures, each as its own
                                    // command inside the same transaction.
                                    for (int i = 0; i < schemaConfiguration.Databases[k].Functions.Length; i++)
                                    {
                                        strCmd = schemaConfiguration.Databases[k].Functions[i].SQL.Data;

                                        using (SqlCommand sqlCommand = this.sqlBuilder.PrepareCommand(sqlConnection,
                                            CommandType.Text, strCmd))
                                        {
                                            sqlCommand.Transaction = trans;
                                            sqlCommand.ExecuteNonQuery();
                                        }

                                        Trace.WriteLine(string.Format("(MSSql) Function [{0}] >> Created",
                                            schemaConfiguration.Databases[k].Functions[i].Name), CATEGORY);
                                    }

                                    #endregion Functions

                                    #region Views

                                    Trace.WriteLine(string.Format("(MSSql) Create [{0}] Views >>",
                                    schemaConfiguration.Databases[k].Views.Length), CATEGORY);

                                    // Each view may have several steps, executed in array order
                                    // within the transaction.
                                    for (int i = 0; i < schemaConfiguration.Databases[k].Views.Length; i++)
                                    {
                                        //create all steps for this view
                                        for (int j = 0; j < schemaConfiguration.Databases[k].Views[i].Steps.Length; j++)
                                        {
                                            strCmd = schemaConfiguration.Databases[k].Views[i].Steps[j].SQL.Data;

                                            using (SqlCommand sqlCommand = this.sqlBuilder.PrepareCommand(sqlConnection,
                                                CommandType.Text, strCmd))
                                            {
                                                sqlCommand.Transaction = trans;
                                                sqlCommand.ExecuteNonQuery();
                                            }

                                            Trace.WriteLine(string.Format("(MSSql) View [{0}] >> Step [{1}] Completed",
                                                schemaConfiguration.Databases[k].Views[i].Name,
                                                schemaConfiguration.Databases[k].Views[i].Steps[j].Number), CATEGORY);
                                        }

                                        Trace.WriteLine(string.Format("(MSSql) View [{0}] >> Created",
                                            schemaConfiguration.Databases[k].Views[i].Name), CATEGORY);
                                    }

                                    #endregion Views

                                    #region Roles

                                    Trace.WriteLine(string.Format("(MSSql) Create [{0}] Roles >>",
                                    schemaConfiguration.Databases[k].Roles.Length), CATEGORY);

                                    for (int i = 0; i < schemaConfiguration.Databases[k].Roles.Length; i++)
                                    {
                                        //create all steps for this role
                                        for (int j = 0; j < schemaConfiguration.Databases[k].Roles[i].Steps.Length; j++)
                                        {
                                            // cmdText and strCmd hold the same text; cmdText is
                                            // what goes to CreateRoles.
                                            string cmdText = strCmd = schemaConfiguration.Databases[k].Roles[i].Steps[j].SQL.Data;

                                            if (j == 0)
                                            {
                                                // The first step of every role goes through
                                                // CreateRoles on a separate connection, outside
                                                // trans. It commits on its own and is not undone by
                                                // a later rollback of this transaction.
                                                CreateRoles(connectionString,cmdText);
                                            }
                                            else
                                            {
                                                // Steps after the first run inside the transaction
                                                // like every other script.
                                                using (SqlCommand sqlCommand = this.sqlBuilder.PrepareCommand(sqlConnection,
                                                CommandType.Text, strCmd))
                                                {
                                                    sqlCommand.Transaction = trans;

                                                    sqlCommand.ExecuteNonQuery();
                                                }
                                            }

                                            Trace.WriteLine(string.Format("(MSSql) Role [{0}] >> Step [{1}] Completed",
                                                schemaConfiguration.Databases[k].Roles[i].Name,
                                                schemaConfiguration.Databases[k].Roles[i].Steps[j].Number), CATEGORY);
                                        }

                                        Trace.WriteLine(string.Format("(MSSql) Role [{0}] >> Created",
                                            schemaConfiguration.Databases[k].Roles[i].Name), CATEGORY);
                                    }

                                    #endregion Roles
                                }
                            }                      

                            // Nothing above is committed until this point, apart from the
                            // CreateRoles steps.
                            trans.Commit();
                            retValue = true;

                            Trace.WriteLine("(MSSql) Creating Schema >> Successful", CATEGORY);
                        }
                    }
                    finally
                    {
                        GenerateUserEvent(sqlConnection, false, Store.Audit.TraceAction.None);
                    }
                }                      
            }
            catch (SqlException ex)
            {
                // By the time this runs, the using block has disposed the uncommitted
                // SqlTransaction, which rolls it back. That is what the "RollingBack" text refers
                // to.
                TraceError("Error: (MSSql) CreateSchema. RollingBack ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            }
            catch (DataException ex)
            {
                TraceError("Error: (MSSql) CreateSchema. RollingBack ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            }
            catch (Exception ex)
            {
                TraceError("Error: (MSSql) CreateSchema. RollingBack ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            }
            finally
            {
                this.sqlBuilder.DisposeContext();
            }

            return retValue;
        }

        /// <summary>
        /// Applies every configured upgrade whose version is above the database's current version,
        /// in array order, in one transaction. After each upgrade it writes that upgrade's version
        /// into the version table. It returns true after commit and throws ManagementException on
        /// failure. schemaDetails is not passed by ref and its DbVersion is not updated here.
        /// </summary>
        public bool UpgradeSchema(string connectionString, Schema schemaConfiguration, SchemaDetails schemaDetails) {
            string strCmd = null;
            bool retValue = false;
            // The starting version, read once. Upgrades are compared with this value, not with the
            // version just written.
            int dbVersion = schemaDetails.DbVersion;
            string db_guid = schemaDetails.SchemaGuid;
            string dleTable = schemaDetails.DleTable;

            try {
                Trace.WriteLine("(MSSql) UpgradeSchema()", CATEGORY);

                using (SqlConnection sqlConnection = this.sqlBuilder.CreateConnection(connectionString, true)) {
                    sqlConnection.Open();

                    try {
                        GenerateUserEvent(sqlConnection, true, Store.Audit.TraceAction.UpgradeSchema); 

                        using (SqlTransaction trans = sqlConnection.BeginTransaction()) {
                            //determine where the upgrade version falls
                            for (int i = 0; i < schemaConfiguration.Databases.Length; i++) {
                                // All matching configuration entries are processed (no break),
                                // using the same Contains tests as GetSchemaType.
                                if (schemaConfiguration.Databases[i].ID.Contains(schemaDetails.SchemaGuid) ||
                                    schemaConfiguration.Databases[i].ID.Contains(schemaDetails.DbType.ToString()) ||
                                    schemaConfiguration.Databases[i].ID.Contains(schemaDetails.MetaEngine.ToString())) {

                                    for (int k = 0; k < schemaConfiguration.Databases[i].Upgrades.Length; k++) {
                                        // For example, with dbVersion 2 and upgrades for versions
                                        // 2, 3 and 4, upgrades 3 and 4 run in that order and the
                                        // version row ends at 4. Nothing here sorts the upgrades,
                                        // so the array order decides which version is written
                                        // last.
                                        if (schemaConfiguration.Databases[i].Upgrades[k].Version > dbVersion) {

                                            Trace.WriteLine(string.Format("(MSSql) Upgrading to version [{0}]. Number of steps to execute [{1}] >>",
                                                schemaConfiguration.Databases[i].Upgrades[k].Version,
                                                schemaConfiguration.Databases[i].Upgrades[k].Steps.Length), CATEGORY);

                                            //execute all the steps to get them to the next version
                                            for (int j = 0; j < schemaConfiguration.Databases[i].Upgrades[k].Steps.Length; j++) {
                                                
                                                strCmd = schemaConfiguration.Databases[i].Upgrades[k].Steps[j].SQL.Data;

                                                // For this one configured database ID, the first
                                                // step of the version-4 upgrade goes through
                                                // CreateRoles on its own connection. That step runs
                                                // outside the transaction and is not rolled back
                                                // with it.
                                                if (schemaConfiguration.Databases[i].ID.Equals("LANDETRO.MAR4.MsSql.Audit", StringComparison.InvariantCultureIgnoreCase) &&
                                                    schemaConfiguration.Databases[i].Upgrades[k].Version == 4 && j == 0)
                                                {
                                                    CreateRoles(connectionString, strCmd);
                                                }
                                                else
                                                {

                                                    using (SqlCommand sqlCommand = this.sqlBuilder.PrepareCommand(sqlConnection,
                                                          CommandType.Text, strCmd))
                                                    {
                                                        sqlCommand.Transaction = trans;
                                                        sqlCommand.ExecuteNonQuery();
                                                    }
                                                }

                                                Trace.WriteLine(string.Format("(MSSql) Step [{0}] Completed",
                                                    schemaConfiguration.Databases[i].Upgrades[k].Steps[j].Number), CATEGORY);
                                            }

                                            Trace.WriteLine(string.Format("(MSSql) Upgrade to version [{0}] >> Completed",
                                                schemaConfiguration.Databases[i].Upgrades[k].Version), CATEGORY);

                                            //upgrade the version number in the db
                                            strCmd = string.Format("UPDATE {0} SET version = @version WHERE id = @id ",
                                                QuoteIdentifier(dleTable));

                                            // The version row is updated after every applied
                                            // upgrade, so it always names the last upgrade whose
                                            // steps have run.
                                            using (SqlCommand sqlCommand = this.sqlBuilder.PrepareCommand(sqlConnection,
                                               CommandType.Text, strCmd)) {
                                                sqlCommand.Parameters.AddWithValue("@version", schemaConfiguration.Databases[i].Upgrades[k].Version);
                                                sqlCommand.Parameters.AddWithValue("@id", (object)db_guid ?? string.Empty);
                                                sqlCommand.Transaction = trans;
                                                sqlCommand.ExecuteNonQuery();
                                            }

                                            Trace.WriteLine(string.Format("(MSSql) Version table updated with schema details >> guid [{0}], version [{1}]",
                                                db_guid, schemaConfiguration.Databases[i].Upgrades[k].Version), CATEGORY);
                                        }
                                    }
                                }
                            }

                            // Commits all upgrade steps and version updates together; the
                            // CreateRoles step had already taken effect.
                            trans.Commit();
                            retValue = true;

                            Trace.WriteLine("(MSSql) UpgradeSchema successful", CATEGORY);
                        }
                    }
                    finally
                    {
                        GenerateUserEvent(sqlConnection, false, Store.Audit.TraceAction.None);
                    }
                }
            }
            catch (SqlException ex)
            {
                TraceError("Error: (MSSql) UpgradeSchema. Rolling back ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            }
            catch (DataException ex)
            {
                TraceError("Error: (MSSql) UpgradeSchema. Rolling back ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            }
            catch (Exception ex)
            {
                TraceError("Error: (MSSql) UpgradeSchema. Rolling back ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            }
            finally
            {
                this.sqlBuilder.DisposeContext();
            }

            return retValue;
        }

        /// <summary>
        /// Runs the update scripts of the configuration entry whose ID exactly equals schemaGuid,
        /// in one transaction. Each named step first gets a pre-check: for procedures and functions
        /// it drops the existing object so it can be recreated, and for tables it skips the step
        /// when the table already has a guid column. Steps without a name always run. It returns
        /// true after commit and throws ManagementException on failure, except for SQL error 2714,
        /// which is swallowed so the method returns false.
        /// </summary>
        public bool UpdateSchema(string connectionString, Schema schemaConfiguration, string schemaGuid)
        {
            string strCmd = null;
            bool retValue = false;
            object result = null;
            string strFilter = string.Empty; string strSearch = string.Empty;

            try
            {
                Trace.WriteLine("(MSSql) UpdateSchema()", CATEGORY);

                using (SqlConnection sqlConnection = this.sqlBuilder.CreateConnection(connectionString, true))
                {
                    sqlConnection.Open();

                    try
                    {
                        GenerateUserEvent(sqlConnection, true, Store.Audit.TraceAction.UpdateSchema);

                        using (SqlTransaction trans = sqlConnection.BeginTransaction())
                        {
                            //determine where the update script matches the schema guid
                            for (int i = 0; i < schemaConfiguration.Databases.Length; i++)
                            {
                                // Exact match on ID, unlike the Contains matching used by the
                                // other script methods.
                                if (schemaConfiguration.Databases[i].ID.CompareTo(schemaGuid) == 0)
                                {
                                    for (int k = 0; k < schemaConfiguration.Databases[i].Updates.Length; k++)
                                    {                                      
                                        Trace.WriteLine(string.Format("(MSSql) Executing update [{0}]. Number of steps to execute [{1}] >>",
                                            schemaConfiguration.Databases[i].Updates[k].Number,
                                            schemaConfiguration.Databases[i].Updates[k].Steps.Length), CATEGORY);

                                        //execute all the steps to get them to the specified version
                                        for (int j = 0; j < schemaConfiguration.Databases[i].Updates[k].Steps.Length; j++)
                                        {
                                            // result is reset for every step, so a value left over
                                            // from a previous step cannot cause this step to be
                                            // skipped.
                                            result = null;

                                            // Only steps that carry a Name get a pre-check. Their
                                            // Type decides which check runs, compared
                                            // case-insensitively through ToLower.
                                            if (schemaConfiguration.Databases[i].Updates[k].Steps[j].Name != null)
                                            {
                                                #region ProcedureExists
                                                // The batch drops the procedure if present and
                                                // returns no result set. ExecuteScalar then yields
                                                // null, so the step's script always runs afterwards
                                                // and recreates it.
                                                if (schemaConfiguration.Databases[i].Updates[k].Steps[j].Type.ToLower().CompareTo("procedure") == 0)
                                                {
                                                    strCmd = string.Format("IF EXISTS (Select name from sysobjects where name = N'{0}' AND type = 'P')" +
                                                    "DROP PROCEDURE {0}", schemaConfiguration.Databases[i].Updates[k].Steps[j].Name);
                                                }
                                                #endregion ProcedureExists

                                                #region FunctionExists
                                                else if (schemaConfiguration.Databases[i].Updates[k].Steps[j].Type.ToLower().CompareTo("function") == 0)
                                                {
                                                    // Unlike the procedure check, sysobjects is searched
                                                    // by name alone, without a type filter.
                                                    strCmd = string.Format("IF EXISTS (Select name from sysobjects where name = N'{0}')" +
                                                    "DROP FUNCTION {0}", schemaConfiguration.Databases[i].Updates[k].Steps[j].Name);
                                                }
                                                #endregion FunctionExists

                                                #region ColumnExists
                                                else if (schemaConfiguration.Databases[i].Updates[k].Steps[j].Type.ToLower().CompareTo("table") == 0)
                                                {
                                                    // sp_columns returns a row only when the table has a
                                                    // column named guid. A row makes ExecuteScalar
                                                    // non-null, and the step is skipped as already
                                                    // applied.
                                                    strCmd = string.Format("Exec sp_columns @table_name = {0}, @column_name = 'guid'",
                                                        schemaConfiguration.Databases[i].Updates[k].Steps[j].Name);

                                                    strFilter = schemaConfiguration.Databases[i].Updates[k].Steps[j].Name;
                                                } 
                                                #endregion ColumnExists

                                                else { Debug.Assert(false); }

                                                using (SqlCommand sqlCommand = this.sqlBuilder.PrepareCommand(sqlConnection,
                                                                CommandType.Text, strCmd))
                                                {
                                                    sqlCommand.Transaction = trans;
                                                    // Runs inside the transaction so that a drop and the
                                                    // re-creation after it commit or roll back together.
                                                    result = sqlCommand.ExecuteScalar();
                                                }
                                            }

                                            // Null covers both unnamed steps and drop checks. Only
                                            // a table that already has a guid column leads to the
                                            // skip branch.
                                            if (result == null)
                                            {
                                                strCmd = schemaConfiguration.Databases[i].Updates[k].Steps[j].SQL.Data;

                                                using (SqlCommand sqlCommand = this.sqlBuilder.PrepareCommand(sqlConnection,
                                                        CommandType.Text, strCmd))
                                                {
                                                    sqlCommand.Transaction = trans;
                                                    sqlCommand.ExecuteNonQuery();
                                                }

                                                Trace.WriteLine(string.Format("(MSSql) Step [{0}] Completed",
                                                    schemaConfiguration.Databases[i].Updates[k].Steps[j].Number), CATEGORY);
                                            }
                                            else
                                            {
                                                Trace.WriteLine(string.Format("(MSSql) Step [{0}] Object [{1}] already exists >> Skipping ",
                                                    schemaConfiguration.Databases[i].Updates[k].Steps[j].Number,
                                                    schemaConfiguration.Databases[i].Updates[k].Steps[j].Name), CATEGORY);
                                            }
                                        }

                                        Trace.WriteLine(string.Format("(MSSql) Update schema >> Completed"), CATEGORY);
                                    }
                                }
                            }

                            trans.Commit();
                            retValue = true;

                            Trace.WriteLine("(MSSql) UpdateSchema successful", CATEGORY);
                        }
                    }
                    finally
                    {
                        GenerateUserEvent(sqlConnection, false, Store.Audit.TraceAction.None);
                    }
                }
            }
            catch (SqlException ex)
            {
                // Error 2714 is not rethrown: the method falls through to return false, and the
                // uncommitted transaction has been rolled back by disposal. Every other SQL error
                // becomes QueryFailed.
                if (ex.Number != 2714)
                {
                    TraceError("Error: (MSSql) UpdateSchema. Rolling back ", ex);
                    throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
                }
            }
            catch (DataException ex)
            {
                TraceError("Error: (MSSql) UpdateSchema. Rolling back ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            }
            catch (Exception ex)
            {
                TraceError("Error: (MSSql) UpdateSchema. Rolling back ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            }
            finally
            {
                this.sqlBuilder.DisposeContext();
            }

            return retValue;
        }

        /// <summary>
        /// Drops the configured foreign keys, tables, stored procedures and functions of every
        /// matching configuration entry in one transaction. It drops keys first, so tables are no
        /// longer referenced when they are dropped. Objects that do not exist are skipped and
        /// logged as NotFound. It returns true after commit and throws ManagementException on
        /// failure.
        /// </summary>
        public bool DeleteSchema(string connectionString, Schema schemaConfiguration, SchemaDetails schemaDetails) {
            string strCmd = null;
            bool retValue = false;
            object result = null;
            string strFilter = string.Empty;
            // One DataTable serves the whole key loop. Fill appends the rows of every sp_fkeys
            // call, so each FK_NAME filter below searches all rows fetched so far, not just the
            // current table's keys.
            DataTable dtFK = new DataTable();
            bool FKFound = false;
            string db_guid = schemaDetails.SchemaGuid;

            try {
                Trace.WriteLine("(MSSql) DeleteSchema()", CATEGORY);

                using (SqlConnection sqlConnection = this.sqlBuilder.CreateConnection(connectionString, true)) {
                    sqlConnection.Open();

                    try {
                        GenerateUserEvent(sqlConnection, true, Store.Audit.TraceAction.DeleteSchema);

                        using (SqlTransaction trans = sqlConnection.BeginTransaction()) {
                            for (int i = 0; i < schemaConfiguration.Databases.Length; i++) {

                                if (schemaConfiguration.Databases[i].ID.Contains(schemaDetails.DbType.ToString()) ||
                                    schemaConfiguration.Databases[i].ID.Contains(schemaDetails.MetaEngine.ToString())) {

                                    #region DELETE FKS

                                    Trace.WriteLine("(MSSql) Delete Foreign Keys >>", CATEGORY);

                                    // Each configured key is checked against sp_fkeys before any
                                    // ALTER TABLE, so a key that is absent is reported rather than
                                    // causing an error.
                                    for (int k = 0; k < schemaConfiguration.Databases[i].Foreign_Keys.Length; k++) {
                                        // sp_fkeys with only @fktable_name lists the foreign keys
                                        // defined on that table, including their FK_NAME.
                                        strCmd = string.Format("exec sp_fkeys @fktable_name = N'{0}'",
                                            schemaConfiguration.Databases[i].Foreign_Keys[k].Table);

                                        using (SqlDataAdapter sqlDA = new SqlDataAdapter(strCmd, sqlConnection)) {
                                            sqlDA.SelectCommand.Transaction = trans;

                                            // The adapter's select command must join the open
                                            // transaction, or SqlClient rejects it while trans is
                                            // pending.
                                            sqlDA.Fill(dtFK);

                                            strFilter = string.Format("FK_NAME = '{0}'", schemaConfiguration.Databases[i].Foreign_Keys[k].Name);

                                            DataRow[] rows = dtFK.Select(strFilter);

                                            // A matching FK_NAME row means the constraint exists,
                                            // so it is dropped inside the transaction.
                                            if (rows.Length > 0) {
                                                strCmd = string.Format("ALTER TABLE {0} DROP CONSTRAINT {1}",
                                                    schemaConfiguration.Databases[i].Foreign_Keys[k].Table, schemaConfiguration.Databases[i].Foreign_Keys[k].Name);

                                                using (SqlCommand cmd = this.sqlBuilder.PrepareCommand(sqlConnection, CommandType.Text, strCmd)) {
                                                    cmd.Transaction = trans;
                                                    cmd.ExecuteNonQuery();
                                                }

                                                FKFound = true;
                                            } else {
                                                FKFound = false;
                                            }
                                        }

                                        Trace.WriteLine(string.Format("(MSSql) Foreign key [{0}] on table [{1}] >> Deleted [{2}]",
                                            schemaConfiguration.Databases[i].Foreign_Keys[k].Name,
                                            schemaConfiguration.Databases[i].Foreign_Keys[k].Table,
                                            FKFound ? "OK" : "NotFound"), CATEGORY);
                                    }

                                    #endregion DELETE FKS


                                    #region DELETE TABLES

                                    Trace.WriteLine("(MSSql) Delete Tables >>", CATEGORY);
                                    result = null;

                                    for (int k = 0; k < schemaConfiguration.Databases[i].Tables.Length; k++) {
                                        // The batch either drops the table, producing no result
                                        // set so ExecuteScalar returns null, or selects 1 when the
                                        // table is absent. That is why null is logged as OK and
                                        // any value as NotFound.
                                        strCmd = string.Format("IF EXISTS (Select name from sysobjects where name = N'{0}' AND type='U')BEGIN DROP TABLE {0} END ELSE Select 1",
                                            schemaConfiguration.Databases[i].Tables[k].Name);

                                        using (SqlCommand sqlCommand = this.sqlBuilder.PrepareCommand(sqlConnection,
                                            CommandType.Text, strCmd)) {
                                            sqlCommand.Transaction = trans;
                                            result = sqlCommand.ExecuteScalar();
                                        }

                                        Trace.WriteLine(string.Format("(MSSql) Table [{0}] >> Deleted [{1}]",
                                            schemaConfiguration.Databases[i].Tables[k].Name,
                                            result == null ? "OK" : "NotFound"), CATEGORY);
                                    }

                                    #endregion DELETE TABLES


                                    #region DELETE STORED PROCEDURES

                                    Trace.WriteLine("(MSSql) Delete Stored Procedures >>", CATEGORY);
                                    result = null;

                                    for (int k = 0; k < schemaConfiguration.Databases[i].StoredProcs.Length; k++) {
                                        // The same null-versus-1 convention as for tables, limited
                                        // to procedure objects by type='P'.
                                        strCmd = string.Format("IF EXISTS (Select name from sysobjects where name = N'{0}' AND type='P')BEGIN DROP PROCEDURE {0} END ELSE Select 1",
                                            schemaConfiguration.Databases[i].StoredProcs[k].Name);

                                        using (SqlCommand sqlCommand = this.sqlBuilder.PrepareCommand(sqlConnection,
                                            CommandType.Text, strCmd)) {
                                            sqlCommand.Transaction = trans;
                                            result = sqlCommand.ExecuteScalar();
                                        }

                                        Trace.WriteLine(string.Format("(MSSql) Stored Procedure [{0}] >> Deleted [{1}]",
                                            schemaConfiguration.Databases[i].StoredProcs[k].Name,
                                            result == null ? "OK" : "NotFound"), CATEGORY);
                                    }

                                    #endregion DELETE STORED PROCEDURES


                                    #region DELETE FUNCTIONS

                                    Trace.WriteLine("(MSSql) Delete Functions >>", CATEGORY);
                                    result = null;

                                    for (int k = 0; k < schemaConfiguration.Databases[i].Functions.Length; k++) {
                                        // Functions are matched by name without a type filter,
                                        // with the same result convention.
                                        strCmd = string.Format("IF EXISTS (Select name from sysobjects where name = N'{0}')BEGIN DROP FUNCTION {0} END ELSE Select 1",
                                            schemaConfiguration.Databases[i].Functions[k].Name);

                                        using (SqlCommand sqlCommand = this.sqlBuilder.PrepareCommand(sqlConnection,
                                            CommandType.Text, strCmd)) {
                                            sqlCommand.Transaction = trans;
                                            result = sqlCommand.ExecuteScalar();
                                        }

                                        Trace.WriteLine(string.Format("(MSSql) Function [{0}] >> Deleted [{1}]",
                                            schemaConfiguration.Databases[i].Functions[k].Name,
                                            result == null ? "OK" : "NotFound"), CATEGORY);
                                    }

                                    #endregion DELETE FUNCTIONS
                                }
                            }

                            // All drops commit together; any earlier failure leaves every object
                            // in place.
                            trans.Commit();
                            retValue = true;

                            Trace.WriteLine("(MSSql) DeleteSchema successful", CATEGORY);
                        }
                    }
                    finally
                    {
                        GenerateUserEvent(sqlConnection, false, Store.Audit.TraceAction.None);
                    }
                }
            }
            catch (SqlException ex)
            {
                TraceError("Error: (MSSql) DeleteSchema. Rolling back ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            }
            catch (DataException ex)
            {
                TraceError("Error: (MSSql) DeleteSchema. Rolling back ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            }
            catch (Exception ex)
            {
                TraceError("Error: (MSSql) DeleteSchema. Rolling back ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            }
            finally
            {
                this.sqlBuilder.DisposeContext();
            }

            return retValue;
        }

        /// <summary>
        /// Recomputes the token hash stored for every user. The full-access entry (key 0) and each
        /// user from dbo.DumpUsers get a token from HashCallback, written back through
        /// dbo.UpdateUser in one transaction. It returns true after commit and throws
        /// ManagementException on failure.
        /// </summary>
        public bool UpdateTokens(string connectionString, SchemaDetails schemaDetails) {
            bool retValue = false;
            Hashtable users = new Hashtable();
            // Key 0 is seeded before the users are read, so the full-access token is always
            // written along with the real users.
            users.Add(0, "FULLACCESS");
            try {
                Trace.WriteLine("(MSSql) UpdateTokens", CATEGORY);

                using (SqlConnection sqlConnection = this.sqlBuilder.CreateConnection(connectionString, true)) {
                    sqlConnection.Open();
                    try {
                        GenerateUserEvent(sqlConnection, true, Store.Audit.TraceAction.UpdateTokens);
                        using (SqlTransaction trans = sqlConnection.BeginTransaction()) {
                            using (SqlCommand sqlCommand = this.sqlBuilder.PrepareCommand(sqlConnection,
                                "dbo.DumpUsers" )) {

                                sqlCommand.Transaction = trans;

                                using (IDataReader reader = sqlCommand.ExecuteReader(CommandBehavior.SingleResult)) {
                                    while (reader.Read()) {
                                        // Users are read in full before any update. The reader is
                                        // closed at the end of its using block, and a
                                        // SqlConnection without MARS cannot run another command
                                        // while a reader is open.
                                        int user_id = reader.GetInt32(reader.GetOrdinal("usrId"));
                                        string name = reader.GetString(reader.GetOrdinal("name"));
                                        // Hashtable.Add throws on a duplicate key. A user id
                                        // returned twice, or a user with id 0, raises
                                        // ArgumentException, and the generic catch turns it into
                                        // ManagementException.
                                        users.Add(user_id, name);
                                    }
                                }

                                Trace.WriteLine(string.Format("(MSSql) Number of users found [{0}] ", users.Count), CATEGORY);
                            }

                            // One command object serves every user, with its parameters added
                            // again on each pass of the loop.
                            using(SqlCommand sqlCmd = this.sqlBuilder.PrepareCommand(sqlConnection,"dbo.UpdateUser")){
                                foreach (object key in users.Keys) {
                                    // The stored name is hashed, and the literal FULLACCESS maps
                                    // to the full-access token instead of a hash. See
                                    // HashCallback.
                                    AdaToken token = this.HashCallback(users[key].ToString());

                                    // The key is boxed as object in the Hashtable, so it is
                                    // unboxed back to int here.
                                    this.sqlBuilder.AddParamToSqlCmd(sqlCmd, "@usrId", SqlDbType.Int, 0,
                                        ParameterDirection.Input, (int)key);

                                    this.sqlBuilder.AddParamToSqlCmd(sqlCmd, "@hash", SqlDbType.BigInt, 0,
                                        ParameterDirection.Input, (long)token);

                                    sqlCmd.Transaction = trans;

                                    sqlCmd.ExecuteNonQuery();
                                }
                        
                            }

                            trans.Commit();
                            retValue = true;
                            Trace.WriteLine("(MSSql) UpdateTokens successful", CATEGORY);
                        }
                    }
                    finally
                    {
                        GenerateUserEvent(sqlConnection, false, Store.Audit.TraceAction.None);
                    }
                }
            } catch (SqlException ex) {
                TraceError("Error: (MSSql) UpdateTokens. Rolling back. Error execute: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            } catch (DataException ex) {
                TraceError("Error: (MSSql) UpdateTokens. Rolling back. Error execute: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            } catch (Exception ex) {
                TraceError("Error: (MSSql) UpdateTokens. Rolling back. Error execute: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            } finally {
                this.sqlBuilder.DisposeContext();
            }

            return retValue;
        }

        /// <summary>
        /// Re-synchronises stored folder records with the current folder trees. It loads every
        /// user's stored folders from dbo.DumpTagUsers, fetches each user's live folders through
        /// CoreFolderLister, and for each stored folder writes the first live folder that matches
        /// by id or by path through dbo.UpdateUserFolders. All writes share one transaction; it
        /// returns true after commit and throws ManagementException on failure.
        /// </summary>
        public bool UpdateFolders(string connectionString, SchemaDetails schemaDetails) {

            bool retValue = false;
            Dictionary<string, List<Folder>> users = new Dictionary<string, List<Folder>>();
            try {
                Trace.WriteLine("(MSSql) UpdateFolders", CATEGORY);
                // The lister is created before the connection opens, so a failure here is
                // converted by the catches without any audit event being written.
                CoreFolderLister emailMessages = CoreFolderLister.CreateInstance();

                using (SqlConnection sqlConnection = this.sqlBuilder.CreateConnection(connectionString, true)) {
                    sqlConnection.Open();
                    try {
                        GenerateUserEvent(sqlConnection, true, Store.Audit.TraceAction.UpdateFolders);
                        
                        using (SqlTransaction trans = sqlConnection.BeginTransaction())
                        {
                            
                            //extract folders from the unicode database
                            using (SqlCommand sqlCommand = this.sqlBuilder.PrepareCommand(sqlConnection,
                                "dbo.DumpTagUsers")) {

                                sqlCommand.Transaction = trans;

                                // All rows are buffered into the dictionary first. The updates
                                // below need the same connection, which cannot run them while this
                                // reader is open.
                                using (IDataReader reader = sqlCommand.ExecuteReader(CommandBehavior.SingleResult)) {
                                    string userId = string.Empty;
                                    while (reader.Read()) {
                                        userId = reader.GetString(reader.GetOrdinal("UserGuid"));
                                        // FolderId is stored as bytes. It is decoded as UTF-8 and
                                        // trimmed so that it can be compared with the live
                                        // folder's id string.
                                        string folderId = Encoding.UTF8.GetString((byte[])reader.GetValue(reader.GetOrdinal("FolderId"))).Trim();
                                        string folder = (string)reader.GetString(reader.GetOrdinal("FolderValue"));

                                        if (!users.ContainsKey(userId)) {
                                            users.Add(userId, new List<Folder>());
                                        }

                                        // Stored folders carry only id and path; the null
                                        // arguments leave the other Folder fields empty.
                                        users[userId].Add(new Folder(folderId, (string)null, folder, (DateTime?)null));
                                    }
                                }

                                Trace.WriteLine(string.Format("(MSSql) Number of users found [{0}] ", users.Count), CATEGORY);
                            }

                            //update paths for the appropriate folders using the trees extracted from MS Store
                            foreach (KeyValuePair<string, List<Folder>> ctrUsers in users) {

                                List<Folder> oldfoldersList = ctrUsers.Value;

                                // Called once per user. A null list means no live folders are
                                // available, and that user is skipped without changes.
                                List<Folder> newfoldersList = emailMessages.ListAllFolders(ctrUsers.Key);

                                if (newfoldersList != null) {

                                    foreach (Folder oldfolder in oldfoldersList) {

                                        // The first live folder whose id or path matches
                                        // (case-insensitive) wins, and the break below stops the
                                        // search. For example, a folder renamed but keeping its id
                                        // is matched by id, and its stored path is replaced by the
                                        // new one.
                                        foreach(Folder newfolder in newfoldersList){

                                            //if Id or path match
                                            if (newfolder.FolderId.Equals(oldfolder.FolderId, StringComparison.InvariantCultureIgnoreCase)
                                                || newfolder.FolderValue.Equals(oldfolder.FolderValue, StringComparison.InvariantCultureIgnoreCase)) {

                                                // The update is sent with the live folder's id, path
                                                // and date, so both a changed path and a changed id
                                                // are written back.
                                                using (SqlCommand sqlCmd = this.sqlBuilder.PrepareCommand(sqlConnection, "dbo.UpdateUserFolders")) {

                                                    this.sqlBuilder.AddParamToSqlCmd(sqlCmd, "@usrId", SqlDbType.NVarChar, 255,
                                                        ParameterDirection.Input, ctrUsers.Key);

                                                    // The id goes back as UTF-8 bytes in a 44-byte
                                                    // binary parameter, mirroring how FolderId was
                                                    // decoded when read.
                                                    this.sqlBuilder.AddParamToSqlCmd(sqlCmd, "@containerKey", SqlDbType.Binary, 44,
                                                        ParameterDirection.Input, Encoding.UTF8.GetBytes(newfolder.FolderId));

                                                    this.sqlBuilder.AddParamToSqlCmd(sqlCmd, "@tagValue", SqlDbType.NVarChar, 500,
                                                        ParameterDirection.Input, newfolder.FolderValue);

                                                    this.sqlBuilder.AddParamToSqlCmd(sqlCmd, "@date", SqlDbType.DateTime, 0,
                                                        ParameterDirection.Input, newfolder.FolderDate);

                                                    sqlCmd.Transaction = trans;

                                                    sqlCmd.ExecuteNonQuery();

                                                    Trace.WriteLine(string.Format("(MSSql) Folder [{0}] [{1}] updated in database [{2}] with path [{3}]",
                                                       newfolder.FolderId, oldfolder.FolderValue, schemaDetails.DbGuid, newfolder.FolderValue), CATEGORY);
                                                }

                                                // Only one update per stored folder, even if several
                                                // live folders would match.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            trans.Commit();
                            retValue = true;
                            Trace.WriteLine("(MSSql) UpdateFolders successful", CATEGORY);
                        }

                    }
                    finally
                    {
                        GenerateUserEvent(sqlConnection, false, Store.Audit.TraceAction.None);
                    }
                }
            } catch (SqlException ex) {
                TraceError("Error: (MSSql) UpdateFolders. Rolling back. Error execute: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            } catch (DataException ex) {
                TraceError("Error: (MSSql) UpdateFolders. Rolling back. Error execute: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            } catch (Exception ex) {
                TraceError("Error: (MSSql) UpdateFolders. Rolling back. Error execute: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            } finally {
                this.sqlBuilder.DisposeContext();
            }

            return retValue;
        }

		/// <summary>
		/// Creates the archiving login by calling dbo.AddArchivingLogin with the login and
		/// password, outside any transaction. It returns true on success and throws
		/// ManagementException on failure; the password is masked in the trace.
		/// </summary>
		public bool CreateArchivingUser(string connectionString, string login, string password, SchemaDetails schemaDetails)
		{
			bool retValue = false;

			try
			{
				Trace.WriteLine(string.Format("(MSSql) CreateArchivingUser: login [{0}], password [*****]",
					login), CATEGORY);

				using (SqlConnection sqlConnection = this.sqlBuilder.CreateConnection(connectionString, true))
				{
					sqlConnection.Open();

					try
					{
						GenerateUserEvent(sqlConnection, true, Store.Audit.TraceAction.CreateArchiveUser);

						// The procedure must already exist in the connection's database; it is
						// called with 128-character NVarChar parameters.
						using (SqlCommand sqlCommand = this.sqlBuilder.PrepareCommand(sqlConnection, "dbo.AddArchivingLogin"))
						{
							this.sqlBuilder.AddParamToSqlCmd(sqlCommand, "@loginName", SqlDbType.NVarChar, 128,
								ParameterDirection.Input, login);

							this.sqlBuilder.AddParamToSqlCmd(sqlCommand, "@loginPass", SqlDbType.NVarChar, 128,
								ParameterDirection.Input, password);

							sqlCommand.ExecuteNonQuery();
						}

						Trace.WriteLine("(MSSql) Archiving login successfully added", CATEGORY);

						retValue = true;
					}
					finally
					{
						GenerateUserEvent(sqlConnection, false, Store.Audit.TraceAction.None);
					}
				}
			}
			catch (SqlException ex)
			{
				TraceError("Error: (MSSql) CreateArchivingUser. Error execute: ", ex);
				throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
			}
			catch (DataException ex)
			{
				TraceError("Error: (MSSql) CreateArchivingUser. Error execute: ", ex);
				throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
			}
			catch (Exception ex)
			{
				TraceError("Error: (MSSql) CreateArchivingUser. Error execute: ", ex);
				throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
			}
			finally
			{
				this.sqlBuilder.DisposeContext();
			}

			return retValue;
		}

		/// <summary>
		/// Same pattern as CreateArchivingUser, but calls dbo.AddBrowsingLogin and records a
		/// CreateBrowseUser audit action.
		/// </summary>
		public bool CreateBrowsingUser(string connectionString, string login, string password, SchemaDetails schemaDetails)
		{
			bool retValue = false;

			try
			{
				Trace.WriteLine(string.Format("(MSSql) CreateBrowsingUser: login [{0}], password [*****]",
					login), CATEGORY);

				using (SqlConnection sqlConnection = this.sqlBuilder.CreateConnection(connectionString, true))
				{
					sqlConnection.Open();

					try
					{
						GenerateUserEvent(sqlConnection, true, Store.Audit.TraceAction.CreateBrowseUser);

						using (SqlCommand sqlCommand = this.sqlBuilder.PrepareCommand(sqlConnection, "dbo.AddBrowsingLogin"))
						{
							this.sqlBuilder.AddParamToSqlCmd(sqlCommand, "@loginName", SqlDbType.NVarChar, 128,
								ParameterDirection.Input, login);

							this.sqlBuilder.AddParamToSqlCmd(sqlCommand, "@loginPass", SqlDbType.NVarChar, 128,
								ParameterDirection.Input, password);

							sqlCommand.ExecuteNonQuery();
						}

						Trace.WriteLine("(MSSql) Browsing login successfully added", CATEGORY);

						retValue = true;
					}
					finally
					{
						GenerateUserEvent(sqlConnection, false, Store.Audit.TraceAction.None);
					}
				}
			}
			catch (SqlException ex)
			{
				TraceError("Error: (MSSql) CreateBrowsingUser. Error execute: ", ex);
				throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
			}
			catch (DataException ex)
			{
				TraceError("Error: (MSSql) CreateBrowsingUser. Error execute: ", ex);
				throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
			}
			catch (Exception ex)
			{
				TraceError("Error: (MSSql) CreateBrowsingUser. Error execute: ", ex);
				throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
			}
			finally
			{
				this.sqlBuilder.DisposeContext();
			}

			return retValue;
		}

		/// <summary>
		/// Delegates to MsSqlSchemaTest.TestArchiving; exceptions pass through unchanged.
		/// </summary>
		public void TestArchivingUser(string connectionString, SchemaDetails schemaDetails)
		{
            MsSqlSchemaTest schemaTest = new MsSqlSchemaTest(connectionString);
            schemaTest.TestArchiving();
		}

		/// <summary>
		/// Delegates to MsSqlSchemaTest.TestBrowsing; exceptions pass through unchanged.
		/// </summary>
		public void TestBrowsingUser(string connectionString, SchemaDetails schemaDetails)
		{
            MsSqlSchemaTest schemaTest = new MsSqlSchemaTest(connectionString);
            schemaTest.TestBrowsing();
		}

        #endregion New and Modified Schema Provider Methods

		//made this a verify operation because there can be different versions on the server/db        
        public DatabaseDetails[] GetDatabases(string connectionString, SchemaDetails schemaDetails) {
            // Lists the server's non-system databases with sp_databases and keeps those whose
            // version table holds a row for the schema id with a version above 0. When that check
            // fails and schemaDetails.DbVersion is 0, it also keeps databases with no user tables,
            // marking them as new. The result holds only supported or new databases.
            string tmpSvrDbName = null;
            string tmpSvrDbSize = null;
                        
            List<DatabaseDetails> list = new List<DatabaseDetails>();

            List<DatabaseDetails> supportedDb = new List<DatabaseDetails>();

            string cmd = string.Empty;
            int val = 0;
            object result = null;

            Trace.WriteLine("(MSSql) Get Database List >> ", CATEGORY);

            try {
                using (SqlConnection sqlConnection = this.sqlBuilder.CreateConnection(connectionString, true)) {
                    sqlConnection.Open();

                    try {
                        GenerateUserEvent(sqlConnection, true, Store.Audit.TraceAction.GetDatabases);

                        // sp_databases returns one row per database, with DATABASE_NAME and
                        // DATABASE_SIZE in kilobytes.
                        using (SqlCommand sqlCommand = this.sqlBuilder.PrepareCommand(sqlConnection,
                            "sp_databases")) {

                            using (IDataReader reader = sqlCommand.ExecuteReader(CommandBehavior.SingleResult)) {
                                while (reader.Read()) {
                                    tmpSvrDbName = reader.GetString(reader.GetOrdinal("DATABASE_NAME"));
                                    // Kilobytes are divided by 1024 and rounded to two decimals
                                    // away from zero. For example, 1536 becomes "1.5 MB" and 5120
                                    // becomes "5 MB".
                                    tmpSvrDbSize = string.Format("{0} MB", Math.Round((reader.GetInt32(reader.GetOrdinal("DATABASE_SIZE")) / 1024f), 2, MidpointRounding.AwayFromZero));

                                    DatabaseDetails dbDetails = new DatabaseDetails(tmpSvrDbName, tmpSvrDbSize, false);

                                    // IndexOf returns -1 only when the name is not part of
                                    // SYSTEM_DBS. For example, "msdb" is found and skipped, while
                                    // "Sales" gives -1 and is kept.
                                    if (SYSTEM_DBS.IndexOf(tmpSvrDbName) == -1) {
                                        list.Add(dbDetails);
                                    }
                                }

                                Trace.WriteLine(string.Format("(MSSql) Total Number of databases found [{0}]",
                                    list.Count), MsSqlSchemaProvider.CATEGORY);
                            }
                        }

                        //now check if db is supported

                        SqlParameter param = null;

                        // Each candidate is queried on the same connection, one at a time.
                        for (int i = 0; i < list.Count; i++) {
                            // A new parameter object is built for every database, because the
                            // catch below moves it from cmd1 to cmd2.
                            param = new SqlParameter("@dbName", list[i].DbName);
                            param.SqlDbType = SqlDbType.NVarChar;
                            param.Size = 128;

                            using (SqlCommand cmd1 = sqlConnection.CreateCommand()) {
                                try {

                                    // The database and table names can only enter the query as
                                    // identifiers. They are bracket-quoted with QUOTENAME and
                                    // spliced into dynamic SQL run by sp_executesql, while the id
                                    // pattern stays a real parameter.
                                    cmd1.CommandText = "DECLARE @databaseName sysname " +
                                    "SELECT @databaseName = QUOTENAME(@dbName) " +
                                    "DECLARE @sql nvarchar(4000) " +
                                    "SET @sql = N'SELECT version FROM ' + @databaseName + N'..' + QUOTENAME(@tableName) + N' WHERE id LIKE @idPattern' " +
                                    "EXEC sp_executesql @sql, N'@idPattern nvarchar(4000)', @idPattern = @schemaId";

                                    cmd1.CommandType = CommandType.Text;
                                    cmd1.Parameters.Add(param);
                                    cmd1.Parameters.AddWithValue("@tableName", (object)schemaDetails.DleTable ?? string.Empty);
                                    // The trailing % makes this a prefix match, so any id starting
                                    // with the schema id counts.
                                    cmd1.Parameters.AddWithValue("@schemaId", schemaDetails.SchemaGuid + "%");

                                    result = cmd1.ExecuteScalar();
                                    // No matching row gives null, which Convert.ToInt32 turns into
                                    // 0. The database is then listed as not supported without
                                    // reaching the catch.
                                    val = Convert.ToInt32(result);

                                    // Only a positive version counts as supported; 0 or a negative
                                    // value is reported as not supported.
                                    if (val > 0) {
                                        supportedDb.Add(new DatabaseDetails(list[i].DbName, list[i].Size, false));

                                        Trace.WriteLine(string.Format("(MSSql) Database [{0}], version [{1}] supported",
                                            list[i].DbName, val), MsSqlSchemaProvider.CATEGORY);
                                    }
                                    else {
                                        Trace.WriteLine(string.Format("(MSSql) Database [{0}], version [{1}] not supported",
                                            list[i].DbName, val), MsSqlSchemaProvider.CATEGORY);
                                    }
                                } catch (Exception ex) {


                                    // A failed version query, such as for a database without the
                                    // version table, gets a second chance only when DbVersion is
                                    // 0. Otherwise the database is just traced below.
                                    if (schemaDetails.DbVersion == 0) {

                                        //when there was no guid check to see if a db is a bradatro 2.5 db
                                        //check to see if it has a users table

                                        Trace.WriteLine(string.Format("(MSSql) Version check failed for database [{0}]. {1}",
                                            list[i].DbName, ex.Message), MsSqlSchemaProvider.CATEGORY);

                                        result = null;

                                        //we're skipping this iteration
                                        cmd1.Parameters.Remove(param);

                                        // cmd1.Parameters.Remove runs first because a SqlParameter
                                        // can belong to only one command's collection; adding it
                                        // to cmd2 while it is still in cmd1 throws.
                                        using (SqlCommand cmd2 = sqlConnection.CreateCommand()) {
                                            // Counts base tables in the candidate database through
                                            // its INFORMATION_SCHEMA, leaving out dtproperties.
                                            cmd2.CommandText = "DECLARE @databaseName sysname " +
                                                "SELECT @databaseName = QUOTENAME(@dbName) " +
                                                "EXEC ('SELECT Count(*) FROM '+@databaseName+'.INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = ''BASE TABLE'' AND TABLE_NAME != ''dtproperties'' ')";

                                            cmd2.CommandType = CommandType.Text;
                                            cmd2.Parameters.Add(param);

                                            // COUNT(*) comes back as int, so the direct cast
                                            // holds.
                                            val = (int)cmd2.ExecuteScalar();

                                            //db is empty
                                            if (val == 0) {
                                                // An empty database is listed with the third
                                                // argument true, marking it as a new database that
                                                // can receive a schema.
                                                supportedDb.Add(new DatabaseDetails(list[i].DbName, list[i].Size, true));

                                                Trace.WriteLine(string.Format("(MSSql) New database [{0}] added to supported db list",
                                                    list[i].DbName), MsSqlSchemaProvider.CATEGORY);
                                            }
                                        }

                                        // continue skips the "not listed" trace whether or not the
                                        // database turned out to be empty.
                                        continue;
                                    }

                                    // Reached only when DbVersion is not 0, so a database without
                                    // a readable version row is never offered in that case.
                                    Trace.WriteLine(string.Format("(MSSql) New db [{0}] not listed when attaching a bradatro 3 db",
                                        list[i].DbName), MsSqlSchemaProvider.CATEGORY);
                                }
                            }
                        }

                        Trace.WriteLine(string.Format("(MSSql) [{0}] supported databases found", supportedDb.Count),
                            MsSqlSchemaProvider.CATEGORY);
                    }
                    finally
                    {
                        GenerateUserEvent(sqlConnection, false, Store.Audit.TraceAction.None);
                    }
                }
            } catch (SqlException ex) {
                TraceError("Error: (MSSql) Get Databases. Error execute: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            } catch (DataException ex) {
                TraceError("Error: (MSSql) Get Databases. Error execute: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            } catch (Exception ex) {
                TraceError("Error: (MSSql) Get Databases. Error execute: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            } finally {
                this.sqlBuilder.DisposeContext();
            }

            return supportedDb.ToArray();
        }

        /// <summary>
        /// Enumerates SQL Server instances visible on the network with SqlDataSourceEnumerator and
        /// returns them as server or server\instance names. Any failure is wrapped as QueryFailed.
        /// </summary>
        public string[] GetServers(SchemaDetails schemaDetails) {
            DataTable dtServers = null;
            List<string> svrs = new List<string>();

            Trace.WriteLine("(MSSql) Getting Server List >> ", CATEGORY);

            try {
                System.Data.Sql.SqlDataSourceEnumerator enumerator = System.Data.Sql.SqlDataSourceEnumerator.Instance;

                dtServers = enumerator.GetDataSources();

                for (int i = 0; i < dtServers.Rows.Count; i++) {
                    // Column 0 is the server name and column 1 the instance name. For example,
                    // HOST with instance SQLEXPRESS becomes HOST\SQLEXPRESS, while an empty
                    // instance name leaves just HOST.
                    svrs.Add(string.Format("{0}{1}", dtServers.Rows[i].ItemArray[0],
                        ((dtServers.Rows[i].ItemArray[1].ToString().CompareTo(string.Empty) != 0) ? string.Concat(@"\", dtServers.Rows[i].ItemArray[1]) : string.Empty)));
                }

                Trace.WriteLine(string.Format("(MSSql) [{0}] servers found", svrs.Count), CATEGORY);
            } catch (Exception ex) {
                TraceError("Error: (MSSql) Get Servers. Error execute: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            }

            return svrs.ToArray();
        }

        /// <summary>
        /// Returns null when the procedure yields no row.
        /// </summary>
        public Statistics GetDbStats(string connectionString, SchemaDetails schemaDetails) {
            // Reads one row of statistics through a stored procedure, without audit events. Only
            // SqlException and DataException are wrapped; other exceptions reach the caller
            // unchanged.
            Statistics stats = null;

            string sproc = "dbo.DatabaseStats";

            // A journal database at the same version uses the alternative procedure; every other
            // type uses dbo.DatabaseStats.
            if (schemaDetails.SchemaType == SchemaTypes.BradaTro3SameVersionJournal) {
                sproc = "dbo.DatabaseStats2";
            }

            try {
                Trace.WriteLine("(MSSql) Getting Database Statistics >>", MsSqlSchemaProvider.CATEGORY);

                using (SqlConnection sqlConnection = this.sqlBuilder.CreateConnection(connectionString, true)) {
                    sqlConnection.Open();

                    using (SqlCommand sqlCommand = this.sqlBuilder.PrepareCommand(sqlConnection, sproc)) {

                        using (IDataReader reader = sqlCommand.ExecuteReader(CommandBehavior.SingleResult)) {
                            // Only the first row is read. An empty result leaves stats null, which
                            // the trace shows as an empty name.
                            if (reader.Read()) {
                                stats = new Statistics(reader);
                            }
                        }
                    }

                    Trace.WriteLine(string.Format("(MSSql) Getting Database Statistics for [{0}] >> Successful",
                        stats != null ? stats.DatabaseName : null), MsSqlSchemaProvider.CATEGORY);
                }                
            } catch (SqlException ex) {
                TraceError("Error: (MSSql) Get Db Statistics. Error execute: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            } catch (DataException ex) {
                TraceError("Error: (MSSql) Get Db Statistics. Error execute: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            } finally {
                this.sqlBuilder.DisposeContext();
            }

            return stats;
        }

        /// <summary>
        /// Reads the guid column of the version-table row whose id starts with the schema id. No
        /// audit events are written.
        /// </summary>
        public string GetDbGuid(string connectionString, SchemaDetails schemaDetails) {
            string dbGuid = string.Empty;
            string strCmd = string.Empty;

            try {
                Trace.WriteLine("(MSSql) Getting Database Guid >>", MsSqlSchemaProvider.CATEGORY);

                using (SqlConnection sqlConnection = this.sqlBuilder.CreateConnection(connectionString, true)) {
                    sqlConnection.Open();

                    strCmd = string.Format("Select guid From {0} Where id Like @id",
                        QuoteIdentifier(schemaDetails.DleTable));

                    using (SqlCommand sqlCmd = this.sqlBuilder.PrepareCommand(sqlConnection,
                        CommandType.Text, strCmd)) {
                        // The trailing % turns the comparison into a prefix match on id.
                        sqlCmd.Parameters.AddWithValue("@id", schemaDetails.SchemaGuid + "%");
                        // When no row matches, ExecuteScalar returns null, and the method returns
                        // null instead of the empty-string initial value.
                        dbGuid = (string)sqlCmd.ExecuteScalar();
                    }
                }

                Trace.WriteLine(string.Format("(MSSql) Getting Database Guid [{0}] >> Successful", dbGuid),
                    MsSqlSchemaProvider.CATEGORY);
            } catch (SqlException ex) {
                TraceError("Error: (MSSql) Get Database Guid: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            } catch (DataException ex) {
                TraceError("Error: (MSSql) Get Database Guid: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            } finally {
                this.sqlBuilder.DisposeContext();
            }

            return dbGuid;
        }

		/// <summary>
		/// Returns true when the login is a member of the sysadmin server role. When sysadmin is
		/// false and that check fails, it also accepts db_owner membership in the connection's
		/// current database. SQL error 18456 becomes InvalidSqlUser, 4060 is swallowed so false is
		/// returned, and other errors become QueryFailed.
		/// </summary>
		public bool CheckServerRoleMember(string connectionString, string login, bool sysadmin, SchemaDetails schemaDetails) {
			bool retValue = false;            

			try {
				Trace.WriteLine("(MSSql) CheckServerRoleMember >>", MsSqlSchemaProvider.CATEGORY);

				using (SqlConnection sqlConnection = this.sqlBuilder.CreateConnection(connectionString, true)) {
					sqlConnection.Open();
                    try
                    {
                        GenerateUserEvent(sqlConnection, true, Store.Audit.TraceAction.CheckRole);

                        // sp_helpsrvrolemember with no arguments lists every server role
                        // membership as rows of ServerRole and MemberName.
                        using (SqlCommand sqlCommand = this.sqlBuilder.PrepareCommand(sqlConnection,
                            "sp_helpsrvrolemember")) {

                            using (IDataReader reader = sqlCommand.ExecuteReader(CommandBehavior.Default)) {

                                while (reader.Read()) {
                                    #region sp_helpsrvrolemember

                                    // Both names are compared case-insensitively, and the scan
                                    // stops at the first sysadmin row for this login.
                                    if (reader.GetString(reader.GetOrdinal("MemberName")).Equals(login, StringComparison.InvariantCultureIgnoreCase)) {
                                        if (reader.GetString(reader.GetOrdinal("ServerRole")).Equals("sysadmin", StringComparison.InvariantCultureIgnoreCase)) {
                                            retValue = true;

                                            break;
                                        }
                                    }
                                    #endregion sp_helpsrvrolemember
                                }
                            }

                            Trace.WriteLine(string.Format("(MSSql) CheckServerRoleMember >> Database [{0}] User [{1}] is administrator [{2}]",
                                 sqlConnection.Database, login, retValue), MsSqlSchemaProvider.CATEGORY);
                        }

                        // The database-level check runs only when the caller did not insist on
                        // sysadmin and the server check failed. With sysadmin true, db_owner never
                        // counts.
                        if (!sysadmin && !retValue) {
                            #region sp_helprolemember

                            using (SqlCommand sqlCommand = this.sqlBuilder.PrepareCommand(sqlConnection,
                                "sp_helprolemember")) {
                                using (IDataReader reader = sqlCommand.ExecuteReader(CommandBehavior.Default)) {

                                    while (reader.Read()) {
                                        if (reader.GetString(reader.GetOrdinal("MemberName")).Equals(login, StringComparison.InvariantCultureIgnoreCase)) {
                                            if (reader.GetString(reader.GetOrdinal("DbRole")).Equals("db_owner", StringComparison.InvariantCultureIgnoreCase)) {
                                                retValue = true;

                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            #endregion sp_helprolemember

                            Trace.WriteLine(string.Format("(MSSql) CheckServerRoleMember >> Database [{0}] User [{1}] is db_owner [{2}]",
                                  sqlConnection.Database, login, retValue), MsSqlSchemaProvider.CATEGORY);
                        }
                    }
                    finally
                    {
                        GenerateUserEvent(sqlConnection, false, Store.Audit.TraceAction.None);
                    }
				}
			} catch (SqlException ex) {
				MsSqlSchemaProvider.TraceError("Error: (MSSql) CheckServerRoleMember. Error execute: ", ex);
				// 18456 is reported as an invalid SQL user rather than a failed query.
				if (ex.Number == 18456) {
					throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.InvalidSqlUser, ex);
				} else if (ex.Number != 4060) {
					throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
				}
			} catch (DataException ex) {
				MsSqlSchemaProvider.TraceError("Error: (MSSql) CheckServerRoleMember. Error execute: ", ex);
				throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
			} catch (Exception ex) {
				MsSqlSchemaProvider.TraceError("Error: (MSSql) CheckServerRoleMember. Error execute: ", ex);
				throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
			} finally {
				this.sqlBuilder.DisposeContext();
			}

			return retValue;
		}

        /// <summary>
        /// Creates the named database only if no database of that name exists yet. The name enters
        /// the statement through QUOTENAME rather than string concatenation. The method returns
        /// true both when it created the database and when it already existed.
        /// </summary>
        public bool CreateDatabase(string connectionString, string databaseName) {
            bool retValue = false;

            try {
                Trace.WriteLine(string.Format("(MSSql) Create Database [{0}] >>", databaseName), MsSqlSchemaProvider.CATEGORY);

                using (SqlConnection sqlConnection = this.sqlBuilder.CreateConnection(connectionString, true)) {

                    sqlConnection.Open();

                    try {

                        GenerateUserEvent(sqlConnection, true, Store.Audit.TraceAction.CreateDatabase);

                        // Limited to 128 characters, the length of a sysname.
                        SqlParameter param = new SqlParameter("@dbName", databaseName);
                        param.SqlDbType = SqlDbType.NVarChar;
                        param.Size = 128;
                                                
                        using (SqlCommand cmd = sqlConnection.CreateCommand()) {

                            // QUOTENAME is used twice: with brackets for the identifier in CREATE
                            // DATABASE, and with a single quote for the string literal compared in
                            // sysdatabases. For example, the name a'b becomes [a'b] and 'a''b'.
                            cmd.CommandText = "DECLARE @databaseName sysname " +
                                "SELECT @databaseName = QUOTENAME(@dbName) " +
                                "DECLARE @dbLiteral nvarchar(258) " +
                                "SELECT @dbLiteral = QUOTENAME(@dbName, '''') " +
                                "EXEC('IF NOT EXISTS (SELECT * FROM master..sysdatabases WHERE name = ' + @dbLiteral + ') CREATE DATABASE ' + @databaseName)";

                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Add(param);

                            cmd.ExecuteNonQuery();
                        }

                        retValue = true;

                        Trace.WriteLine("(MSSql) CreateDatabase >> Successful",
                            MsSqlSchemaProvider.CATEGORY);
                    }
                    finally
                    {
                        GenerateUserEvent(sqlConnection, false, Store.Audit.TraceAction.None);
                    }
                }
                       
            } catch (SqlException ex) {
                TraceError("Error: (MSSql) CreateDatabase. Error execute: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            } catch (DataException ex) {
                TraceError("Error: (MSSql) CreateDatabase. Error execute: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            } catch (Exception ex) {
                TraceError("Error: (MSSql) CreateDatabase. Error execute: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            } finally {
                this.sqlBuilder.DisposeContext();
            }

            return retValue;
        }

        public string GetServerName(string connectionString, SchemaDetails schemaDetails) {
            string retValue = string.Empty;

            try {
                Trace.WriteLine("(MSSql) Get Server Name >>", MsSqlSchemaProvider.CATEGORY);

                using (SqlConnection sqlConnection = this.sqlBuilder.CreateConnection(connectionString, true)) {
                    sqlConnection.Open();

                    string strCmd = @"SELECT @@SERVERNAME";

                    using (SqlCommand sqlCommand = this.sqlBuilder.PrepareCommand(sqlConnection, CommandType.Text, strCmd)) {
                        // The scalar value is cast directly to string.
                        retValue = (string)sqlCommand.ExecuteScalar();
                    }
                }

                Trace.WriteLine("(MSSql) GetServerName >> Successful", MsSqlSchemaProvider.CATEGORY);
            } catch (SqlException ex) {
                TraceError("Error: (MSSql) GetServerName. Error execute: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            } catch (DataException ex) {
                TraceError("Error: (MSSql) GetServerName. Error execute: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            } catch (Exception ex) {
                TraceError("Error: (MSSql) GetServerName. Error execute: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            } finally {
                this.sqlBuilder.DisposeContext();
            }

            return retValue;
        }

        /// <summary>
        /// Runs one statement on its own connection with no transaction, so it takes effect at
        /// once. It is opened with false instead of true as the builder's second argument.
        /// CreateSchema and UpgradeSchema send role first steps here, and those steps are not
        /// rolled back with the main transaction.
        /// </summary>
        private void CreateRoles(string connectionString, string cmdText)
        {
            // A separate connection is needed because the caller's connection has a pending
            // transaction, which would otherwise have to enlist this command.
            using (SqlConnection sqlConnection = this.sqlBuilder.CreateConnection(connectionString, false))
            {
                sqlConnection.Open();

                using (SqlCommand sqlCommand = this.sqlBuilder.PrepareCommand(sqlConnection, CommandType.Text, cmdText))
                {
                    sqlCommand.ExecuteNonQuery();
                }
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Wraps a name in brackets and doubles any closing bracket, so the name is read as one
        /// identifier. For example, ver]tab becomes [ver]]tab], and null becomes [].
        /// </summary>
        private static string QuoteIdentifier(string name) {
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Maps a stored user name to its token: the literal FULLACCESS yields the full-access
        /// token, and any other string is hashed with HashString. Any string exactly equal to
        /// FULLACCESS therefore gets the full-access token.
        /// </summary>
        private AdaToken HashCallback(string userId){
            AdaToken token;

            try{
                AdaAuthentication ada = AdaAuthentication.CreateInstance();

                // CompareTo here is an ordinal-style exact comparison of the whole string, so case
                // matters.
                if (userId.CompareTo("FULLACCESS") == 0) {
                    token = ada.FullAccessToken;
                } else {

                    token = ada.HashString(userId);
                }
            } catch (Exception ex) {
                TraceError("Error: (MSSql) Ada HashCallback: ", ex);

                // throw ex restarts the exception's stack trace at this line. The caller's generic
                // catch then wraps it as QueryFailed.
                throw ex;
            }

            return token;            
        }

        #region Statistics Private Methods

        /// <summary>
        /// Returns the smallest id in arc, or null when the table is empty, because MIN over no
        /// rows is NULL. It uses the caller's open connection and throws ManagementException on
        /// failure.
        /// </summary>
        private Nullable<int> GetFirstMsgId(SqlConnection sqlConnection) {
            Nullable<int> retValue = null;
            string strCmd = string.Empty;

            Trace.WriteLine("(MSSql) Getting First Message Id >>", MsSqlSchemaProvider.CATEGORY);

            try {
                strCmd = "Select Min([id]) From arc";

                using (SqlCommand sqlCommand = this.sqlBuilder.PrepareCommand(sqlConnection, CommandType.Text,
                                                                            strCmd)) {


                    // The scalar query runs twice: first to test for DBNull, then again to read
                    // the value.
                    if (!Convert.IsDBNull(sqlCommand.ExecuteScalar())) {
                        retValue = (int)sqlCommand.ExecuteScalar();
                    }
                    else {
                        retValue = null;
                    }
                }

                Trace.WriteLine(string.Format("(MSSql) Getting First Message Id [{0}] >> Successful", retValue),
                    MsSqlSchemaProvider.CATEGORY);
            } catch (SqlException ex) {
                MsSqlSchemaProvider.TraceError("Error: (MSSql) Get First Message Id: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            } catch (DataException ex) {
                MsSqlSchemaProvider.TraceError("Error: (MSSql) Get First Message Id: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            } catch (Exception ex) {
                MsSqlSchemaProvider.TraceError("Error: (MSSql) Get First Message Id: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            }

            return retValue;
        }

        /// <summary>
        /// Returns the largest id in arc, or null for an empty table, on the caller's connection.
        /// </summary>
        private Nullable<int> GetLastMsgId(SqlConnection sqlConnection) {
            Nullable<int> retValue = null;
            string strCmd = string.Empty;

            Trace.WriteLine("(MSSql) Getting Last Message Id >>", MsSqlSchemaProvider.CATEGORY);

            try {
                strCmd = "Select Max([id]) From arc";

                using (SqlCommand sqlCommand = this.sqlBuilder.PrepareCommand(sqlConnection, CommandType.Text, strCmd)) {

                    // As in GetFirstMsgId, the query runs once for the DBNull test and once more
                    // to read the value.
                    if (!Convert.IsDBNull(sqlCommand.ExecuteScalar())) {
                        retValue = (int)sqlCommand.ExecuteScalar();

                    }
                    else {
                        retValue = null;
                    }
                }

                Trace.WriteLine(string.Format("(MSSql) Getting Last Message Id [{0}] >> Successful", retValue),
                    MsSqlSchemaProvider.CATEGORY);
            } catch (SqlException ex) {
                MsSqlSchemaProvider.TraceError("Error: (MSSql) Get Last Message Id: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            } catch (DataException ex) {
                MsSqlSchemaProvider.TraceError("Error: (MSSql) Get Last Message Id: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            } catch (Exception ex) {
                MsSqlSchemaProvider.TraceError("Error: (MSSql) Get Last Message Id: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            }

            return retValue;
        }

        /// <summary>
        /// Returns the number of rows in arc with a non-null id; an empty table gives 0, not null.
        /// </summary>
        private int GetTotalMessages(SqlConnection sqlConnection) {
            int retValue = 0;
            string strCmd = string.Empty;

            Trace.WriteLine("(MSSql) Getting Number of Messages >>", MsSqlSchemaProvider.CATEGORY);

            try {
                strCmd = "Select Count([id]) From arc";

                using (SqlCommand sqlCommand = this.sqlBuilder.PrepareCommand(sqlConnection, CommandType.Text, strCmd)) {
                    // COUNT returns int, so the direct cast holds.
                    retValue = (int)sqlCommand.ExecuteScalar();
                }

                Trace.WriteLine(string.Format("(MSSql) Getting Number of Messages [{0}] >> Successful", retValue),
                    MsSqlSchemaProvider.CATEGORY);
            } catch (SqlException ex) {
                MsSqlSchemaProvider.TraceError("Error: (MSSql) Get Number of Messages: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            } catch (DataException ex) {
                MsSqlSchemaProvider.TraceError("Error: (MSSql) Get Number of Messages: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            } catch (Exception ex) {
                MsSqlSchemaProvider.TraceError("Error: (MSSql) Get Number of Messages: ", ex);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.QueryFailed, ex);
            }

            return retValue;
        }

        #endregion Statistics Private Methods

        #region Auditing Methods

        private void GenerateUserEvent(SqlConnection sqlConnection, bool start, Store.Audit.TraceAction action) {

			Nullable<int> spid = null;
			
			// Saved so that the finally can switch back; the caller's later commands depend on
			// running in their own database.
			string tmpDatabase = sqlConnection.Database;

			try {

				// Audit settings travel in the logical call context. Without them, the method only
				// logs a warning and changes nothing.
				AuditLogicalCallContextData auditData = CallContext.GetData("__remoteAuditData") as AuditLogicalCallContextData;

				if (auditData != null) {
					// Nothing happens unless an audit database is named and tracing is enabled.
					if (auditData.Database != null && auditData.TraceEnabled) {
						//change to persona database
						sqlConnection.ChangeDatabase(auditData.Database);

						//retrieve the server process id of this connection
						try {

							// Two statements in one batch: a select of the caller's sequence
							// number from table a on start or z on end, then the session id. The
							// sequence number is embedded as text in the first statement.
							string strCmd = string.Format("Select '{0}' FROM {1}; SELECT @@SPID AS SPID",
								auditData.CallerSequenceNo, (start) ? ("a") : ("z"));

							using (SqlCommand sqlCommand = this.sqlBuilder.PrepareCommand(sqlConnection,
								CommandType.Text, strCmd)) {
									using (IDataReader reader = sqlCommand.ExecuteReader(CommandBehavior.Default)) {
										//as this is a change schema operation we have two result sets
										//this moves to the second
										reader.NextResult();

										while (reader.Read()) {
											// @@SPID is a smallint, hence GetInt16. If the marker
											// query failed, spid stays null and the action is
											// recorded without it.
											spid = (int)reader.GetInt16(reader.GetOrdinal("SPID"));
										}
									}
							}
						} catch (Exception) {
							//on this error this is because the store procedure can't be found
							//this happens during upgradeschema, createschema, deleteschema, etc
							//in this scenario the audit table still hasn't been updated with a new sproc yet
							//only want to write out BradaTro Actions at the beginning of any operation (and not invalidate any FS)
						}

						//do not do any further tracing here
						//writing at the beginning of any Schema Operation
						if(start){
							// Only the start call records an action; the end call runs the marker
							// query alone. Without a server name the action goes through the open
							// connection, otherwise to the named server.
							if (auditData.ServerName == null) {
								BradaTro.Store.AuditDataUpload.AddBradatroAction(sqlConnection, Environment.MachineName, spid, action);
							} else {
								BradaTro.Store.AuditDataUpload.AddBradatroAction(auditData.ServerName, Environment.MachineName, spid, action);
							}
						}

					}
				} else {
					Trace.WriteLine(string.Format("Warning: (MsSql) Add audit trail failed (BradaTro Actions) Action [{0}]: Audit Call Context is not set",
						action.ToString()), MsSqlSchemaProvider.CATEGORY);
				}
			} catch (Exception ex) {
				Trace.WriteLine(string.Format("Error : (MsSql) Generate user event [{0}]: {1} ", action.ToString(), ex.Message), MsSqlSchemaProvider.CATEGORY);
			} finally {
				// Runs on every path, including when audit data is missing, so the connection
				// always ends up back in its original database.
				sqlConnection.ChangeDatabase(tmpDatabase);
			}
        }

        #endregion Auditing Methods

		/// <summary>
		/// Builds one trace entry from the message followed by the message and stack trace of the
		/// exception and each inner exception in turn. A missing stack trace is written as -none-.
		/// </summary>
		internal static void TraceError(string message, Exception ex) {
			StringBuilder sb = new StringBuilder();

			sb.AppendFormat("{0} ", message);
			sb.AppendLine();

			// Walking InnerException means wrapped errors, such as a ManagementException around a
			// SqlException, log every level down to the root cause.
			while (ex != null) {
				sb.AppendFormat("message: {0} ", ex.Message);
				sb.AppendLine();

				sb.AppendFormat("stack trace: {0} ", (ex.StackTrace == null) ? ("-none-") : (ex.StackTrace));
				sb.AppendLine();

				ex = ex.InnerException;
			}

			Trace.WriteLine(sb.ToString(), MsSqlSchemaProvider.CATEGORY);
		}


        #endregion Private Methods
    }
}
