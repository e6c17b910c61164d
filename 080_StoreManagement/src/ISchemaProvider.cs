using System.Collections.Generic;
using System.Security.Authentication;

namespace Store.Management
{
    /// <summary>
    /// Provides management of schemas: provides schema creation, update, side check, etc
    /// </summary>
    public interface ISchemaProvider
    {
        /// <summary>
        /// Check connection to the specified database
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="schemaDetails"></param>
        void CheckConnection(string connectionString, SchemaDetails schemaDetails);

        /// <summary>
        /// Returns information about the database based on the supplied schema data
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="schemaSettings"></param>
        /// <param name="schemaDetails"></param>
        void GetSchemaDetails(string connectionString, SchemaData[] schemaSettings, ref SchemaDetails schemaDetails);

        /// <summary>
        /// Check if the specified schema is valid
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="schemaConfiguration"></param>
        /// <param name="schemaDetails"></param>
        /// <returns></returns>
        bool GetSchemaType(string connectionString, Schema schemaConfiguration, ref SchemaDetails schemaDetails); 

        /// <summary>
        /// Check if the specified schema
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="schemaConfiguration"></param>
        /// <param name="schemaDetails"></param>
        /// <param name="checkFS"></param>
        /// <returns></returns>
        bool VerifySchema(string connectionString, Schema schemaConfiguration, ref SchemaDetails schemaDetails, bool checkFS);

        /// <summary>
        /// Creates a new schema in the datbase
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="schemaConfiguration">Schema configuration to use to create the new schema</param>
        /// <param name="schemaDetails">Schema details used to create the schema</param>
        /// <returns>True upon success.</returns>
        bool CreateSchema (string connectionString, Schema schemaConfiguration, ref SchemaDetails schemaDetails);
        
        /// <summary>
        /// Upgrades the schema folders and guid data to the specified schema configuration 
        /// </summary>
        /// <param name="connectionString">Connection string to the database</param>
        /// <param name="schemaConfiguration"></param>
        /// <param name="schemaGuid"></param>
        /// <returns></returns>
        bool UpdateSchema (string connectionString, Schema schemaConfiguration, string schemaGuid);

        /// <summary>
        /// Upgrades the schema to the specified schema configuration including 
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="schemaConfiguration"></param>
        /// <param name="schemaDetails"></param>
        /// <returns></returns>
        bool UpgradeSchema (string connectionString, Schema schemaConfiguration, SchemaDetails schemaDetails);
        
        /// <summary>
        /// Deletes a schema from the database.
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="schemaConfiguration"></param>
        /// <param name="schemaDetails"></param>
        /// <returns></returns>
        bool DeleteSchema(string connectionString, Schema schemaConfiguration, SchemaDetails schemaDetails);

        /// <summary>
        /// Upgrades Tokens of all messages
        /// </summary>
        /// <param name="connectionString">Connection string to the database</param>
        /// <param name="schemaDetails">Schema details</param>
        /// <returns></returns>
        bool UpdateTokens (string connectionString, SchemaDetails schemaDetails);

        /// <summary>
        /// Upgrades Folders by deleting obsolete folders
        /// </summary>
        /// <param name="connectionString">Connection string to the database</param>
        /// <param name="schemaDetails">Schema details</param>
        /// <returns></returns>
        bool UpdateFolders (string connectionString, SchemaDetails schemaDetails);

        /// <summary>
        /// Create the specified user login with archiving privileges if necessary
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="login"></param>
        /// <param name="password"></param>
        /// <param name="schemaDetails"></param>
        /// <returns></returns>
        bool CreateArchivingUser (string connectionString, string login, string password, SchemaDetails schemaDetails);

        /// <summary>
        /// Create the specified user login with browsing privileges if necessary
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="login"></param>
        /// <param name="password"></param>
        /// <param name="schemaDetails"></param>
        /// <returns></returns>
        bool CreateBrowsingUser(string connectionString, string login, string password, SchemaDetails schemaDetails);

        /// <summary>
        /// Tests the archiving user created for a schema
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="schemaDetails"></param>
        void TestArchivingUser (string connectionString, SchemaDetails schemaDetails);

        /// <summary>
        /// Tests the browsing user created for a schema
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="schemaDetails"></param>
        void TestBrowsingUser(string connectionString, SchemaDetails schemaDetails);

        /// <summary>
        /// Gets a list of databases on the server specified by the connection string
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="schemaDetails">Pass it an empty DatabaseDetails object</param>
        /// <returns></returns>
        DatabaseDetails[] GetDatabases(string connectionString, SchemaDetails schemaDetails);

        /// <summary>
        /// Gets a list of servers within the schema details
        /// </summary>
        /// <param name="schemaDetails">Pass it an empty DatabaseDetails object</param>
        /// <returns>List of servers.</returns>
        string[] GetServers(SchemaDetails schemaDetails);
        
        /// <summary>
        /// Returns statistics for the database reached through the given connection string. The
        /// schema details go with the connection string here, as they do in the other members of
        /// this interface that work on one database. The contract does not say whether the result
        /// can be null or partly filled, so callers should not rely on either case.
        /// </summary>
        Statistics GetDbStats(string connectionString, SchemaDetails schemaDetails);

        /// <summary>
        /// Check if a user is a member of the SysAdmin role 
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="login"></param>
        /// <param name="sysadmin"></param>
        /// <param name="schemaDetails"></param>
        /// <returns></returns>
        bool CheckServerRoleMember (string connectionString, string login, bool sysadmin, SchemaDetails schemaDetails);

        /// <summary>
        /// Creates a database.
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="databaseName"></param>
        /// <returns></returns>
        bool CreateDatabase(string connectionString, string databaseName);

        /// <summary>
        /// Returns the name of the server reached through the given connection string. This is
        /// separate from GetServers, which takes only schema details and returns a list of servers.
        /// This member returns one name for one connection. The contract does not say what happens
        /// when the connection fails, so callers should handle exceptions from it as they would
        /// from CheckConnection.
        /// </summary>
        string GetServerName(string connectionString, SchemaDetails schemaDetails);
    }
}
