/*
 * Builds Firebird embedded connections from an XML configuration string, and helps prepare
 * commands and parameters for them. CreateConnection passes the string to ParseConfiguration,
 * which deserializes it into Store.Dal.Config and returns its SqlConfiguration. It then fills a
 * connection-string builder with the database file path and credentials and returns a connection
 * that has not been opened. The PrepareCommand overloads bind a command to a connection the caller
 * supplies. AddParamToSqlCmd creates each named parameter once and afterwards only updates its
 * value.
 */
using System;
using System.Data;
using System.IO;
using System.Xml.Serialization;
using FirebirdSql.Data.FirebirdClient;
using BradaTro.Exceptions;
using Store.Dal;

namespace Store.Management
{
    /// <summary>
    /// Firebird Schema builder class.
    /// </summary>
    public class FBSchemaBuilder
    {
        /// <summary>
        /// Trace category written with every message from this class.
        /// </summary>
        private const string CATEGORY = "ManagementProviders";

        public FBSchemaBuilder()
        {
            System.Diagnostics.Trace.WriteLine("(FB) Initializing", CATEGORY);

        }

        public FbConnection CreateConnection(string configuration)
        {
            FbConnection fbConn = null;
            // Only the length of the configuration string is traced, so its credentials never
            // reach the trace output.
            System.Diagnostics.Trace.WriteLine(
                        string.Format("(FB) Creating connection from: *** ({0})", configuration.ToString().Length),
                        CATEGORY
            );
            try
            {
                // Parse Config
                SqlConfiguration sqlConfig = ParseConfiguration(configuration);
                FbConnectionStringBuilder builder = new FbConnectionStringBuilder();

                // Set initial catalog        
                builder["initial catalog"] = Path.GetFullPath(sqlConfig.File);                                                     
                // Without a login (the store wizard gives none) the fixed SYSDBA credentials apply, as
                // in the archive DAL's ConfigParser: the embedded engine has no trusted authentication.
                builder["user id"] = string.IsNullOrEmpty(sqlConfig.Login) ? "SYSDBA" : sqlConfig.Login;
                // The password follows the same login test, so a password configured without a
                // login is ignored.
                builder.Password = string.IsNullOrEmpty(sqlConfig.Login) ? "masterkey" : sqlConfig.Password;
 
                // Embedded mode opens the database file inside this process instead of going
                // through a server.
                builder.ServerType = FbServerType.Embedded;
                // With pooling off, closing the connection really closes it instead of returning
                // it to a pool.
                builder.Pooling = false;
                fbConn = new FbConnection(builder.ConnectionString);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(
                    string.Format("Error: (FB) Creating FireBird Connection: {0}", ex.Message),
                    CATEGORY
                );
                // This also catches the ManagementException from ParseConfiguration, so a settings
                // error reaches callers as ConnectionFailed with the parse error as its inner
                // exception.
                throw new ManagementException(ManagementError.ConnectionFailed, ex);
            }

            // The connection is not opened here; the caller opens and disposes it.
            return fbConn;
        }



        internal FbCommand PrepareCommand(FbConnection connection, CommandType cmdType, string cmdText)
        {
            FbCommand cmd = connection.CreateCommand();
            cmd.Connection = connection;
            cmd.CommandType = cmdType;
            cmd.CommandText = cmdText;
            int timeout;
            // TryParse leaves 0 when the setting is missing or not a number, so "abc", "0" and
            // "-5" all give 120 seconds, while "30" gives 30.
            Int32.TryParse(System.Configuration.ConfigurationManager.AppSettings["CommandTimeout"], out timeout);
            if (timeout <= 0) { timeout = 120; }
            cmd.CommandTimeout = timeout;

            return cmd;
        }

        /// <summary>
        /// The timeout is used exactly as given, with no fallback to the app setting or the
        /// default.
        /// </summary>
        internal FbCommand PrepareCommand(FbConnection connection, CommandType cmdType, string cmdText, int cmdTimeout)
        {
            FbCommand cmd = connection.CreateCommand();
            cmd.Connection = connection;
            cmd.CommandType = cmdType;
            cmd.CommandText = cmdText;
            cmd.CommandTimeout = cmdTimeout;

            return cmd;
        }

        /// <summary>
        /// This shortcut treats cmdText as the name of a stored procedure.
        /// </summary>
        internal FbCommand PrepareCommand(FbConnection connection, string cmdText)
        {
            return PrepareCommand(connection, CommandType.StoredProcedure, cmdText);
        }

        internal FbParameter AddParamToSqlCmd(FbCommand fbCmd,
            string paramId, FbDbType fbType, int paramSize, ParameterDirection paramDirection, object paramValue)
        {
            if (fbCmd == null)
                throw new ArgumentNullException("sqlCmd");
            
            if (paramId == string.Empty)            
                throw new ArgumentOutOfRangeException("paramId");


            FbParameter param = null;
            // An existing parameter keeps its type, direction and size; the arguments for those
            // are ignored and only the value below can change.
            if (fbCmd.Parameters.Contains(paramId))
            {
                param = fbCmd.Parameters[paramId];
            }
            else
            {
                param = fbCmd.CreateParameter();
                param.ParameterName = paramId;
                param.FbDbType = fbType;
                param.Direction = paramDirection;
                // A size of zero or less leaves the provider's default size.
                if (paramSize > 0)
                    param.Size = paramSize;

                param = fbCmd.Parameters.Add(param);
            }

            // A null value leaves the current value unchanged, so to send a database null the
            // caller passes DBNull.Value.
            if (paramValue != null)
                param.Value = paramValue;
            
            return param;
        }

        /// <summary>
        /// Every deserialization failure is logged and rethrown as SettingsLoadFailed, and the
        /// reader is closed in all cases.
        /// </summary>
        private SqlConfiguration ParseConfiguration(string configuration)
        {
            Store.Dal.Config config = null;
            StringReader sr2 = null;
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(Store.Dal.Config));
                sr2 = new StringReader(configuration);
                config = (Store.Dal.Config)xs.Deserialize(sr2);
            }
            catch (System.Xml.XmlException xmlex)
            {
                System.Diagnostics.Trace.WriteLine(
                    "Error: (FB) cannot parse config string",
                    CATEGORY
                );
                throw new ManagementException(ManagementError.SettingsLoadFailed, xmlex);
            }
            catch (InvalidOperationException iex)
            {
                System.Diagnostics.Trace.WriteLine(
                    "Error: (FB) cannot parse config string",
                    CATEGORY
                );
                throw new ManagementException(ManagementError.SettingsLoadFailed, iex);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(
                    "Error: (FB) cannot parse config string",
                    CATEGORY
                );
                throw new ManagementException(ManagementError.SettingsLoadFailed, ex);
            }
            finally
            {
                if (sr2 != null) { sr2.Close(); }
            }
            return config.SqlConfiguration;
        }

        
     }
}
