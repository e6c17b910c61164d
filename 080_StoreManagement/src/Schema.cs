using System;
using System.Collections;

namespace Store.Management
{
    /// <summary>
    /// Represents the schema used by the classification server
    /// </summary>
    [System.Xml.Serialization.XmlRoot("MsSql")]
    public class Schema
    {
        #region Members
        /// <summary>
        /// The list holds Database objects; the Databases property copies it into a new array on
        /// each read.
        /// </summary>
        ArrayList listDatabases;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Schema"/> class.
        /// </summary>
        public Schema()
        {
            listDatabases = new ArrayList();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the databases.
        /// </summary>
        /// <value>The databases.</value>
        [System.Xml.Serialization.XmlArray("Databases")]
        public Database[] Databases
        {
            get 
            {
                // Each get returns a new array, so changing its elements' slots does not change
                // the list.
                Database[] array = new Database[listDatabases.Count];
                listDatabases.CopyTo(array);
                return array;
            }
            set 
            {
                // Setting null is ignored and keeps the current list instead of clearing it.
                if (value == null)
                    return;

                Database[] array = ( Database[] )value;
                listDatabases.Clear();
                foreach (Database database in array)
                    listDatabases.Add( database );
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Adds the database.
        /// </summary>
        /// <param name="database">The database.</param>
        /// <returns></returns>
        public int AddDatabase(Database database)
        {
            // Returns the index at which the database was added; duplicates and null are not
            // rejected.
            return listDatabases.Add(database);
        }
        #endregion
    }
}
