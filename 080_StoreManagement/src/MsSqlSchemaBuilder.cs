/*
 * Builds SQL Server connections from an XML configuration string and prepares commands on them.
 * CreateConnection parses the string into a Store.Dal configuration and fills a non-pooled
 * connection string according to the authentication type. With createContext it may impersonate a
 * Windows identity and keep the context in a field. That field is per instance: the caller opens
 * and uses the connection while impersonating, then calls DisposeContext on the same builder to
 * undo it. The internal helpers set the command timeout from AppSettings and add or reuse
 * parameters.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Store.Management
{
    public class MsSqlSchemaBuilder
	{
        #region Private Members
        private const string CATEGORY = "ManagementProviders";
        /// <summary>
        /// Holds the impersonation context last started by CreateConnection; stays null while no
        /// impersonation has been done.
        /// </summary>
        private System.Security.Principal.WindowsImpersonationContext context = null;
        #endregion

        #region Constructors

        public MsSqlSchemaBuilder()
		{
            System.Diagnostics.Trace.WriteLine("(MSSql) Initializing", CATEGORY);
		}

        #endregion

        #region Public methods
        public SqlConnection CreateConnection(string configuration, bool createContext)
        {
            SqlConnection connection = null;
            // Only the length of the configuration is traced, not its text, which can carry a
            // login and password.
            System.Diagnostics.Trace.WriteLine(String.Format("(MSSql) Creating connection from: *** ({0})", configuration.ToString().Length), CATEGORY);
            try
            {
                Store.Dal.SqlConfiguration dalConfiguration = ParseConfiguration(configuration);
                SqlConnectionStringBuilder connectionString = new SqlConnectionStringBuilder();
                // connection pooling is by default set to ON, but we need this off in this method
                connectionString.Pooling = false;
                // Server and Database come straight from the parsed configuration. Add goes
                // through the builder's keyword checks.
                connectionString.Add("Server", dalConfiguration.Server);
                connectionString.Add("Database", dalConfiguration.Database);
                System.Diagnostics.Trace.WriteLine(String.Format("(MSSql) Authentication Type >> [{0}]", dalConfiguration.AuthenticationType), CATEGORY);
                // An authentication type with no case below leaves connection null, and null is
                // returned.
                switch (dalConfiguration.AuthenticationType)
                {
                    case Store.Dal.SqlAuthentication.SqlServer:
                        // SQL Server authentication puts the login and password into the
                        // connection string.
                        connectionString.Add("User Id", dalConfiguration.Login);
                        connectionString.Add("Password", dalConfiguration.Password);
                        connection = new SqlConnection(connectionString.ConnectionString);
                        break;
                    case Store.Dal.SqlAuthentication.WindowsCredentials:
                        connectionString.Add("Integrated Security", "SSPI");
                        connection = new SqlConnection(connectionString.ConnectionString);
                        // WindowsCredentials impersonates the configured login through
                        // AdaFormsIdentity. The connection string carries no credentials; only the
                        // context is kept, in the field.
                        if (createContext)
                        {
                            BradaTro.Ada.Security.AdaFormsIdentity Identity = new BradaTro.Ada.Security.AdaFormsIdentity(
                                dalConfiguration.Login, dalConfiguration.Password);

                            context = Identity.ImpersonateUser();
                        }
                        break;
                    case Store.Dal.SqlAuthentication.WindowsImpersonation:
                        connectionString.Add("Integrated Security", "SSPI");
                        connection = new SqlConnection(connectionString.ConnectionString);

                        // WindowsImpersonation takes the identity from the current thread
                        // principal. If that is neither Ada identity type, no impersonation
                        // happens and context keeps its previous value.
                        if (createContext)
                        {
                            BradaTro.Ada.Security.AdaWindowsIdentity windowsIdentity =
                                        System.Threading.Thread.CurrentPrincipal.Identity as BradaTro.Ada.Security.AdaWindowsIdentity;
                            BradaTro.Ada.Security.AdaFormsIdentity formsIdentity =
                                        System.Threading.Thread.CurrentPrincipal.Identity as BradaTro.Ada.Security.AdaFormsIdentity;

                            if (windowsIdentity != null)
                            {
                                context = windowsIdentity.SystemIdentity.Impersonate();
                            }
                            else if (formsIdentity != null)
                            {
                                context = formsIdentity.ImpersonateUser();
                            }
                        }
                        break;
                    // Connects as the process account, with no impersonation.
                    case Store.Dal.SqlAuthentication.WindowsProcess:
                        connectionString.Add("Integrated Security", "SSPI");
                        connection = new SqlConnection(connectionString.ConnectionString);
                        break;
                }
            }
            catch (Exception e)
            {
                // Any failure, including the SettingsLoadFailed exception from ParseConfiguration,
                // is rewrapped as ConnectionFailed, so a parse error ends up as the inner
                // exception.
                System.Diagnostics.Trace.WriteLine(String.Format("Error: (MSSql) Creating Connection: {0}", e.Message), CATEGORY);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.ConnectionFailed, e);
            }

            return connection;
        }

        /// <summary>
        /// Undoes the impersonation started by CreateConnection and disposes its context. Errors
        /// are only traced, so this never throws.
        /// </summary>
        public void DisposeContext()
        {
            try
            {
                if (context != null)
                {
                    context.Undo();
                    context.Dispose();
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error: (MSSql) Disposing context: {0}", e.Message), CATEGORY);
            }
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Reads CommandTimeout, in seconds, from AppSettings on every call. Missing, non-numeric,
        /// zero or negative values give 120.
        /// </summary>
        internal SqlCommand PrepareCommand(SqlConnection connection, CommandType cmdType, string cmdText)
        {
            int timeOut;
            SqlCommand cmd = connection.CreateCommand();
            cmd.Connection = connection;
            cmd.CommandType = cmdType;
            cmd.CommandText = cmdText;

            // set command timeout
            int.TryParse(System.Configuration.ConfigurationManager.AppSettings["CommandTimeout"], out timeOut);
            if (timeOut <= 0)
            {
                // default timeout to 120 seconds - system defaults to 30 seconds
                timeOut = 120;
            }
            cmd.CommandTimeout = timeOut;
            
            return cmd;
        }

        /// <summary>
        /// Uses cmdTimeout as given; for SqlCommand, 0 means wait without limit.
        /// </summary>
        internal SqlCommand PrepareCommand(SqlConnection connection, CommandType cmdType, string cmdText, int cmdTimeout)
        {
            SqlCommand cmd = connection.CreateCommand();
            cmd.Connection = connection;
            cmd.CommandType = cmdType;
            cmd.CommandText = cmdText;
            cmd.CommandTimeout = cmdTimeout;

            return cmd;
        }

        /// <summary>
        /// Shorthand for a stored procedure call with the configured timeout.
        /// </summary>
        internal SqlCommand PrepareCommand(SqlConnection connection, string cmdText)
        {
            return PrepareCommand(connection, CommandType.StoredProcedure, cmdText);
        }

        internal SqlParameter AddParamToSqlCmd(SqlCommand sqlCmd, string paramId, SqlDbType sqlType,
                            int paramSize, ParameterDirection paramDirection, object paramValue)
        {
            if (sqlCmd == null)
                throw new ArgumentNullException("sqlCmd");
            if (paramId == string.Empty)
                throw new ArgumentOutOfRangeException("paramId");

            SqlParameter sqlParam = null;

            if (sqlCmd.Parameters.Contains(paramId))
            {
                sqlParam = sqlCmd.Parameters[paramId];
            }
            else
            {
                sqlParam = sqlCmd.CreateParameter();
                sqlParam.ParameterName = paramId;
                sqlParam.SqlDbType = sqlType;
                sqlParam.Direction = paramDirection;
                // if user does not know size then do not specify it - the cmd and its size argument can be omited
                // this is to allow for text, ntext, weird types
                if (paramSize > 0) 
                    sqlParam.Size = paramSize;
                sqlParam = sqlCmd.Parameters.Add(sqlParam);
            }

            // A null paramValue leaves Value as it was; it does not set DBNull.
            if (paramValue != null)
                sqlParam.Value = paramValue;

            return sqlParam;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Deserializes the string into Store.Dal.Config and returns its SqlConfiguration part.
        /// Every parse failure becomes SettingsLoadFailed with the original as inner exception.
        /// </summary>
        private Store.Dal.SqlConfiguration ParseConfiguration(string configuration)
        {
            Store.Dal.Config config = null;
            System.IO.StringReader tr = null;
            try
            {
                System.Xml.Serialization.XmlSerializer configSerializer = new System.Xml.Serialization.XmlSerializer(typeof(Store.Dal.Config));
                // create a reader over the passed in configuration string.
                tr = new System.IO.StringReader(configuration);
                // convert the xml element to a structured object.
                config = (Store.Dal.Config)configSerializer.Deserialize(tr);
            }
            catch (System.Xml.XmlException serXE)
            {
                System.Diagnostics.Trace.WriteLine("Error: (MSSql) cannot parse config string", CATEGORY);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.SettingsLoadFailed, serXE);
            }
            catch (InvalidOperationException ioe)
            {
                System.Diagnostics.Trace.WriteLine("Error: (MSSql) cannot parse config string", CATEGORY);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.SettingsLoadFailed, ioe);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error: (MSSql) cannot parse config string", CATEGORY);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.SettingsLoadFailed, e);
            }
            finally
            {
                if (tr != null)
                {
                    tr.Close();
                }
            }
            return config.SqlConfiguration;
        }
        #endregion
    }
}
