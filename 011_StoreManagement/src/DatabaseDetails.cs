/*
 * Serializable holder for a database's name, its size as text and a flag for whether it is new,
 * filled through the three-value constructor or the setters.
 */
using System;

namespace Store.Management
{
    [Serializable]
    public class DatabaseDetails
    {
        private string dbName;
        /// <summary>
        /// Size stays as the text it was given; no unit or number is parsed from it.
        /// </summary>
        private string size;
        private bool newDb;

        public DatabaseDetails()
        {

        }

        public DatabaseDetails(string dbName, string size, bool newDb)
        {
            this.dbName = dbName;
            this.size = size;
            this.newDb = newDb;
        }

        public string DbName
        {
            get { return dbName; }
            set { dbName = value; }

        }

        public string Size
        {
            get { return size; }
            set { size = value; }
        }

        public bool NewDb
        {
            get { return newDb; }
            set { newDb = value; }
        }

    }
}
