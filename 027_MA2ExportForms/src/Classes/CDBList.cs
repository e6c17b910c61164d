using System;
using System.Collections.Specialized;
using System.Data.SqlClient;

namespace MA2Export.Classes
{
    /// <summary>
    /// The MA2 archive databases of one SQL Server: every database (sp_databases) that holds the
    /// MA2 tables arc, arc_bodies and arc_att.
    /// </summary>
    public class CDBList
    {
        private StringCollection m_dbCollection;
        private SqlConnection m_connection;

        /// <summary>
        /// The database names, or null when the server could not be listed.
        /// </summary>
        public object[] Databases
        {
            get
            {
                if (m_dbCollection == null)
                    return null;
                object[] list = new object[m_dbCollection.Count];
                for (int i = 0; i < list.Length; i++)
                    list[i] = m_dbCollection[i];
                return list;
            }
        }

        /// <summary>
        /// A null user logs on with Windows authentication.
        /// </summary>
        public CDBList(string server, string user, string password)
        {
            CGlobals.Trace("CDBList", String.Format("({0}, {1}, N/A)", server, user));
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = server;
            builder.InitialCatalog = "master";
            if (user == null)
                builder.IntegratedSecurity = true;
            else
            {
                builder.UserID = user;
                builder.Password = password;
            }
            m_connection = new SqlConnection(builder.ConnectionString);
            PopulateDatabaseNames();
        }

        public void PopulateDatabaseNames()
        {
            StringCollection all = new StringCollection();
            SqlCommand cmd = new SqlCommand("sp_databases", m_connection);
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            try
            {
                m_connection.Open();
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        all.Add((string)reader["DATABASE_NAME"]);
                }

                m_dbCollection = new StringCollection();
                cmd.CommandType = System.Data.CommandType.Text;
                foreach (string db in all)
                {
                    string name = db.Replace("]", "]]");
                    // Fails with error 208 (object not found) where a table is missing.
                    cmd.CommandText = String.Format(
                        "select top 1 a.[id] from [{0}]..arc a, [{0}]..arc_bodies b, [{0}]..arc_att t" +
                        " where a.[id] = b.[id] and a.[id] = t.[id]", name);
                    try
                    {
                        cmd.ExecuteScalar();
                        m_dbCollection.Add(db);
                        CGlobals.Trace("CDBList::PopulateDatabaseNames()", String.Format("{0} is an MA2 database", db));
                    }
                    catch (SqlException ex)
                    {
                        if (ex.Number == 208)
                            CGlobals.Trace("CDBList::PopulateDatabaseNames()", db + " is not an MA2 database...skipping; " + ex.Message);
                        else
                            CGlobals.TraceError("CDBList::PopulateDatabaseNames()", ex.Message);
                    }
                }
            }
            catch (SqlException e)
            {
                CGlobals.TraceError("CDBList::PopulateDatabaseNames()", e.Message);
                CGlobals.ErrorMessage(null, e.Message);
            }
            finally
            {
                m_connection.Close();
                cmd.Dispose();
            }
        }
    }
}
