using System;
using System.Xml.Serialization;

namespace Store.Management
{
    /// <summary>
    /// A foreign key of a schema, added to Table by one SQL block after the tables exist.
    /// </summary>
    [Serializable]
    public class ForeignKey
    {
        private string name;
        private string table;
        private SQL sql;

        [XmlAttribute("Name")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [XmlAttribute("Table")]
        public string Table
        {
            get { return table; }
            set { table = value; }
        }

        [XmlElement("SQL")]
        public SQL SQL
        {
            get { return sql; }
            set { sql = value; }
        }
    }
}
