using System;
using System.Collections.Generic;

namespace Store.Retention
{
    /// <summary>
    /// The retention outcomes for one message, in the order the rules added them; a message moved
    /// to another database while still kept in the active one has two.
    /// </summary>
    [Serializable]
    public class RetentionWrapper
    {
        private List<RuleDetails> rules = new List<RuleDetails>();

        public void AddRule(RuleDetails rule)
        {
            rules.Add(rule);
        }

        public RuleDetails[] Rules
        {
            get { return rules.ToArray(); }
        }
    }
}
