using System;

namespace Store.Management
{
    /// <summary>
    /// One expected column (table, column, type) that VerifySchema looks up in the provider's
    /// column catalog.
    /// </summary>
    public class TableDetails
    {
        private string name;
        private string column;
        private string type;

        public TableDetails(string name, string column, string type)
        {
            this.name = name;
            this.column = column;
            this.type = type;
        }

        /// <summary>
        /// The table name.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        public string Column
        {
            get { return column; }
        }

        public string Type
        {
            get { return type; }
        }
    }
}
