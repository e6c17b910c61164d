/*
 * Identifies one message by its type, its database id string and its numeric id, with a readable
 * string form for logging.
 */
using System;

namespace Search.Query
{
    [Serializable]
    public enum MessageType
    {
        EML,
        FAX
    }
    [Serializable]
    public class UniqueMessage
    {
        /// <summary>
        /// Left unset, messageType is EML, the enum's zero value.
        /// </summary>
        private MessageType messageType;
        private string dbid;
        private int messageId;

        public MessageType MessageType
        {
            get { return messageType; }
            set { messageType = value; }
        }
        public string DBid
        {
            get { return dbid; }
            set { dbid = value; }
        }
        public int MessageId
        {
            get { return messageId; }
            set { messageId = value; }
        }

        /// <summary>
        /// Produces text such as MessageType :FAX, DBid: db1, MessageId :42. A null dbid prints as
        /// empty.
        /// </summary>
        public override string ToString()
        {
            return string.Format("MessageType :{0}, DBid: {1}, MessageId :{2}",messageType, dbid, messageId);
        }
    }
}
