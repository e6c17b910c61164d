using System;
using System.Xml.Serialization;

namespace BradaTro.CS
{
    /// <summary>
    /// The retention rules that apply to one message type.
    /// </summary>
    [Serializable]
    public class Policy
    {
        MessageType messageType = MessageType.Eml;
        bool enabled;
        Rule[] rules = new Rule[0];

        public Policy()
        {
        }

        public Policy(Policy source)
        {
            messageType = source.messageType;
            enabled = source.enabled;
            if (source.rules != null)
            {
                rules = new Rule[source.rules.Length];
                for (int i = 0; i < rules.Length; i++)
                    rules[i] = new Rule(source.rules[i]);
            }
        }

        [XmlAttribute]
        public MessageType MessageType
        {
            get { return messageType; }
            set { messageType = value; }
        }

        [XmlAttribute]
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        [XmlArrayItem("Rule")]
        public Rule[] Rules
        {
            get { return rules; }
            set { rules = value; }
        }
    }
}
