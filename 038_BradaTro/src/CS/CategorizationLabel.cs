using System;
using System.Xml.Serialization;

namespace BradaTro.CS
{
    [Serializable]
    public class CategorizationLabel
    {
        string value = string.Empty;

        public CategorizationLabel()
        {
        }

        public CategorizationLabel(string value)
        {
            this.value = value;
        }

        [XmlText]
        public string Value
        {
            get { return value; }
            set { this.value = value; }
        }
    }
}
