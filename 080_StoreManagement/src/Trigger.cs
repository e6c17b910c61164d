using System;
using System.Xml.Serialization;

namespace Store.Management
{
    /// <summary>
    /// A trigger of a schema, created by one SQL block.
    /// </summary>
    [Serializable]
    public class Trigger
    {
        private string name;
        private SQL sql;

        [XmlAttribute("Name")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [XmlElement("SQL")]
        public SQL SQL
        {
            get { return sql; }
            set { sql = value; }
        }
    }
}
