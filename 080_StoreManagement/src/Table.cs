using System;
using System.Xml.Serialization;

namespace Store.Management
{
    /// <summary>
    /// A table of a schema: the steps that create it and the columns VerifySchema expects.
    /// </summary>
    [Serializable]
    public class Table
    {
        private string name;
        private Step[] steps = new Step[0];
        private Row[] rows = new Row[0];

        [XmlAttribute("Name")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [XmlArray("Steps")]
        [XmlArrayItem("Step")]
        public Step[] Steps
        {
            get { return steps; }
            set { steps = value ?? new Step[0]; }
        }

        [XmlArray("Rows")]
        [XmlArrayItem("Row")]
        public Row[] Rows
        {
            get { return rows; }
            set { rows = value ?? new Row[0]; }
        }
    }
}
