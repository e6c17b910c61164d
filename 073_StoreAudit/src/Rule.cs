using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Store.Audit
{
    /// <summary>
    /// A trace filter rule of FilterSettings.xml; it is sent as XML to the audit database's
    /// UpdateTraceData procedure.
    /// </summary>
    [Serializable]
    public class Rule
    {
        private string guid;
        private bool enabled;
        private List<Condition> conditions = new List<Condition>();

        [XmlAttribute]
        public string Guid
        {
            get { return guid; }
            set { guid = value; }
        }

        [XmlAttribute]
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        [XmlArray("Conditions")]
        [XmlArrayItem("Condition")]
        public Condition[] Conditions
        {
            get { return conditions.ToArray(); }
            set { conditions = new List<Condition>(value ?? new Condition[0]); }
        }

        public void AddCondition(Condition condition)
        {
            conditions.Add(condition);
        }
    }
}
