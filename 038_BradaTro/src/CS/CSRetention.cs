using System;
using System.Xml.Serialization;

namespace BradaTro.CS
{
    /// <summary>
    /// Retention settings: one policy per message type, each an ordered set of rules. OnHold
    /// (legal hold) suspends every deletion while keeping the rules.
    /// </summary>
    [Serializable]
    public class CSRetention
    {
        bool enabled;
        bool? onHold;
        Policy[] policies = new Policy[0];

        public CSRetention()
        {
        }

        public CSRetention(CSRetention source)
        {
            enabled = source.enabled;
            onHold = source.onHold;
            if (source.policies != null)
            {
                policies = new Policy[source.policies.Length];
                for (int i = 0; i < policies.Length; i++)
                    policies[i] = new Policy(source.policies[i]);
            }
        }

        [XmlAttribute]
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        /// <summary>
        /// Null when the administrator never set the legal hold.
        /// </summary>
        public bool? OnHold
        {
            get { return onHold; }
            set { onHold = value; }
        }

        [XmlArrayItem("Policy")]
        public Policy[] Policies
        {
            get { return policies; }
            set { policies = value; }
        }
    }
}
