using System;
using System.Xml.Serialization;

namespace Store.Management
{
    /// <summary>
    /// One numbered SQL step of a table, generator, view, role, upgrade or update. Name and Type name the object an update step replaces (Type: procedure, function or table).
    /// </summary>
    [Serializable]
    public class Step
    {
        private int number;
        private string name;
        private string type;
        private SQL sql;

        [XmlAttribute("Number")]
        public int Number
        {
            get { return number; }
            set { number = value; }
        }

        [XmlAttribute("Name")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [XmlAttribute("Type")]
        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        [XmlElement("SQL")]
        public SQL SQL
        {
            get { return sql; }
            set { sql = value; }
        }
    }
}
