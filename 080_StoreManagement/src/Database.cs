using System;
using System.Xml.Serialization;

namespace Store.Management
{
    /// <summary>
    /// One schema of a schema file (XmlRoot MsSql). A provider uses the entries whose ID contains its database type or meta engine name.
    /// </summary>
    [Serializable]
    public class Database
    {
        private string id;
        private int version;
        private Table[] tables = new Table[0];
        private Function[] functions = new Function[0];
        private Generator[] generators = new Generator[0];
        private ForeignKey[] foreignKeys = new ForeignKey[0];
        private Trigger[] triggers = new Trigger[0];
        private StoredProc[] storedProcs = new StoredProc[0];
        private View[] views = new View[0];
        private Role[] roles = new Role[0];
        private Upgrade[] upgrades = new Upgrade[0];
        private Update[] updates = new Update[0];

        [XmlAttribute("ID")]
        public string ID
        {
            get { return id; }
            set { id = value; }
        }

        [XmlAttribute("Version")]
        public int Version
        {
            get { return version; }
            set { version = value; }
        }

        [XmlArray("Tables")]
        [XmlArrayItem("Table")]
        public Table[] Tables
        {
            get { return tables; }
            set { tables = value ?? new Table[0]; }
        }

        [XmlArray("Functions")]
        [XmlArrayItem("Function")]
        public Function[] Functions
        {
            get { return functions; }
            set { functions = value ?? new Function[0]; }
        }

        [XmlArray("Generators")]
        [XmlArrayItem("Generator")]
        public Generator[] Generators
        {
            get { return generators; }
            set { generators = value ?? new Generator[0]; }
        }

        [XmlArray("Foreign_Keys")]
        [XmlArrayItem("Foreign_Key")]
        public ForeignKey[] Foreign_Keys
        {
            get { return foreignKeys; }
            set { foreignKeys = value ?? new ForeignKey[0]; }
        }

        [XmlArray("Triggers")]
        [XmlArrayItem("Trigger")]
        public Trigger[] Triggers
        {
            get { return triggers; }
            set { triggers = value ?? new Trigger[0]; }
        }

        [XmlArray("StoredProcs")]
        [XmlArrayItem("StoredProc")]
        public StoredProc[] StoredProcs
        {
            get { return storedProcs; }
            set { storedProcs = value ?? new StoredProc[0]; }
        }

        [XmlArray("Views")]
        [XmlArrayItem("View")]
        public View[] Views
        {
            get { return views; }
            set { views = value ?? new View[0]; }
        }

        [XmlArray("Roles")]
        [XmlArrayItem("Role")]
        public Role[] Roles
        {
            get { return roles; }
            set { roles = value ?? new Role[0]; }
        }

        [XmlArray("Upgrades")]
        [XmlArrayItem("Upgrade")]
        public Upgrade[] Upgrades
        {
            get { return upgrades; }
            set { upgrades = value ?? new Upgrade[0]; }
        }

        [XmlArray("Updates")]
        [XmlArrayItem("Update")]
        public Update[] Updates
        {
            get { return updates; }
            set { updates = value ?? new Update[0]; }
        }
    }
}
