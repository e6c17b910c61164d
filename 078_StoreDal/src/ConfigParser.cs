/*
 * Turns an XML configuration string into data-access settings for one of three storage back ends.
 * Each static method deserializes the whole string into a Config object and keeps only its own
 * section: the SQL Server method builds a SqlClient connection string, the Firebird method builds
 * an embedded-server connection string whose pooling comes from application settings, and the
 * file-system method returns its section as is. Deserialization failures, whether an XmlException
 * or the InvalidOperationException that XmlSerializer raises for malformed input, are traced and
 * rethrown as a DalException with ConfigurationParse. The methods share no state, so they can be
 * called in any order.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Configuration;
using FirebirdSql.Data.FirebirdClient;
using Store.Exceptions;
using System.Data.SqlClient;
using System.Diagnostics;

namespace Store.Dal
{
    /// <summary>
    /// This class helps to parse the XML configuration. 
    /// </summary>
    public class ConfigParser
    {
        #region SQL

        /// <summary>
        /// The deserialized SQL section is handed back through the out parameter and the built
        /// connection string is the return value; both are produced only when no exception escapes.
        /// </summary>
        public static string ParseMsSqlConfiguration(string configuration, out SqlConfiguration msSqlConfig)
        {
            SqlConnectionStringBuilder sqlConnectionStringBuilder = new SqlConnectionStringBuilder();
            sqlConnectionStringBuilder.ApplicationName = "LANDETRO MailArchiver";

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Config));
                StringReader reader = new StringReader(configuration);
                msSqlConfig = ((Config)serializer.Deserialize(reader)).SqlConfiguration;

                // Build a connection string
                sqlConnectionStringBuilder.DataSource = msSqlConfig.Server;
                // A database name means a catalog on the server; without one, the configured file
                // is attached as a user instance and the catalog is named after the file, so
                // "C:\data\Mail.mdf" gives "Mail".
                if (msSqlConfig.Database != null)
                {
                    sqlConnectionStringBuilder.InitialCatalog = msSqlConfig.Database;
                }
                else
                {
                    sqlConnectionStringBuilder.UserInstance = true;
                    sqlConnectionStringBuilder.AttachDBFilename = msSqlConfig.File;
                    sqlConnectionStringBuilder.InitialCatalog = System.IO.Path.GetFileNameWithoutExtension(msSqlConfig.File);
                }

                // SQL Server authentication copies the login and password; the three Windows modes
                // all set integrated security alone, so they yield the same connection string.
                switch (msSqlConfig.AuthenticationType)
                {
                    case SqlAuthentication.SqlServer:

                        sqlConnectionStringBuilder.UserID = msSqlConfig.Login;
                        sqlConnectionStringBuilder.Password = msSqlConfig.Password;
                        break;

                    case SqlAuthentication.WindowsProcess:
                    case SqlAuthentication.WindowsImpersonation:
                    case SqlAuthentication.WindowsCredentials:

                        sqlConnectionStringBuilder.IntegratedSecurity = true;
                        break;

                    // Any other authentication value stops the build with an
                    // AuthenticationNotSupported error.
                    default:
                        // InvalidSqlAuthenticationType
                        throw new DalException(DalError.AuthenticationNotSupported);
                }
            }
            catch (XmlException ex)
            {
                // Both catch blocks handle the same way, since bad XML can surface as either
                // exception type.
                Trace.WriteLine("Error: (MsSql) Cannot parse config string", "EmailMessageProvider");
                throw new DalException(DalError.ConfigurationParse, ex);
            }
            catch (InvalidOperationException ex)
            {
                Trace.WriteLine("Error: (MsSql) Cannot parse config string", "EmailMessageProvider");
                throw new DalException(DalError.ConfigurationParse, ex);
            }

            return sqlConnectionStringBuilder.ConnectionString;
        }

        #endregion


        #region FireBird

        public static string ParseFBConfiguration(string configuration, out SqlConfiguration fbSqlConfig)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Config));
                StringReader reader = new StringReader(configuration);
                fbSqlConfig = ((Config)serializer.Deserialize(reader)).SqlConfiguration;

                FbConnectionStringBuilder parser = new FbConnectionStringBuilder();
                // Only the File setting is used for Firebird; Server, Database and the
                // authentication fields of the section are ignored here.
                parser["initial catalog"] = fbSqlConfig.File;

                // The user and password are fixed values rather than taken from the configuration,
                // and the server type is always embedded.
                parser["user id"] = "SYSDBA";
                parser.Password = "masterkey";
                parser.ServerType = FbServerType.Embedded;
                bool fbPooling = true;
                // TryParse fails when the FBConnectionPooling setting is missing or not
                // "true"/"false", and on failure it sets its out value to false, so the default of
                // true has to be restored explicitly.
                if (!bool.TryParse(ConfigurationManager.AppSettings["FBConnectionPooling"], out fbPooling))
                {
                    fbPooling = true;
                }

                if (!fbPooling)
                {
                    Trace.WriteLine("(FB) Connection pooling is turned off.", "EmailMessageProvider");
                }
                parser.Pooling = fbPooling;

                return parser.ConnectionString;
            }
            catch (XmlException ex)
            {
                Trace.WriteLine("Error: (FB) Cannot parse config string", "EmailMessageProvider");
                throw new DalException(DalError.ConfigurationParse, ex);
            }
            catch (InvalidOperationException ex)
            {
                Trace.WriteLine("Error: (FB) Cannot parse config string", "EmailMessageProvider");
                throw new DalException(DalError.ConfigurationParse, ex);
            }
        }
        #endregion

        #region FileSystem

        /// <summary>
        /// Only the FileSystem section is read; nothing from it is validated before it is returned.
        /// </summary>
        public static FSConfiguration ParseFSConfiguration(string configuration)
        {
            try
            {
                FSConfiguration fsConfiguration;

                XmlSerializer serializer = new XmlSerializer(typeof(Config));
                StringReader reader = new StringReader(configuration);
                fsConfiguration = ((Config)serializer.Deserialize(reader)).FileSystem;
                
                return fsConfiguration;
            }
            catch (XmlException ex)
            {
                // The trace category matches the other methods, so all parse failures are logged
                // together.
                Trace.WriteLine("Error: (FS) Cannot parse config string", "EmailMessageProvider");
                throw new DalException(DalError.ConfigurationParse, ex);
            }
            catch (InvalidOperationException ex)
            {
                Trace.WriteLine("Error: (FS) Cannot parse config string", "EmailMessageProvider");
                throw new DalException(DalError.ConfigurationParse, ex);
            }
        }

        #endregion
    }
}
