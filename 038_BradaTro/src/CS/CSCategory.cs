using System;
using System.Xml.Serialization;

namespace BradaTro.CS
{
    /// <summary>
    /// Categorization settings: rules that attach labels to archived messages.
    /// </summary>
    [Serializable]
    public class CSCategory
    {
        CategoryRule[] rules = new CategoryRule[0];

        public CSCategory()
        {
        }

        public CSCategory(CSCategory source)
        {
            if (source.rules != null)
            {
                rules = new CategoryRule[source.rules.Length];
                for (int i = 0; i < rules.Length; i++)
                    rules[i] = new CategoryRule(source.rules[i]);
            }
        }

        [XmlArrayItem("Rule")]
        public CategoryRule[] Rules
        {
            get { return rules; }
            set { rules = value; }
        }
    }
}
