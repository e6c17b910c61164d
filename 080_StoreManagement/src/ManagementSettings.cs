/*
 * Classes that XmlSerializer maps onto the management settings XML. A ManagementSettings root
 * holds DB entries. Each DB names an assembly and object and lists Provider entries by Type, and
 * each Provider lists SchemaData entries. Each list is kept in an ArrayList and exposed as an
 * array property; the serializer builds the array from the XML and assigns it through the setter.
 * Getters copy into a new array and setters replace the list, so editing a returned array does not
 * change the object.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;

namespace Store.Management
{
    [XmlRoot("ManagementSettings")]
    [Serializable]
    public class ManagementSettings
    {
        #region Private Members
        /// <summary>
        /// Only DB objects are added, which the typed CopyTo in the Databases getter relies on.
        /// </summary>
        private ArrayList listDatabases;
        #endregion

        #region Constructors
        /// <summary>
        /// XmlSerializer needs a parameterless constructor. Starting the list empty lets the getter
        /// work when the XML has no Databases element.
        /// </summary>
        public ManagementSettings()
        {
            this.listDatabases = new ArrayList();
        }
        #endregion

        #region Public Properties
        [XmlArray("Databases")]
        public DB[] Databases
        {
            get
            {
                DB[] array = new DB[this.listDatabases.Count];
                this.listDatabases.CopyTo(array);
                return array;
            }
            set
            {
                // A null assignment is ignored and keeps the current entries instead of clearing
                // them.
                if (value == null) return;
                DB[] array = (DB[])value;
                this.listDatabases.Clear();
                foreach(DB db in array)
                    this.listDatabases.Add(db);
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns the zero-based index the entry got, e.g. 0 for the first database added.
        /// </summary>
        public int AddDatabase(DB db)
        {
            return this.listDatabases.Add(db);
        }
        
        #endregion
    }

    // class representing each Provider element in xml
    //
    public class Provider
    {
        #region Private Members
        private string type;
        private ArrayList listSchemas;
        #endregion

        #region Constructors
        public Provider() 
        {
            this.listSchemas = new ArrayList();
        }

        public Provider(string type)
        {
            this.type = type;
            this.listSchemas = new ArrayList();
        }
        #endregion

        #region XmlSerializer
        /// <summary>
        /// Serialized as a Schemas element with one Schema child per entry.
        /// </summary>
        [XmlArray("Schemas")]
        [XmlArrayItem("Schema")]
        public SchemaData[] Schemas
        {
            get
            {
                SchemaData[] array = new SchemaData[this.listSchemas.Count];
                this.listSchemas.CopyTo(array);
                return array;
            }
            set
            {
                if (value == null) return;
                SchemaData[] array = (SchemaData[])value;
                this.listSchemas.Clear();
                foreach (SchemaData sd in array)
                    this.listSchemas.Add(sd);
            }
        }
        #endregion

        #region Public Methods
        public int AddSchema(SchemaData schema)
        {
            return this.listSchemas.Add(schema);
        }
        #endregion

        #region Public Properties
        [XmlAttribute("Type")]
        public string Type
        {
            get { return this.type; }
            set { this.type = value; }
        }
        #endregion
    }
    // class representing each DB element in xml
    //
    public class DB
    {
        #region Private Members
        /// <summary>
        /// Type and MetaEngine share the DatabaseType enum and are both written as attributes.
        /// </summary>
        private DatabaseType type;
        private DatabaseType metaEngine;
        private string assemblyName;
        private string objectName;
        private ArrayList listAppIDProviders;
        #endregion

        #region Constructors
        public DB() 
        {
            this.listAppIDProviders = new ArrayList();
        }

        public DB(DatabaseType type, DatabaseType metaEngine, string assemblyName, string objectName)
        {
            this.type = type;
            this.metaEngine = metaEngine;
            this.assemblyName = assemblyName;
            this.objectName = objectName;
            this.listAppIDProviders = new ArrayList();
        }
        #endregion

        #region Public Properties
        [XmlAttribute("Type")]
        public DatabaseType Type
        {
            get { return this.type; }
            set { this.type = value; }
        }

        [XmlAttribute("MetaEngine")]
        public DatabaseType MetaEngine
        {
            get { return this.metaEngine; }
            set { this.metaEngine = value; }
        }
        
        /// <summary>
        /// AssemblyName and ObjectName are child elements, not attributes.
        /// </summary>
        [XmlElement("AssemblyName")]
        public string AssemblyName
        {
            get { return assemblyName; }
            set { this.assemblyName = value; }
        }

        [XmlElement("ObjectName")]
        public string ObjectName
        {
            get { return this.objectName; }
            set { this.objectName = value; }
        }

        /// <summary>
        /// No XmlArrayItem name is given, so each entry uses the serializer's default item name,
        /// taken from the Provider type.
        /// </summary>
        [XmlArray("AppIDProviders")]
        public Provider[] Providers
        {
            get
            {
                Provider[] array = new Provider[this.listAppIDProviders.Count];
                this.listAppIDProviders.CopyTo(array);
                return array;
            }
            set
            {
                if (value == null) return;
                Provider[] array = (Provider[])value;
                this.listAppIDProviders.Clear();
                foreach (Provider p in array)
                    this.listAppIDProviders.Add(p);
            }
        }
        #endregion

        #region Public Methods
        public int AddProvider(Provider provider)
        {
            return this.listAppIDProviders.Add(provider);
        }
        #endregion
    }

    /// <summary>
    /// One Schema entry of a provider. Every field is an XML attribute, and an enum attribute whose
    /// text matches no member of its enum makes deserialization fail.
    /// </summary>
    public class SchemaData
    {
        #region Private Members
        private MessageType msgType;
        private string schemaName;
        private string schemaGuid;
        private SchemaTypes schemaType;
        private string versionTable;
        private string product;
        private int version;
        #endregion

        #region Constructors
        /// <summary>
        /// Needed by XmlSerializer, which then fills the properties one by one.
        /// </summary>
        public SchemaData() { }

        public SchemaData(MessageType msgType, string schemaName, string schemaGuid, SchemaTypes schemaType,
                          string versionTable, string product, int version)
        {
            this.msgType = msgType;
            this.schemaName = schemaName;
            this.schemaGuid = schemaGuid;
            this.schemaType = schemaType;
            this.versionTable = versionTable;
            this.product = product;
            this.version = version;
        }
        #endregion

        #region Public Properties
        [XmlAttribute("MessageType")]
        public MessageType MessageType
        {
            get { return this.msgType; }
            set { this.msgType = value; }
        }

        [XmlAttribute("SchemaName")]
        public string SchemaName
        {
            get { return this.schemaName; }
            set { this.schemaName = value; }
        }

        [XmlAttribute("SchemaGuid")]
        public string SchemaGuid
        {
            get { return this.schemaGuid; }
            set { this.schemaGuid = value; }
        }

        [XmlAttribute("SchemaType")]
        public SchemaTypes SchemaType
        {
            get { return this.schemaType; }
            set { this.schemaType = value; }
        }

        [XmlAttribute("VersionTable")]
        public string VersionTable
        {
            get { return this.versionTable; }
            set { this.versionTable = value; }
        }

        [XmlAttribute("Product")]
        public string Product
        {
            get { return this.product; }
            set { this.product = value; }
        }

        [XmlAttribute("Version")]
        public int Version
        {
            get { return this.version; }
            set { this.version = value; }
        }
        #endregion
    }
}
