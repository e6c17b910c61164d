using System;
using System.Xml.Serialization;

namespace BradaTro.CS
{
    /// <summary>
    /// What a rule does to a matching message. A zero RetentionPeriod acts when the message is
    /// archived; otherwise the action runs once the message is older than that many days. Db is
    /// the target database GUID for moves and copies, empty for the active database.
    /// </summary>
    [Serializable]
    public class Action
    {
        ActionType type;
        string db = string.Empty;
        string tag = string.Empty;
        int retentionPeriod;

        public Action()
        {
        }

        public Action(ActionType type, string db, string tag, int retentionPeriod)
        {
            this.type = type;
            this.db = db;
            this.tag = tag;
            this.retentionPeriod = retentionPeriod;
        }

        public Action(Action source)
        {
            type = source.type;
            db = source.db;
            tag = source.tag;
            retentionPeriod = source.retentionPeriod;
        }

        [XmlAttribute]
        public ActionType Type
        {
            get { return type; }
            set { type = value; }
        }

        [XmlAttribute]
        public string Db
        {
            get { return db; }
            set { db = value; }
        }

        [XmlAttribute]
        public string Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        /// <summary>
        /// Days.
        /// </summary>
        [XmlAttribute]
        public int RetentionPeriod
        {
            get { return retentionPeriod; }
            set { retentionPeriod = value; }
        }
    }
}
