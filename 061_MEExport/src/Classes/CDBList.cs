/*
 * Builds the list of database names on a SQL Server instance, which callers read through
 * Databases. A constructor builds a connection string to master and at once calls
 * PopulateDatabaseNames. That method runs sp_databases and, unless every database was asked for,
 * keeps only those where a probe join over the arc_in or arc_out tables runs without error. The
 * filter choice lives in m_bME, so it has to be set before that first population. SQL errors are
 * traced, and one from the outer query or the connection is also shown in an error message box.
 */
using System;

using System.Collections.Specialized;
using System.Data.SqlClient;

namespace MEExport.Classes
{
    public class CDBList
    {
        /* Private class members */
        private StringCollection m_dbCollection;
        private SqlConnection m_connection;
        /// <summary>
        /// True keeps only databases that pass the arc_in/arc_out probe; false keeps every name
        /// sp_databases returns.
        /// </summary>
        bool m_bME = true;

        // The databases to list
        public object[] Databases
        {
            get
            {
                // Stays null when m_dbCollection was never assigned, for instance when opening the
                // connection failed on the first population, so callers get a null array rather
                // than an empty one.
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

        /* Constructor */
        public CDBList(string server, string user, string password)
        {
            Init(server, user, password);
            m_bME = true;
        }

        /* Constructor */
        public CDBList(string server, string user, string password, bool all)
        {
            // Must come before Init, because Init populates the list straight away using m_bME;
            // all = true turns filtering off.
            m_bME = !all;
            Init(server, user, password);
        }

        private void Init(string server, string user, string password)
        {
            // The trace shows N/A in place of the password.
            CGlobals.Trace("CDBList", String.Format("({0}, {1}, N/A)", server, user));

            string connStr = "";

            // A null user selects Windows integrated security; otherwise a SQL login is used, with
            // a null password sent as empty. Both connect to master, where sp_databases is run.
            if (user == null)
            {
                connStr = new SqlConnectionStringBuilder { DataSource = server ?? "", InitialCatalog = "master",
                            IntegratedSecurity = true }.ConnectionString;
            }
            else
            {
                connStr = new SqlConnectionStringBuilder { DataSource = server ?? "", InitialCatalog = "master",
                          UserID = user, Password = password ?? "" }.ConnectionString;
            }
            m_connection = new SqlConnection(connStr);
            PopulateDatabaseNames();
        }

        /// <summary>
        /// Populates list with database names
        /// </summary>
        public void PopulateDatabaseNames()
        {
            StringCollection Collection = new StringCollection();
	        
            CGlobals.Trace("CDBList::PopulateDatabaseNames()", "");     

            SqlCommand cmd = new SqlCommand();
            cmd.Connection = m_connection;
            cmd.CommandText = "sp_databases";
            cmd.CommandType = System.Data.CommandType.StoredProcedure;

            try
            {
                m_connection.Open();
                SqlDataReader reader = cmd.ExecuteReader();

                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        Collection.Add((string)reader["DATABASE_NAME"]);
                    }
                }
                // From here on m_dbCollection is rebuilt from scratch, so calling
                // PopulateDatabaseNames again replaces the earlier list instead of appending to
                // it.
                reader.Close();

                /* Check if we need to filter the list */
                m_dbCollection = new StringCollection();
                if (m_bME)
                {
                    cmd.CommandType = System.Data.CommandType.Text;
                    foreach (string db in Collection)
                    {
                        // Doubling ] keeps the name inside the [..] identifier in the probe; a
                        // database named a]b is written as [a]]b].
                        string name = db.Replace("]", "]]");
                        // The probe only has to run: top 1 over the three-table join means an
                        // empty archive still passes, while a missing table or column raises
                        // SqlException and moves on to the arc_out probe.
                        cmd.CommandText = String.Format(
                            "select top 1 [{0}]..arc_in.[id] from\n" +
                            " [{0}]..arc_in, [{0}]..arc_in_bodies, [{0}]..arc_in_att\n" +
                            " where [{0}]..arc_in.[id] = [{0}]..arc_in_bodies.[id]\n" +
                            " and [{0}]..arc_in.[id] = [{0}]..arc_in_att.[id]\n", name);

                        try
                        {
                            reader = cmd.ExecuteReader();
                            reader.Close();
                            m_dbCollection.Add(db);

                            CGlobals.Trace("CDBList::PopulateDatabaseNames()",
                                    String.Format("{0} is current ...adding database to list", db));
                            CGlobals.Trace("CDBlist::PopulateDatabaseNames()", cmd.CommandText);
                        }
                        catch (SqlException)
                        {
                            // The database is still kept if the outbound tables can be queried,
                            // even when the inbound ones cannot.
                            cmd.CommandText = String.Format(
                                "select top 1 [{0}]..arc_out.[id] from\n" +
                                " [{0}]..arc_out, [{0}]..arc_out_bodies, [{0}]..arc_out_att\n" +
                                " where [{0}]..arc_out.[id] = [{0}]..arc_out_bodies.[id]\n" +
                                " and [{0}]..arc_out.[id] = [{0}]..arc_out_att.[id]\n", name);
                            CGlobals.Trace("CDBlist::PopulateDatabaseNames()", cmd.CommandText);

                            try
                            {
                                reader = cmd.ExecuteReader();
                                reader.Close();
                                m_dbCollection.Add(db);

                                CGlobals.Trace("CDBList::PopulateDatabaseNames()",
                                        String.Format("{0} is current ...adding database to list", db));
                            }
                            catch (SqlException ex)
                            {
                                // Error 208 is SQL Server's invalid object name, the expected
                                // result for a database without these tables, so it is only
                                // traced; any other error number is traced as an error.
                                if (ex.Number == 208)
                                {
                                    /* Don't inform */
                                    CGlobals.Trace("CDBList::PopulateDatabaseNames()", 
                                        db + " is not a valid ME database...skipping; " + ex.Message);
                                }
                                else
                                {
                                    /* Inform */
                                    CGlobals.TraceError("CDBList::PopulateDatabaseNames()", ex.Message);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without filtering, the raw sp_databases list is used as is.
                    m_dbCollection = Collection;
                }
            }
            catch (SqlException e)
            {
                /* Inform */
                CGlobals.TraceError("CDBList::PopulateDatabaseNames()", e.Message);
                // The owner is null, so the message box has no parent window.
                CGlobals.ErrorMessage(null, e.Message);
            }
            finally
            {
                // Runs after a failure too, so the connection does not stay open between
                // populations.
                m_connection.Close();
                cmd.Dispose();
            }
        }
    }
}
