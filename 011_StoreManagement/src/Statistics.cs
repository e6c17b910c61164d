/*
 * Serializable snapshot of one database's figures: its name, size texts, message count and three
 * dates. It is filled either from the current row of an IDataReader, which the caller must already
 * have positioned on a row, or from explicit values. The properties allow later edits.
 */
using System;
using System.Text;
using System.Data;


namespace Store.Management
{
    [Serializable]
    public class Statistics
    {
        private DateTime dbDate;
        private string dbName;
        private string dbSize;
        /// <summary>
        /// Only the seven-value constructor or the setter fills this; the reader constructor leaves
        /// it null.
        /// </summary>
        private string binSize;
        private DateTime firstDate;
        private DateTime lastDate;
        private int messagesCount;

        public Statistics()
        {

        }

        public Statistics(IDataReader reader)
        {
			// Columns are looked up by name, so a missing column makes GetOrdinal throw, and these
			// first three are read without a NULL check.
			this.dbName = reader.GetString(reader.GetOrdinal("DbName"));
			this.dbSize = reader.GetString(reader.GetOrdinal("DbSize"));
			this.messagesCount = reader.GetInt32(reader.GetOrdinal("MessagesCount"));

			// Any of the three date columns may be NULL; a field whose column is NULL keeps
			// DateTime.MinValue, the default.
			int ordinal = reader.GetOrdinal("DbDate");
			if(!reader.IsDBNull(ordinal)) this.dbDate = reader.GetDateTime(ordinal);

            ordinal = reader.GetOrdinal("FirstDate");
			if(!reader.IsDBNull(ordinal)) this.firstDate = reader.GetDateTime(ordinal);

            ordinal = reader.GetOrdinal("LastDate");
            if (!reader.IsDBNull(ordinal)) this.lastDate = reader.GetDateTime(ordinal);
        }

        public Statistics(string dbName, string dbSize, string binSize, int messagesCount, DateTime dbDate, DateTime firstDate, DateTime lastDate)
        {
            this.dbName = dbName;
            this.dbDate = dbDate;
            this.dbSize = dbSize;
            this.binSize = binSize;
            this.messagesCount = messagesCount;
            this.firstDate = firstDate;
            this.lastDate = lastDate;
        }
        public DateTime DatabaseDate
        {
            get { return dbDate; }
            set { dbDate = value; }
        }

        public string DatabaseName
        {
            get { return dbName; }
            set { dbName = value; }
        }

        public string DatabaseSize
        {
            get { return dbSize; }
            set { dbSize = value; }
        }

        public string BinarySize
        {
            get { return binSize; }
            set { binSize = value; }
        }

        public DateTime FirstDate
        {
            get { return firstDate; }
            set { firstDate = value; }
        }

        public DateTime LastDate
        {
            get { return lastDate; }
            set { lastDate = value; }
        }

        public int MessagesCount
        {
            get { return messagesCount; }
            set { messagesCount = value; }
        }

    }

}
