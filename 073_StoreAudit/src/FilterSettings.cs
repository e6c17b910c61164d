using System;
using System.Xml.Serialization;

namespace Store.Audit
{
    /// <summary>
    /// Root of FilterSettings.xml: the rules that pick the server trace events kept as data
    /// integrity records.
    /// </summary>
    [Serializable]
    [XmlRoot("FilterSettings")]
    public class FilterSettings
    {
        private Rule[] rules = new Rule[0];

        [XmlArray("Rules")]
        [XmlArrayItem("Rule")]
        public Rule[] Rules
        {
            get { return rules; }
            set { rules = value; }
        }
    }
}
