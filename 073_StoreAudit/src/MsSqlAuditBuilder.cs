/*
 * Builds SqlConnection objects for audit storage from an XML configuration string, and prepares
 * commands and parameters on them. CreateConnection deserializes the string into a Config and
 * assembles a non-pooled connection string from its server and database. It then adds SQL login or
 * integrated security according to the authentication type. For two Windows modes it also starts
 * impersonation and keeps the context in a field, so each CreateConnection should be paired with
 * DisposeContext once the connection is done, because a later call replaces the stored context.
 * The PrepareCommand overloads and AddParamToSqlCmd then build commands on the returned
 * connection.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BradaTro.Ada.Security;
using Store.Dal;
using System.Xml.Serialization;
using System.Xml;
using BradaTro.Exceptions;

namespace Store.Audit
{
    public class MsSqlAuditBuilder
    {
        /// <summary>
        /// Trace category attached to every message written by this class.
        /// </summary>
        private const string CATEGORY = "AuditProviders";
        /// <summary>
        /// Impersonation context started by CreateConnection in the WindowsCredentials and
        /// WindowsImpersonation modes; it stays null until then and is undone only by
        /// DisposeContext.
        /// </summary>
        private System.Security.Principal.WindowsImpersonationContext context = null;

        #region Constructor

        public MsSqlAuditBuilder()
        {
            System.Diagnostics.Trace.WriteLine("(MSSql) Initializing", CATEGORY);
        }

        #endregion

        #region Public Fuction


        /// <summary>
        /// Returns an unopened connection, which the caller opens. If the authentication type
        /// matches no case, connection stays null and null is returned. Any exception is rewrapped
        /// as AuditException with ConnectionFailed, including the SettingsLoadFailed AuditException
        /// from ParseConfiguration, which becomes the inner exception.
        /// </summary>
        public SqlConnection CreateConnection(string configuration)
        {
            SqlConnection connection = null;
            TraceSwitch GlobalSwitch = new TraceSwitch("Global", "All purpose switch");

            if (GlobalSwitch.TraceVerbose)
            {
                // Only the length of the configuration string is traced, not its content, since
                // the string carries the login and password.
                System.Diagnostics.Trace.WriteLine(string.Format("(MSSql) Creating connection from: *** ({0})", configuration.ToString().Length), CATEGORY);
            }
            else
            {
                System.Diagnostics.Trace.WriteLine(string.Format("(MSSql) Creating connection from: *** ({0})", configuration.ToString().Length), CATEGORY);
            }

            try
            {
                SqlConfiguration sqlConfiguration = ParseConfiguration(configuration);

                SqlConnectionStringBuilder connectionStringBuilder = new SqlConnectionStringBuilder();

                // With pooling off, each connection opens its own physical session under whatever
                // identity is current when it is opened.
                connectionStringBuilder.Pooling = false;
                connectionStringBuilder.Add("Server", sqlConfiguration.Server);
                connectionStringBuilder.Add("Database", sqlConfiguration.Database);

                System.Diagnostics.Trace.WriteLine(string.Format("(MSSql) Authentication Type >> [{0}]", sqlConfiguration.AuthenticationType), CATEGORY);

                switch (sqlConfiguration.AuthenticationType)
                {
                    case SqlAuthentication.SqlServer:
                        connectionStringBuilder.Add("User Id", sqlConfiguration.Login);
                        connectionStringBuilder.Add("Password", sqlConfiguration.Password);
                        connection = new SqlConnection(connectionStringBuilder.ConnectionString);
                        break;
                    // Logs on with the configured Login and Password and impersonates that
                    // account; integrated security authenticates as it only if the connection is
                    // opened before DisposeContext undoes the impersonation.
                    case SqlAuthentication.WindowsCredentials:
                        connectionStringBuilder.Add("Integrated Security", "SSPI");
                        connection = new SqlConnection(connectionStringBuilder.ConnectionString);

                        AdaFormsIdentity fId = new AdaFormsIdentity(sqlConfiguration.Login, sqlConfiguration.Password);
                        context = fId.ImpersonateUser();
                        break;
                    case SqlAuthentication.WindowsImpersonation:
                        connectionStringBuilder.Add("Integrated Security", "SSPI");
                        connection = new SqlConnection(connectionStringBuilder.ConnectionString);

                        // Impersonates the current thread principal: a Windows identity through
                        // its system identity, a forms identity through ImpersonateUser; if it is
                        // neither, context is not set and the process account is used.
                        AdaWindowsIdentity wId = System.Threading.Thread.CurrentPrincipal.Identity as AdaWindowsIdentity;
                        AdaFormsIdentity fId1 = System.Threading.Thread.CurrentPrincipal.Identity as AdaFormsIdentity;

                        if (wId != null)
                        {
                            context = wId.SystemIdentity.Impersonate();
                        }
                        else if (fId1 != null)
                        {
                            context = fId1.ImpersonateUser();
                        }
                        break;
                    // Integrated security under the process account, with no impersonation
                    // started.
                    case SqlAuthentication.WindowsProcess:
                        connectionStringBuilder.Add("Integrated Security", "SSPI");
                        connection = new SqlConnection(connectionStringBuilder.ConnectionString);
                        break;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Error: (MSSql) Creating Connection: {0}", ex.Message), CATEGORY);
                throw new AuditException(AuditError.ConnectionFailed, ex);
            }

            return connection;
        }

        /// <summary>
        /// Undoes and releases any impersonation started by CreateConnection and does nothing when
        /// none was started; errors are traced and never thrown to the caller.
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
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Error: (MSSql) Disposing context: {0}", ex.Message), CATEGORY);
            }
        }


        /// <summary>
        /// Reads CommandTimeout from appSettings on every call; a missing, non-numeric, zero or
        /// negative value yields 120 seconds, e.g. "abc" makes TryParse give 0, which becomes 120.
        /// </summary>
        internal SqlCommand PrepareCommand(SqlConnection connection, CommandType cmdType, string cmdText)
        {
            SqlCommand cmd = connection.CreateCommand();
            int commandTimeout;

            cmd.Connection = connection;
            cmd.CommandType = cmdType;
            cmd.CommandText = cmdText;

            int.TryParse(ConfigurationManager.AppSettings["CommandTimeout"], out commandTimeout);

            if (commandTimeout <= 0)
            {
                commandTimeout = 120;
            }

            cmd.CommandTimeout = commandTimeout;

            return cmd;
        }


        /// <summary>
        /// Applies the given timeout exactly as passed, with no default or range check.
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
        /// Prepares a stored procedure call using the appSettings timeout rule of the first
        /// overload.
        /// </summary>
        internal SqlCommand PrepareCommand(SqlConnection connection, string cmdText)
        {
            return PrepareCommand(connection, CommandType.StoredProcedure, cmdText);
        }


        /// <summary>
        /// When a parameter with this name is already on the command, it is returned with its type,
        /// size and direction unchanged and only its value updated. A null paramValue leaves the
        /// value untouched, so DBNull.Value must be passed to send SQL NULL.
        /// </summary>
        internal SqlParameter AddParamToSqlCmd(SqlCommand sqlCmd, string paramId, SqlDbType sqlType, int paramSize, ParameterDirection paramDirection, object paramValue)
        {
            SqlParameter param = null;

            if (sqlCmd == null)
            {
                throw new ArgumentNullException("sqlCmd");
            }

            // Only the empty string is rejected here.
            if (paramId == string.Empty)
            {
                throw new ArgumentOutOfRangeException("paramId");
            }

            if (sqlCmd.Parameters.Contains(paramId))
            {
                param = sqlCmd.Parameters[paramId];
            }
            else
            {
                param = sqlCmd.CreateParameter();
                param.ParameterName = paramId;
                param.SqlDbType = sqlType;
                param.Direction = paramDirection;


                // Size is set only when positive; zero or less leaves the provider default in
                // place.
                if (paramSize > 0)
                {
                    param.Size = paramSize;
                }
                param = sqlCmd.Parameters.Add(param);
            }

            if (paramValue != null)
            {
                param.Value = paramValue;
            }

            return param;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Deserializes the XML into Config and returns its SqlConfiguration. Every failure,
        /// whether malformed XML or a shape the serializer rejects, becomes AuditException with
        /// SettingsLoadFailed, and the reader is closed in finally on all paths.
        /// </summary>
        private SqlConfiguration ParseConfiguration(string configuration)
        {
            Config connectionConfigObject = null; ;
            StringReader stream = null;

            try
            {
                XmlSerializer connectionConfigSerializer = new XmlSerializer(typeof(Config));

                stream = new StringReader(configuration);

                connectionConfigObject = (Config)connectionConfigSerializer.Deserialize(stream);
            }
            catch (XmlException ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: (MSSql) Cannot parse config string", CATEGORY);
                throw new AuditException(AuditError.SettingsLoadFailed, ex);
            }
            catch (InvalidOperationException ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: (MSSql) Cannot parse config string", CATEGORY);
                throw new AuditException(AuditError.SettingsLoadFailed, ex);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: (MSSql) Cannot parse config string", CATEGORY);
                throw new AuditException(AuditError.SettingsLoadFailed, ex);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }

            return connectionConfigObject.SqlConfiguration;
        }

        #endregion
    }
}
