using System;
using System.Xml.Serialization;

namespace Store.Management
{
    /// <summary>
    /// A numbered update of the objects of a schema that leaves its version as it is.
    /// </summary>
    [Serializable]
    public class Update
    {
        private int number;
        private Step[] steps = new Step[0];

        [XmlAttribute("Number")]
        public int Number
        {
            get { return number; }
            set { number = value; }
        }

        [XmlArray("Steps")]
        [XmlArrayItem("Step")]
        public Step[] Steps
        {
            get { return steps; }
            set { steps = value ?? new Step[0]; }
        }
    }
}
