using System;
using System.Xml.Serialization;

namespace Store.Audit
{
    /// <summary>
    /// One provider entry of AuditSettings.xml: the AuditType name, the assembly and the class.
    /// </summary>
    [Serializable]
    public class AuditBuilder
    {
        private string type;
        private string path;
        private string builderObject;

        [XmlAttribute]
        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        public string BuilderObject
        {
            get { return builderObject; }
            set { builderObject = value; }
        }
    }
}
