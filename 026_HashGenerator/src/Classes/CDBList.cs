using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;

namespace HashGenerator.Classes
{
    /// <summary>
    /// Lists the archive store databases of a SQL Server by connecting through master: the
    /// databases that hold the store's message table and its hash procedure.
    /// </summary>
    public class CDBList
    {
        private const string _cat = "HashGenerator.MsSql";

        private StringCollection m_dbCollection;
        private readonly string m_connectionString;

        /// <summary>
        /// A null user means Windows authentication.
        /// </summary>
        public CDBList(string server, string user, string password)
        {
            CGlobals.Trace("CDBList", String.Format("({0}, {1}, N/A)", server, user), _cat);
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = server;
            builder.InitialCatalog = "master";
            if (user == null)
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = user;
                builder.Password = password;
            }
            m_connectionString = builder.ConnectionString;
        }

        /// <summary>
        /// The store databases found by the last PopulateDatabaseNames, or null when it failed.
        /// </summary>
        public object[] Databases
        {
            get
            {
                object[] list = null;
                if (m_dbCollection != null)
                {
                    list = new object[m_dbCollection.Count];
                    for (int i = 0; i < list.Length; i++)
                    {
                        list[i] = m_dbCollection[i];
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Reads the database names with sp_databases and keeps those holding dbo.arc and
        /// dbo.AddEmailHash. Errors are traced and leave the list null.
        /// </summary>
        public void PopulateDatabaseNames()
        {
            m_dbCollection = null;
            StringCollection names = new StringCollection();
            try
            {
                using (SqlConnection connection = new SqlConnection(m_connectionString))
                {
                    connection.Open();
                    using (SqlCommand cmd = new SqlCommand("sp_databases", connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                names.Add((string)reader["DATABASE_NAME"]);
                            }
                        }
                    }

                    StringCollection stores = new StringCollection();
                    using (SqlCommand cmd = new SqlCommand(
                        "SELECT CASE WHEN OBJECT_ID(@table, 'U') IS NOT NULL AND OBJECT_ID(@proc, 'P') IS NOT NULL THEN 1 ELSE 0 END",
                        connection))
                    {
                        cmd.Parameters.Add("@table", SqlDbType.NVarChar, 400);
                        cmd.Parameters.Add("@proc", SqlDbType.NVarChar, 400);
                        foreach (string db in names)
                        {
                            string quoted = "[" + db.Replace("]", "]]") + "]";
                            cmd.Parameters["@table"].Value = quoted + ".dbo.arc";
                            cmd.Parameters["@proc"].Value = quoted + ".dbo.AddEmailHash";
                            if (Convert.ToInt32(cmd.ExecuteScalar()) == 1)
                            {
                                stores.Add(db);
                            }
                        }
                    }
                    m_dbCollection = stores;
                }
            }
            catch (SqlException e)
            {
                CGlobals.TraceError("CDBList::PopulateDatabaseNames()", e.Message, _cat);
            }
        }
    }
}
