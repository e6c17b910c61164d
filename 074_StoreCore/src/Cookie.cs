using System;

namespace Store.Core
{
    /// <summary>
    /// Upload ticket. Either timestamp-style (only a ticket number, which UpdateTimestamp may
    /// replace) or a fixed pair of ticket number and local timestamp.
    /// </summary>
    [Serializable ]
    public class Cookie
    {
        private long ticketNumber;
        private long timestamp;
        private bool isTimestamp;

        /// <summary>
        /// Gets or sets the number.
        /// </summary>
        /// <value>The number.</value>
        public long Number
        {
            get { return ticketNumber; }
            set { ticketNumber = value; }
        }

        /// <summary>
        /// Gets or sets the local timestamp.
        /// </summary>
        /// <value>The local timestamp.</value>
        public long LocalTimestamp
        {
            get { return timestamp; }
            set { timestamp = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is timestamp.
        /// </summary>
        /// <value><c>true</c> if this instance is timestamp; otherwise, <c>false</c>.</value>
        public bool IsTimestamp
        {
            get { return isTimestamp; }
        }


        public Cookie()
        {
            // long.MinValue marks an unset value; this default cookie is not timestamp-style.
            ticketNumber = long.MinValue;
            timestamp = long.MinValue;
            isTimestamp = false;
        }

        public Cookie(long ticketNumber)
        {
            this.ticketNumber = ticketNumber;
            this.timestamp = long.MinValue;
            // Only this constructor makes a cookie whose number can later be updated.
            this.isTimestamp = true;
        }

        public Cookie(long ticketNumber, long localTimestamp)
        {
            this.ticketNumber = ticketNumber;
            this.timestamp = localTimestamp;
            this.isTimestamp = false;
        }


        /// <summary>
        /// Gets the ticket number.
        /// </summary>
        /// <returns></returns>
        public long GetTimestamp()
        {
            return this.Number;
        }

        /// <summary>
        /// Gets the local timestamp.
        /// </summary>
        /// <returns></returns>
        public long GetLocalTimestamp()
        {
            return this.LocalTimestamp;
        }

        /// <summary>
        /// Returns false and changes nothing for pair-style cookies.
        /// </summary>
        public bool UpdateTimestamp(long timestamp)
        {
            if (this.isTimestamp)
            {
                this.ticketNumber = timestamp;
                return true;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            Cookie other = obj as Cookie;
            if (other == null) return false;

            // All three fields must match, so a timestamp-style and a pair-style cookie with the
            // same numbers differ.
            return (this.isTimestamp == other.isTimestamp &&
                this.ticketNumber == other.ticketNumber &&
                this.timestamp == other.timestamp);
        }

        public override int GetHashCode()
        {
            // Value-based hash over the same fields that Equals compares.
            unchecked
            {
                int hash = this.isTimestamp ? 1 : 0;
                hash = hash * 31 + this.ticketNumber.GetHashCode();
                hash = hash * 31 + this.timestamp.GetHashCode();
                return hash;
            }
        }

        public override string ToString()
        {
            if (this.isTimestamp)
            {
                // Example: ticket 42 prints "[42]"; a pair 42, 7 prints "(42, 7)".
                return string.Format("[{0}]", this.ticketNumber);
            }
            else
            {
                return string.Format("({0}, {1})", this.ticketNumber, this.timestamp);
            }
        }
    }
}
