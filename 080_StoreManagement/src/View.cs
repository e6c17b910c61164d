using System;
using System.Xml.Serialization;

namespace Store.Management
{
    /// <summary>
    /// A view of a schema, created by its steps.
    /// </summary>
    [Serializable]
    public class View
    {
        private string name;
        private Step[] steps = new Step[0];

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
    }
}
