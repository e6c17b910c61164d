using System;
using System.Text;

namespace Search.Meta
{
    /// <summary>
    /// Holds database info that describes the state the database was in at 
    /// the time of the meta store construction
    /// </summary>
    [Serializable]
    public struct DBInfo : IComparable
    {
        /// <summary>
        /// Version of the database
        /// </summary>
        public int Version;

        /// <summary>
        /// GUID representing the database
        /// </summary>
        public Guid StoreGuid;

        /// <summary>
        /// First message index in db
        /// </summary>
        public int? FirstMessage;

        /// <summary>
        /// Last message index in db
        /// </summary>
        public int? LastMessage;

        /// <summary>
        /// Total number of messages in db
        /// </summary>
        public int TotalMessages;

        public DBInfo(int version,
                      Guid storeGuid,
                      int? firstMessage,
                      int? lastMessage,
                      int total)
        {
            Version = version;
            StoreGuid = storeGuid;
            FirstMessage = firstMessage;
            LastMessage = lastMessage;
            TotalMessages = total;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("Database info:");
            sb.AppendLine();
            sb.AppendFormat(" Version: {0}", Version);
            sb.AppendLine();
            sb.AppendFormat(" Store GUID: {0}", StoreGuid);
            sb.AppendLine();
            sb.AppendFormat(" First message: {0}",
                            FirstMessage.HasValue ? FirstMessage.Value.ToString() : "-");
            sb.AppendLine();
            sb.AppendFormat(" Last message: {0}",
                            LastMessage.HasValue ? LastMessage.Value.ToString() : "-");
            sb.AppendLine();
            sb.AppendFormat(" Total messages: {0}", TotalMessages);

            return sb.ToString();
        }

        #region IComparable Members

        /// <summary>
        /// Compares two <c>DBInfo</c> objects
        /// </summary>
        /// <param name="obj">Other object</param>
        /// <returns> 0  equals
        ///           1  tableGuid greater
        ///           2  firstMessage greater
        ///           3  lastMessage greater
        ///           4  total greater
        ///          -1  tableGuid less
        ///          -2  firstMessage less
        ///          -3  lastMessage less
        ///          -4  total less</returns>
        public int CompareTo(object obj)
        {
            if (obj is DBInfo)
            {
                DBInfo other = (DBInfo)obj;

                // Guid.CompareTo can return any sign-bearing value, so it is reduced to ±1 to keep
                // the encoding.
                int ret = StoreGuid.CompareTo(other.StoreGuid);
                if (ret != 0)
                {
                    ret = ret > 0 ? 1 : -1;
                }

                if (ret == 0)
                {
                    // Nullable.Compare: a null value always sorts as smaller than a non-null one
                    // (−2), and two nulls count as equal.
                    if (FirstMessage != other.FirstMessage)
                    {
                        ret = Nullable.Compare(FirstMessage, other.FirstMessage) > 0 ? 2 : -2;
                    }
                }

                if (ret == 0)
                {
                    if (LastMessage != other.LastMessage)
                    {
                        ret = Nullable.Compare(LastMessage, other.LastMessage) > 0 ? 3 : -3;
                    }
                }

                if (ret == 0)
                {
                    if (TotalMessages != other.TotalMessages)
                    {
                        ret = TotalMessages > other.TotalMessages ? 4 : -4;
                    }
                }

                return ret;
            }
            else
            {
                throw new ArgumentException("Object is not of type DBInfo");
            }
        }

        #endregion
    }
}
