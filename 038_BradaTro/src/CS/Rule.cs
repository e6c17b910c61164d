using System;
using System.Xml.Serialization;

namespace BradaTro.CS
{
    /// <summary>
    /// A retention rule: when Condition matches a message, its Actions apply. Lower Priority
    /// values are tried first; the first matching rule wins.
    /// </summary>
    [Serializable]
    public class Rule
    {
        string guid;
        string description = string.Empty;
        bool enabled;
        int priority;
        Condition condition;
        Action[] actions = new Action[0];

        public Rule()
        {
        }

        public Rule(Rule source)
        {
            guid = source.guid;
            description = source.description;
            enabled = source.enabled;
            priority = source.priority;
            condition = source.condition == null ? null : source.condition.Clone();
            if (source.actions != null)
            {
                actions = new Action[source.actions.Length];
                for (int i = 0; i < actions.Length; i++)
                    actions[i] = new Action(source.actions[i]);
            }
        }

        [XmlAttribute]
        public string Guid
        {
            get { return guid; }
            set { guid = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        [XmlAttribute]
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        [XmlAttribute]
        public int Priority
        {
            get { return priority; }
            set { priority = value; }
        }

        /// <summary>
        /// Root of the condition tree; null matches nothing.
        /// </summary>
        [XmlElement("SimpleCondition", typeof(SimpleCondition))]
        [XmlElement("ComplexCondition", typeof(ComplexCondition))]
        public Condition Condition
        {
            get { return condition; }
            set { condition = value; }
        }

        [XmlArrayItem("Action")]
        public Action[] Actions
        {
            get { return actions; }
            set { actions = value; }
        }

        public void AddAction(Action action)
        {
            Action[] list = new Action[actions == null ? 1 : actions.Length + 1];
            if (actions != null)
                actions.CopyTo(list, 0);
            list[list.Length - 1] = action;
            actions = list;
        }
    }
}
