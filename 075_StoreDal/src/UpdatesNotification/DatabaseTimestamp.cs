/*
 * Serializable value types carry a database's change timestamp, optionally tied to a user, between
 * the store and its update-notification clients. DatabaseTimestamp pairs a database id with a
 * counter. UserTimestamp adds the user the counter belongs to. The two collection types wrap lists
 * of each so they can be enumerated and passed between callers. Equality of DatabaseTimestamp
 * ignores the timestamp, so callers can replace a database's entry in a list by removing an equal
 * item and then adding the new one.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Store.UpdatesNotification
{
    [Serializable]
    public class DatabaseTimestamp : IEquatable<DatabaseTimestamp>
    {
        #region Members
        private Guid databaseId;
        private long timestamp;
        #endregion

        #region Properties
        public Guid DatabaseId
        {
            get { return databaseId; }
        }

        public long Timestamp
        {
            get { return timestamp; }
            // The setter is internal, so code outside this assembly can read the counter but
            // cannot change it after construction.
            internal set { timestamp = value; }
        }
        #endregion

        #region Ctor
        public DatabaseTimestamp(Guid databaseId, long timestamp)
        {
            this.databaseId = databaseId;
            this.timestamp = timestamp;
        }
        #endregion

        public override string ToString()
        {
            return string.Format("({0}, {1})", databaseId.ToString(), timestamp);
        }

        /// <summary>
        /// Only the database id is compared, so (A, 5) equals (A, 9). This lets List.Contains and
        /// List.Remove find a database's entry whatever its timestamp.
        /// </summary>
        public bool Equals(DatabaseTimestamp other)
        {
            return this.databaseId.Equals(other.databaseId);
        }
    }

    [Serializable]
    public class UserTimestamp
    {
        #region Members
        private Guid databaseId;
        private string userId;
        private long timestamp;
        #endregion

        #region Properties
        internal Guid DatabaseId
        {
            get { return databaseId; }
        }

        internal string UserId
        {
            get { return userId; }
        }

        internal long Timestamp
        {
            get { return timestamp; }
            set { timestamp = value; }
        }
        #endregion

        #region Ctor
        public UserTimestamp(string userId, Guid databaseId, long timestamp)
        {
            this.databaseId = databaseId;
            this.userId = userId;
            this.timestamp = timestamp;
        }
        #endregion
    }

    [Serializable]
    public class TimestampCollection : IEnumerable
    {
        #region Members
        private List<DatabaseTimestamp> timestamps;

        /// <summary>
        /// This shared instance is built with the private ctor, so its list is null. Collection
        /// then yields a fresh empty list and Count is 0.
        /// </summary>
        public static readonly TimestampCollection Empty = new TimestampCollection();
        #endregion

        #region Properties
        public List<DatabaseTimestamp> Collection
        {
            // A null list is reported as a new empty list on each read, so anything added to that
            // returned list is not kept.
            get { return timestamps == null? new List<DatabaseTimestamp>() : timestamps; }
        }

        public int Count
        {
            get { return timestamps == null? 0 : timestamps.Count; }
        }
        #endregion

        #region Ctor
        private TimestampCollection()
        {
        }

        /// <summary>
        /// Stores the given list reference as is. Enumeration and indexing through Collection then
        /// work on the caller's list.
        /// </summary>
        internal TimestampCollection(List<DatabaseTimestamp> timestamps)
        {
            this.timestamps = timestamps;
        }
        #endregion

        #region Methods
        public IEnumerator GetEnumerator()
        {
            return Collection.GetEnumerator();
        }
        #endregion
    }

    [Serializable]
    public class UserTimestampCollection : IEnumerable
    {
        #region Members
        private List<UserTimestamp> timestamps;
        #endregion

        #region Properties
        public List<UserTimestamp> Collection
        {
            get { return timestamps; }
        }

        public int Count
        {
            get { return timestamps.Count; }
        }
        #endregion

        #region Ctor
        public UserTimestampCollection()
        {
            timestamps = new List<UserTimestamp>();
        }

        /// <summary>
        /// Keeps the caller's list reference, so Add and enumeration act on that same list.
        /// </summary>
        internal UserTimestampCollection(List<UserTimestamp> timestamps)
        {
            this.timestamps = timestamps;
        }
        #endregion

        #region Methods
        public void Add(UserTimestamp timestamp)
        {
            timestamps.Add(timestamp);
        }

        public IEnumerator GetEnumerator()
        {
            return timestamps.GetEnumerator();
        }
        #endregion
    }
}
