using System;
using System.Xml.Serialization;

namespace Store.Maintenance
{
    /// <summary>
    /// One plug-in entry: the assembly and object to load, plus a flag read from the BradaTro3Compliant
    /// element.
    /// </summary>
    [Serializable]
    public class MaintenancePlugin
    {
        private string description;
        private string assemblyName;
        private string objectName;
        private bool bradatro3Compliant;

        [XmlAttribute("Description")]
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        [XmlElement("AssemblyName")]
        public string AssemblyName
        {
            get { return assemblyName; }
            set { assemblyName = value; }
        }

        [XmlElement("ObjectName")]
        public string ObjectName
        {
            get { return objectName; }
            set { objectName = value; }
        }

        /// <summary>
        /// The element name is BradaTro3Compliant, not the property's casing, so it must match the XML
        /// exactly.
        /// </summary>
        [XmlElement("BradaTro3Compliant")]
        public bool BradaTro3Compliant
        {
            get { return bradatro3Compliant; }
            set { bradatro3Compliant = value; }
        }

        /// <summary>
        /// Parameterless constructor needed by XmlSerializer; it sets empty strings so entries that
        /// leave out an element do not hold null.
        /// </summary>
        public MaintenancePlugin()
        {
            description = string.Empty;
            assemblyName = string.Empty;
            objectName = string.Empty;
            bradatro3Compliant = false;
        }

        /// <summary>
        /// The compliance flag always starts false here; set it through the property.
        /// </summary>
        public MaintenancePlugin(string description, string assemblyName, string objectName)
        {
            this.description = description;
            this.assemblyName = assemblyName;
            this.objectName = objectName;
            bradatro3Compliant = false;
        }
    }
}
