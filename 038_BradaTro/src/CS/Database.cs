/*3.0.0.1*/ using System;
using System.IO;
using System.Security.Permissions;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using BradaTro.Utilities;
using System.Xml.XPath;

namespace BradaTro.CS
{
    /// <summary>
    /// Represents a database and its settings<br/>
    /// Serializable, that is it can be passed (in configuration context)
    /// from Service to clients outside insecure domain, so it will be (optionally) encrypted on 
    /// Service side and decrypted on the client side
    /// Unique identifier is the Guid
    /// </summary>
    [Serializable]
    public class Database : ISerializable
    {
        DatabaseType databaseType;                                  //< database type
        MessageType messageType = MessageType.Eml;                  //< message type for which this database is configured

        string guid;                                                //< guid that uniquely identifies the database
        bool visible;                                               //< if true this database should be visible to external clients
        bool readOnly = false;                                      //< local, client-side, flag whether this database is readonly, 
                                                                    // i.e. cannot be changed (to be used by client UI, not the Service)
        string databaseName;                                        //< database name - visible only to external clients, irrelevant 
                                                                    //for GWRemote proper functioning
        string description;                                         //< database description - visible only to external clients, irrelevant 
                                                                    //for GWRemote proper functioning
        XmlElement configArchive;                                   //< database archive configuration - XmlElement to be interpreted by the database
                                                                    // specific archive engine - of no relevance to other objects
        XmlElement configBrowse;                                    //< database retrieval configuration - XmlElement to be interpreted by the database
                                                                    // specific retrieval engine - of no relevance to other objects

        MetaDbEngine metaDbEngine = MetaDbEngine.None;              //< type of the meta database that is connected to this archving database

        bool retention = false;                                     //< if true signifies a retention database i.e a db that items get moved to for retention purposes


        /// <summary>
        /// Gets or Sets the database type
        /// </summary>
        [XmlAttribute]
        public DatabaseType DatabaseType
        {
            get { return databaseType; }
            set { databaseType = value; }
        }

        /// <summary>
        /// Gets or sets the type of the meta database engine that is associated with this archiving database
        /// </summary>
        [XmlAttribute]
        public MetaDbEngine MetaEngine
        {
            get { return metaDbEngine; }
            set { metaDbEngine = value; }
        }

        /// <summary>
        /// Gets or sets the type of the message for which this database is configured
        /// </summary>
        [XmlAttribute]
        public MessageType MessageType
        {
            get { return messageType; }
            set { messageType = value; }
        }

        /// <summary>
        /// Gets or sets the unique guid of this database
        /// </summary>
        [XmlAttribute]
        public string Guid
        {
            get { return guid; }
            set { guid = value; }
        }

        /// <summary>
        /// Gets or sets the value indicating if the database is visible to external clients
        /// </summary>
        [XmlAttribute]
        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        /// <summary>
        /// Gets or sets the flag indicating if the object is Read Only
        /// </summary>
        [XmlAttribute]
        public bool ReadOnly
        {
            get { return readOnly; }
            set { readOnly = value; }
        }

        /// <summary>
        /// Gets or sets the database name
        /// </summary>
        public string DatabaseName
        {
            get { return databaseName; }
            set { databaseName = value; }
        }

        /// <summary>
        /// Gets or sets the database description
        /// </summary>
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// Gets or sets the database archive configuration
        /// </summary>
        public XmlElement ConfigArchive
        {
            get { return configArchive; }
            set { configArchive = value; }
        }

        /// <summary>
        /// Gets or sets the database retrieval configuration
        /// </summary>
        public XmlElement ConfigBrowse
        {
            get { return configBrowse; }
            set { configBrowse = value; }
        }

        /// <summary>
        /// Gets or sets the retenttion flag
        /// </summary>
        [XmlAttribute]
        public bool Retention
        {
            get
            {
                return this.retention;
            }
            set
            {
                this.retention = value;
            }
        }

        /// <summary>
        /// Parameterless constructor - to be used ONLY by serialization
        /// and deserialization mechanisms
        /// </summary>
        public Database()
        {
  
        }

        /// <summary>
        /// Builds a copy of a given Database object
        /// </summary>
        /// <param name="source">The source database to build a copy from</param>
        public Database(Database source)
        {
            guid = source.Guid;
            messageType = source.MessageType;
            databaseType = source.DatabaseType;
            databaseName = source.DatabaseName;
            // The XmlElement references are shared with the source, not cloned, so editing the
            // archive or browse configuration through the copy also changes the source.
            configArchive = source.ConfigArchive;
            configBrowse = source.ConfigBrowse;
            visible = source.Visible;
            readOnly = source.ReadOnly;
            description = source.Description;

            metaDbEngine = source.MetaEngine;
            retention = source.retention;
        }

        /// <summary>
        /// Default constructor used ONLY by the serialization mechanism to provide deserialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected Database(SerializationInfo info, StreamingContext context)
        {
            // The key names and value types here must match GetObjectData exactly. A missing or
            // renamed key throws SerializationException, so data written before metaEngine or
            // retention were added cannot be read.
            databaseType = (DatabaseType)info.GetInt32("type");
            guid = info.GetString("guid");
            databaseName = info.GetString("name");
            visible = info.GetBoolean("visible");
            readOnly = info.GetBoolean("readOnly");
            description = info.GetString("description");

            metaDbEngine = (MetaDbEngine)info.GetInt32("metaEngine");
            retention = info.GetBoolean("retention");

            // Data written before the message type was carried has no such key and reads as Eml.
            foreach (SerializationEntry entry in info)
            {
                if (entry.Name == "messageType")
                {
                    messageType = (MessageType)info.GetInt32("messageType");
                    break;
                }
            }

            // A null string means the element was absent when written. In that case the field is
            // left null instead of holding an empty document.
            if (info.GetString("configArchive") != null)
            {
                XmlDocument docConfigArchive = new XmlDocument();
                // Setting the resolver to null stops the parser from fetching external DTDs or
                // entities named in the incoming XML.
                docConfigArchive.XmlResolver = null;
                docConfigArchive.LoadXml(info.GetString("configArchive"));
                // Each element lives in its own XmlDocument, so it does not share an owner
                // document with other settings.
                configArchive = docConfigArchive.DocumentElement;
            }

            if (info.GetString("configBrowse") != null)
            {
                XmlDocument docConfigBrowse = new XmlDocument();
                docConfigBrowse.XmlResolver = null;
                docConfigBrowse.LoadXml(info.GetString("configBrowse"));
                configBrowse = docConfigBrowse.DocumentElement;
            }
        }

        /// <summary>
        /// Loads the xml serialized string into a Database instance
        /// </summary>
        /// <param name="xml">The string containing the Database instance serialized to xml</param>
        /// <returns>Database instance</returns>
        public static Database LoadXml(string xml)
        {
            Database database;

            // XmlSerializer round-trips only public read/write properties.
            XmlSerializer serializer = new XmlSerializer(typeof(Database));
            StringReader reader = null;

            try
            {
                reader = new StringReader(xml);
                // Malformed XML raises InvalidOperationException from the serializer. The finally
                // block still closes the reader.
                database = (Database)serializer.Deserialize(reader);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            return database;
        }

        /// <summary>
        /// Saves the Database instance as xml string
        /// </summary>
        /// <param name="database">Database instance to serialize</param>
        /// <returns>Database instance serialized as xml string</returns>
        public static string SaveXml(Database database)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Database));
            StringWriter writer = null;

            try
            {
                writer = new StringWriter();
                serializer.Serialize(writer, database);
                return writer.ToString();
            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }

        }


        #region ISerializable Members

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        /// <summary>
        /// Populates the given SerializationInfo with data types, in the given StreamingContext
        /// </summary>
        /// <param name="info">The SerializationInfo object in which to insert serialization data</param>
        /// <param name="context">The StreamingContext associated with this serialization operation</param>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("type", (int)databaseType);
            info.AddValue("messageType", (int)messageType);
            info.AddValue("guid", guid);
            info.AddValue("name", databaseName);
            info.AddValue("visible", visible);
            info.AddValue("readOnly", readOnly);
            info.AddValue("description", description);

            info.AddValue("metaEngine", (int)metaDbEngine);
            info.AddValue("retention", retention);

            // Elements are sent as OuterXml text. The deserializing constructor reparses them into
            // new documents, and a null value marks an absent element.
            if (configArchive != null)
                info.AddValue("configArchive", configArchive.OuterXml);
            else
                info.AddValue("configArchive", null);

            if (configBrowse != null)
                info.AddValue("configBrowse", configBrowse.OuterXml);
            else
                info.AddValue("configBrowse", null);
        }

        #endregion
    }
}
