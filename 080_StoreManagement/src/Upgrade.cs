using System;
using System.Xml.Serialization;

namespace Store.Management
{
    /// <summary>
    /// The steps that bring a schema up to Version.
    /// </summary>
    [Serializable]
    public class Upgrade
    {
        private int version;
        private Step[] steps = new Step[0];

        [XmlAttribute("Version")]
        public int Version
        {
            get { return version; }
            set { version = value; }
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
