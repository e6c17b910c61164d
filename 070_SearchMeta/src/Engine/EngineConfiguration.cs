/*
 * Holds the SQL Server connection settings for one meta store and converts them to and from a
 * MetaEngineConfig XML element and a SqlClient connection string. The constructors with arguments,
 * Parse and Clone all go through Init, which chooses between an attached database file and a named
 * database. With a file, DB is generated from the store GUID; without one, File is emptied and DB
 * takes the given name. Parse(Guid, string) and Clone recover that choice from whether File is
 * non-empty. The store GUID never appears in the XML, so it has to be supplied separately when
 * parsing.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;

using BradaTro.CS;

namespace Search.Meta.Engine
{
    [Serializable]
    [XmlRootAttribute("MetaEngineConfig")]
    public sealed class EngineConfiguration : IEquatable<EngineConfiguration>, ICloneable
    {
        /// <summary>
        /// Trace category used when XML parsing fails.
        /// </summary>
        private const string CATEGORY = "MetaConfiguration";

        private Guid storeGuid;

        [XmlElement("AuthenticationType")]
        public Authentication AuthenticationType
        {
            get
            {
                return authenticationType;
            }
            set
            {
                authenticationType = value;
            }
        }

        [XmlElement("Server")]
        public string Server
        {
            get
            {
                return serverName;
            }
            set
            {
                serverName = value;
            }
        }

        /// <summary>
        /// IsNullable makes XmlSerializer write a null value as an empty element marked xsi:nil
        /// instead of leaving the element out; Password, DB and File behave the same way.
        /// </summary>
        [XmlElement("Login", IsNullable = true)]
        public string Login
        {
            get
            {
                return userName;
            }
            set
            {
                userName = value;
            }
        }

        [XmlElement("Password", IsNullable = true)]
        public string Password
        {
            get
            {
                return userPassword;
            }
            set
            {
                userPassword = value;
            }
        }

        [XmlElement("DB", IsNullable = true)]
        public string DB
        {
            get
            {
                return databaseName;
            }
            set
            {
                databaseName = value;
            }
        }

        [XmlElement("File", IsNullable = true)]
        public string File
        {
            get
            {
                return databaseFileName;
            }
            set
            {
                databaseFileName = value;
            }
        }

        /// <summary>
        /// Besides setting the connection flag, this decides ShouldDetach: an attached file is
        /// reported for detaching only when this is false.
        /// </summary>
        [XmlElement("UserInstance")]
        public bool UserInstance
        {
            get
            {
                return userInstance;
            }
            set
            {
                userInstance = value;
            }
        }

        /// <summary>
        /// Excluded from XML, so a serialized configuration carries no GUID, and a freshly
        /// deserialized instance keeps Guid.Empty until Init copies one in.
        /// </summary>
        [XmlIgnore]
        internal Guid StoreGuid
        {
            get
            {
                return storeGuid;
            }
            set
            {
                storeGuid = value;             
            }
        }

        private Authentication authenticationType;
        private string serverName;
        private string userName;
        private string userPassword;
        private string databaseName;
        private string databaseFileName;
        private bool userInstance;
        /// <summary>
        /// Dummy constructor only meant for xml serialization.
        /// </summary>
        public EngineConfiguration()
        {

        }

        /// <summary>
        /// Used only by the static Parse, so StoreGuid is set before the instance Parse hands it to
        /// Init.
        /// </summary>
        private EngineConfiguration(Guid storeGuid)
        {
            StoreGuid = storeGuid;
        }

        /// <summary>
        /// Constructs an engine configuration that is a reference to a database file.
        /// </summary>
        /// <param name="storeGuid">Guid of the store the configuration is affecting</param>
        /// <param name="server">Server instance</param>
        /// <param name="userInstance">Defines if the engine should run under the user or administrator</param>
        /// <param name="authenticationType">Authentication type.</param>
        /// <param name="databaseFileName">Physical database file</param>
        public EngineConfiguration(Guid storeGuid, string server, bool userInstance, Authentication authenticationType, string databaseFileName)
        {
            // File-based form with empty login and password strings; Init generates DB from
            // storeGuid.
            Init(storeGuid, server, userInstance, authenticationType, string.Empty, string.Empty, true, databaseFileName);
        }

        public EngineConfiguration(Guid storeGuid, string server, bool userInstance, Authentication authenticationType, string login, string password, bool isFile, string database)
        {
            Init(storeGuid, server, userInstance, authenticationType, login, password, isFile, database);
        }

        /// <summary>
        /// Example: isFile true with database "C:\m.mdf" sets File to that path and DB to
        /// "BradaTroIX" plus the GUID; isFile false with "Meta" sets File to "" and DB to "Meta".
        /// </summary>
        private void Init(Guid indexGuid, string server, bool userInstance, Authentication authenticationType, string userName, string password, bool isFile, string database)
        {
            StoreGuid = indexGuid;
            Server = server;
            UserInstance = userInstance;
            AuthenticationType = authenticationType;

            Login = userName;
            Password = password;
            if (isFile)
            {
                File = database;
                // Reads the storeGuid field, which StoreGuid set just above, so the name is always
                // "BradaTroIX" followed by this store's GUID.
                DB = "BradaTroIX" + storeGuid.ToString();
            }
            else
            {                
                // The DB setter writes the same field, so both steps leave databaseName equal to
                // database.
                databaseName = database;
                File = string.Empty;
                DB = databaseName;    
            }
        }

        #region Format and Parsing
        /// <summary>
        /// Deserializes into a temporary instance and copies its values through Init, so in file
        /// mode any DB in the XML is discarded and regenerated from this instance's GUID.
        /// XmlSerializer reports malformed XML as InvalidOperationException, so both exception
        /// types end up as MetaException with Error.ConfigurationError.
        /// </summary>
        private void Parse(string xmlConfig)
        {
            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(EngineConfiguration));

                StringReader sr = new StringReader(xmlConfig);
                EngineConfiguration ec = (EngineConfiguration)ser.Deserialize(sr);
                string database = string.Empty;
                bool isFile = false;
                if (string.IsNullOrEmpty(ec.File))
                {
                    isFile = false;
                    database = ec.DB;
                }
                else
                {
                    isFile = true;
                    database = ec.File;
                }
             
                // StoreGuid here is the one given to the private constructor; ec.StoreGuid would
                // be Guid.Empty.
                Init(StoreGuid, ec.serverName, ec.UserInstance, ec.AuthenticationType, ec.Login, ec.Password, isFile, database);
            }
            catch (XmlException ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: Cannot parse config string", CATEGORY);
                throw new MetaException(Error.ConfigurationError, ex);
            }
            catch (InvalidOperationException ex)
            {                
                System.Diagnostics.Trace.WriteLine("Error: Cannot parse config string", CATEGORY);
                throw new MetaException(Error.ConfigurationError, ex);
            }
        }

        /// <summary>
        /// Only MsSql is handled; any other engine type throws ConfigurationNotSupported. Example:
        /// SqlServer authentication, UserInstance false and File "m.mdf" give Data Source, User ID,
        /// Password, Initial Catalog set to DB and AttachDbFilename; either Windows authentication
        /// replaces the user and password with Integrated Security.
        /// </summary>
        public string GetConnectionString(MetaDbEngine engineType)
        {
            string ret = string.Empty;

            switch (engineType)
            {
                case MetaDbEngine.MsSql:
                     SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                    builder.DataSource = Server;

                    switch (AuthenticationType)
                    {
                        case Authentication.SqlServer:
                            builder.UserID = Login;
                            builder.Password = Password;
                            break;
                        case Authentication.WindowsProcess:
                        case Authentication.WindowsCredentials:
                            builder.IntegratedSecurity = true;
                            break;
                        default:
                            // Authentication values other than the three listed are rejected
                            // before any string is produced.
                            throw new MetaException(Error.AuthenticationNotSupported);
                    }

                    builder.UserInstance = UserInstance;
                    // In file mode the generated DB name becomes the catalog name for the attached
                    // file.
                    builder.InitialCatalog = DB;

                    if (!string.IsNullOrEmpty(File))
                    {
                        builder.AttachDBFilename = File;
                    }

                    ret = builder.ConnectionString;
                    break;
                default:
                    throw new MetaException(Error.ConfigurationNotSupported);
            }

            return ret;
        }

        /// <summary>
        /// Serializes rather than parses. Loading the output into an XmlDocument and returning the
        /// MetaEngineConfig element's OuterXml drops the XML declaration, leaving a fragment that
        /// Parse(Guid, string) accepts back.
        /// </summary>
        public string Parse()
        {
            XmlElement ret = null;
            XmlSerializer ser = new XmlSerializer(typeof(EngineConfiguration));

            using (StringWriter sw = new StringWriter())
            {
                ser.Serialize(sw, this);

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(sw.ToString());

                ret = doc["MetaEngineConfig"];
            }

            return ret.OuterXml;
        }

        /// <summary>
        /// Builds a configuration out fromt the input string.
        /// </summary>
        /// <param name="indexGuid">Guid for the owning index.</param>
        /// <param name="xmlConfig">Configuration in XML format.</param>
        /// <returns>Configuration</returns>
        public static EngineConfiguration Parse(Guid indexGuid, string xmlConfig)
        {
            EngineConfiguration ret = new EngineConfiguration(indexGuid);
            ret.Parse(xmlConfig);
            
            return ret;
        }
        #endregion

        /// <summary>
        /// Example: UserInstance false and File "m.mdf" give true; UserInstance true, or an empty
        /// File, give false.
        /// </summary>
        public bool ShouldDetach()
        {
            return !UserInstance && !string.IsNullOrEmpty(File);
        }

        /// <summary>
        /// The string members are compared with string.Equals, so null values are allowed.
        /// </summary>
        public bool Equals(EngineConfiguration other)
        {            
            // Includes StoreGuid, which the XML lacks, so configurations parsed from identical XML
            // for different stores are not equal.
            return  StoreGuid.Equals(other.StoreGuid) &&             
                    string.Equals(Server, other.Server) &&
                    string.Equals(Login, other.Login) &&
                    string.Equals(Password, other.Password) &&
                    string.Equals(DB, other.DB) &&
                    string.Equals(File, other.File) &&
                    AuthenticationType.Equals(other.AuthenticationType) &&
                    UserInstance.Equals(other.UserInstance);
        }

        /// <summary>
        /// Rebuilds through the public constructor instead of copying fields, so the clone passes
        /// through Init and, in file mode, has its DB regenerated from StoreGuid.
        /// </summary>
        public object Clone()
        {
            string database = string.Empty;
            bool isFile = false;
            if (string.IsNullOrEmpty(File))
            {
                isFile = false;
                database = DB;
            }
            else
            {
                isFile = true;
                database = File;
            }

            return new EngineConfiguration(StoreGuid, serverName, UserInstance, AuthenticationType, Login, Password, isFile, database);
        }
    }
}
