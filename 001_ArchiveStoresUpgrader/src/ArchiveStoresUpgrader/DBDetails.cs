/*
 * Wraps one archive database's name, Guid, storage type, metastore engine and configuration node,
 * and turns the BradaTro.CS enums into a Store.Management SchemaDetails for later schema work. The
 * constructor does all the mapping. DBCredentialsRequired reads the same stored type and engine
 * fields to decide whether a login is needed. Any exception in either method is written to Trace
 * with the application name, and the method then carries on with whatever state it had reached.
 */
namespace ArchiveStoresUpgrader
{

    using System;
    using System.Diagnostics;
    using Store.Management;

    /// <summary>
    /// Helper class to hold the details of a database
    /// </summary>
    class DBDetails
    {
        // Private options
        private string dbName;
        private Guid dbGUID;
        private BradaTro.CS.DatabaseType dbType;
        private BradaTro.CS.MetaDbEngine metaDBEngine;
        /// <summary>
        /// Has no setter, so only the constructor can assign it.
        /// </summary>
        private string configurationNode;

        /// <summary>
        /// Built once by the constructor and left null if the constructor fails before it is
        /// assigned; the public setter can replace it later.
        /// </summary>
        SchemaDetails dbSchemaDetails;

        /// <summary>
        /// Database name
        /// </summary>
        public string DatabaseName
        {
            get
            {
                return dbName;
            }
            set
            {
                dbName = value;
            }
        }

        /// <summary>
        /// Database Guid
        /// </summary>
        public Guid DatabaseGUID
        {
            get
            {
                return dbGUID;
            }
            set
            {
                dbGUID = value;
            }
        }

        /// <summary>
        /// Database Type
        /// </summary>
        public BradaTro.CS.DatabaseType DatabaseType
        {
            get
            {
                return dbType;
            }
            set
            {
                dbType = value;
            }
        }

        /// <summary>
        /// Database schema details
        /// </summary>
        public SchemaDetails DatabaseSchemaDetails
        {
            get
            {
                return dbSchemaDetails;
            }
            set
            {
                dbSchemaDetails = value;
            }
        }

        /// <summary>
        /// Configuration node
        /// </summary>
        public string ConfigurationNode
        {
            get
            {
                return configurationNode;
            }
        }

        /// <summary>
        /// Metatstore db engine
        /// </summary>
        public BradaTro.CS.MetaDbEngine MetaDBEngine
        {
            get
            {
                return metaDBEngine;
            }
            set
            {
                metaDBEngine = value;
            }
        }

        /// <summary>
        /// Class Constructor.
        /// </summary>
        /// <param name="dbName">Database name.</param>
        /// <param name="dbGuid">Database Guid.</param>
        /// <param name="dbType">Database type.</param>
        /// <param name="metaDBEngine">Metastore database engine.</param>
        /// <param name="configNode">Database configuration node.</param>
        /// <param name="messageType">Message type held by the database.</param>
        public DBDetails(string dbName, Guid dbGuid, BradaTro.CS.DatabaseType dbType, BradaTro.CS.MetaDbEngine metaDBEngine, string configNode, BradaTro.CS.MessageType messageType)
        {
            try
            {

                // A null dbName makes Trim throw. The catch below then leaves every field at its
                // default, including a null DatabaseSchemaDetails.
                this.dbName = dbName.Trim();
                dbGUID = dbGuid;
                this.dbType = dbType;
                this.metaDBEngine = metaDBEngine;
                configurationNode = configNode;
                // The schema details are filled in a local and published only at the end, so a
                // failure part-way never leaves a half-mapped object in dbSchemaDetails.
                SchemaDetails schemaDetails = new SchemaDetails();
                switch (dbType)
                {
                    case BradaTro.CS.DatabaseType.MsSql:
                        schemaDetails.DbType = Store.Management.DatabaseType.MsSql;
                        break;
                    // BradaTro3 stores are given the MsSql schema database type; only their
                    // message type is treated differently, further down.
                    case BradaTro.CS.DatabaseType.BradaTro3:
                        schemaDetails.DbType = Store.Management.DatabaseType.MsSql;
                        break;
                    case BradaTro.CS.DatabaseType.FS:
                        schemaDetails.DbType = Store.Management.DatabaseType.FS;
                        break;
                    // Any storage type not listed maps to None.
                    default:
                        schemaDetails.DbType = Store.Management.DatabaseType.None;
                        break;
                }


                // FireBird and MsSql metastores map one to one; any other engine maps to None.
                switch (metaDBEngine)
                {
                    case BradaTro.CS.MetaDbEngine.FireBird:

                        schemaDetails.MetaEngine = Store.Management.DatabaseType.FireBird;

                        break;
                    case BradaTro.CS.MetaDbEngine.MsSql:

                        schemaDetails.MetaEngine = Store.Management.DatabaseType.MsSql;

                        break;
                    default:
                        schemaDetails.MetaEngine = Store.Management.DatabaseType.None;
                        break;
                }

                // Message types other than Journal and Eml leave MsgType at whatever a new
                // SchemaDetails holds.
                switch (messageType)
                {
                    case BradaTro.CS.MessageType.Journal:
                        schemaDetails.MsgType = Store.Management.MessageType.Journal;
                        break;
                    case BradaTro.CS.MessageType.Eml:
                        schemaDetails.MsgType = Store.Management.MessageType.Eml;
                        break;
                }

                // This runs after the message switch so that a BradaTro3 store always gets the
                // BradaTro3 message type, whatever messageType was passed. For example, BradaTro3
                // with Eml ends with MsgType BradaTro3.
                if (dbType == BradaTro.CS.DatabaseType.BradaTro3)
                {
                    schemaDetails.MsgType = Store.Management.MessageType.BradaTro3;
                }

                // Reached only if no step above threw.
                dbSchemaDetails = schemaDetails;

            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown, so callers get an object and must
                // check DatabaseSchemaDetails for null.
                Trace.WriteLine(String.Format("Error - DBDetails: {0}", e.Message), Constants.APP_NAME);
            }

        }

        /// <summary>
        /// Checks if the database needs credentials to connect
        /// </summary>
        /// <returns>True / False</returns>
        public bool DBCredentialsRequired()
        {
            // Returns true for MsSql and BradaTro3 stores, and for FS stores whose metastore is
            // MsSql. An FS store with a FireBird metastore, or any other combination, returns
            // false.
            bool bRequired = false;

            try
            {
                if (dbType == BradaTro.CS.DatabaseType.MsSql)
                {
                    bRequired = true;
                }
                else if ((dbType == BradaTro.CS.DatabaseType.FS && (metaDBEngine == BradaTro.CS.MetaDbEngine.MsSql)) ||
                        dbType == BradaTro.CS.DatabaseType.MsSql || (dbType == BradaTro.CS.DatabaseType.BradaTro3))
                {
                    bRequired = true;
                }
            }
            catch (Exception exp)
            {
                Trace.WriteLine(String.Format("Error - DBCredentialsRequired: {0}", exp.Message), Constants.APP_NAME);
            }



            // Stays false if the checks throw.
            return bRequired;
        }
    }
}
