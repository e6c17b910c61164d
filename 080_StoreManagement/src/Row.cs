using System;
using System.Xml.Serialization;

namespace Store.Management
{
    /// <summary>
    /// One column a table must have, checked by VerifySchema against the provider's column catalog (Type is the catalog's type name).
    /// </summary>
    [Serializable]
    public class Row
    {
        private string name;
        private string type;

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
    }
}
