using System;

namespace Store.Retention
{
    /// <summary>
    /// One outcome of the retention rules for a message: the database it goes to, the retention
    /// rule (policy) it is kept under and the category labels it gets, comma separated.
    /// </summary>
    [Serializable]
    public class RuleDetails
    {
        private string dbGuid;
        private string tags;
        private string ruleGuid;

        public RuleDetails()
        {
        }

        public RuleDetails(string dbGuid, string tags, string ruleGuid)
        {
            this.dbGuid = dbGuid;
            this.tags = tags;
            this.ruleGuid = ruleGuid;
        }

        /// <summary>
        /// The target database; the fixed delete Guid when the message is not to be kept.
        /// </summary>
        public string DBGuid
        {
            get { return dbGuid; }
            set { dbGuid = value; }
        }

        /// <summary>
        /// Category labels, comma separated; empty when none.
        /// </summary>
        public string Tags
        {
            get { return tags; }
            set { tags = value; }
        }

        /// <summary>
        /// The retention rule Guid; null or empty when no rule applies.
        /// </summary>
        public string RuleGuid
        {
            get { return ruleGuid; }
            set { ruleGuid = value; }
        }
    }
}
