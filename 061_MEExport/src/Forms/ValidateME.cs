/*
 * Runs checks and a cleanup against one database on a worker thread while the Windows Forms UI
 * stays responsive. Each public call clears the shared ManualResetEvent, starts a thread on one
 * private worker, and pumps messages with Application.DoEvents every 250 ms until that worker sets
 * the event in its finally block. The caller then reads the result the worker left in m_bResult or
 * m_Result. Because every call shares the event and those fields, one call must finish before
 * another starts. Each worker opens its own connection from the string built in the constructor
 * and, when m_bME is false, does nothing past opening it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows.Forms;
using MEExport.Classes;

namespace MEExport.Forms
{
    class ValidateME
    {
        #region Private Variables

        string  m_connectionString;
        /// <summary>
        /// When false, the workers only test that the connection opens; the table probes, counts
        /// and deletes are skipped.
        /// </summary>
        bool    m_bME;
        /// <summary>
        /// Result slot for CheckConnection and DeleteCompletedIndexList, written by the worker
        /// thread before it sets m_MRE.
        /// </summary>
        bool    m_bResult;
        /// <summary>
        /// Signalled by each worker in its finally block; the polling loops in the public methods
        /// wait on it.
        /// </summary>
        System.Threading.ManualResetEvent m_MRE;
        string  m_szDB = "";

        TableSetEnum  m_tableSet = TableSetEnum.None;
        /// <summary>
        /// Result slot for ContainsEmails, written by CheckUpgrade.
        /// </summary>
        ReturnResult  m_Result = ReturnResult.Failed;

        #endregion

        /// <summary>
        /// TableSetEnum
        /// </summary>
        public enum TableSetEnum
        {
            Both = 0,
            Inbound,
            Outbound,
            None
        }

        /// <summary>
        /// Outcome of ContainsEmails: Failed also covers m_bME being false; NoEmails means both
        /// archive id counts were zero; AlreadyUpgraded means the completed index count equals the
        /// mail count; OK means they differ.
        /// </summary>
        public enum ReturnResult
        {
             OK = 0,
             Failed,
             NoEmails,
             AlreadyUpgraded
        }

        public TableSetEnum TableSet
        {
            get { return m_tableSet; }
        }

        /**************************************************************************
         * ValidateME()
         * 
         * Constructor
         **************************************************************************/
        public ValidateME(string server, string user, string password, string db, bool me)
        {
            m_MRE = new System.Threading.ManualResetEvent(false);
            m_bME = me;
            // m_szDB is the ]-escaped name placed inside [..] in SQL text, whereas InitialCatalog
            // below takes the raw name because it goes through the connection string builder, not
            // SQL.
            m_szDB = EscapeIdentifier(db);
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.InitialCatalog = (db == null) ? "" : db;
            builder.DataSource = (server == null) ? "" : server;
            // A null user means Windows integrated security; otherwise a SQL login is used, with a
            // null password sent as empty.
            if (user == null)
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = user;
                builder.Password = (password == null) ? "" : password;
            }
            this.m_connectionString = builder.ConnectionString;
        }

        // Escape a name used inside a bracketed identifier
        private static string EscapeIdentifier(string name)
        {
            // Doubling ] keeps the name inside a bracketed identifier, so x]y becomes x]]y; null
            // passes through as null.
            return (name == null) ? null : name.Replace("]", "]]");
        }

        /**************************************************************************
         * CheckConnection()
         * 
         * Check conenction
         **************************************************************************/
        public bool CheckConnection()
        {
            m_bResult = false;

            // Clears any leftover signal so the wait below ends only when this thread signals.
            m_MRE.Reset();
            System.Threading.Thread t = new System.Threading.Thread(this.ValidSqlConnection);
            t.Start();
            // WaitOne with a 250 ms timeout returns false until the worker signals; each timeout
            // runs DoEvents so the form keeps repainting and handling input, which also lets other
            // UI handlers run during the wait.
            while (!m_MRE.WaitOne(250, false))
            {
                System.Windows.Forms.Application.DoEvents();
            }
            m_MRE.Reset();

            // Read only after the event is set, so the worker has finished writing it.
            return m_bResult;
        }

        /**************************************************************************
         * DeleteCompletedIndexList()
         * 
         * Delete CompletedIndexList
         **************************************************************************/
        public bool DeleteCompletedIndexList()
        {
            m_bResult = false;

            m_MRE.Reset();
            // Same start-and-wait pattern as CheckConnection, running DelCIL.
            System.Threading.Thread t = new System.Threading.Thread(this.DelCIL);
            t.Start();
            while (!m_MRE.WaitOne(250, false))
            {
                System.Windows.Forms.Application.DoEvents();
            }
            m_MRE.Reset();

            return m_bResult;
        }

        /**************************************************************************
         * ContainsEmails()
         * 
         * Check if the ME database contains emails
         **************************************************************************/
        public ReturnResult ContainsEmails()
        {
            // Reset before the wait so a value left by an earlier call is not returned.
            m_Result = ReturnResult.Failed;
            m_MRE.Reset();
            System.Threading.Thread t = new System.Threading.Thread(this.CheckUpgrade);
            t.Start();
            while (!m_MRE.WaitOne(250, false))
            {
                System.Windows.Forms.Application.DoEvents();
            }
            m_MRE.Reset();
            return m_Result;
        }

        // Valid Sql Connection
        private void ValidSqlConnection()
        {            
            // Starts true so that, when m_bME is false, a connection that opens is enough to pass.
            m_bResult = true;
            SqlConnection conn = new SqlConnection(m_connectionString);
            SqlDataReader reader = null;
            SqlCommand Cmd = null;
            try
            {
                conn.Open();
                if (m_bME)
                {
                    Cmd = new SqlCommand();
                    Cmd.Connection = conn;
                    Cmd.CommandType = System.Data.CommandType.Text;
                    // Succeeds if the three inbound archive tables exist and can be joined on id,
                    // whatever their row count.
                    Cmd.CommandText = String.Format(
                        "select top 1 [{0}]..arc_in.[id] from\n" +
                        " [{0}]..arc_in, [{0}]..arc_in_bodies, [{0}]..arc_in_att\n" +
                        " where [{0}]..arc_in.[id] = [{0}]..arc_in_bodies.[id]\n" +
                        " and [{0}]..arc_in.[id] = [{0}]..arc_in_att.[id]\n", m_szDB);

                    try
                    {
                        reader = Cmd.ExecuteReader();
                        reader.Close();
                        m_bResult = true;
                    }
                    catch (SqlException)
                    {

                        // Falls back to the outbound tables; the database passes if either set can
                        // be queried.
                        Cmd.CommandText = String.Format(
                            "select top 1 [{0}]..arc_out.[id] from\n" +
                            " [{0}]..arc_out, [{0}]..arc_out_bodies, [{0}]..arc_out_att\n" +
                            " where [{0}]..arc_out.[id] = [{0}]..arc_out_bodies.[id]\n" +
                            " and [{0}]..arc_out.[id] = [{0}]..arc_out_att.[id]\n", m_szDB);

                        try
                        {
                            reader = Cmd.ExecuteReader();
                            reader.Close();
                            m_bResult = true;
                        }
                        catch (SqlException)
                        {
                            m_bResult = false;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, including the Open call, yields false.
                m_bResult = false;
            }
            finally 
            {
                if (reader != null) 
                {
                    reader.Close();
                }
                conn.Close();
                if (Cmd != null) 
                {
                    Cmd.Dispose();
                }
                conn.Dispose();

                // Must run on every path; without it the caller's DoEvents loop would never end.
                m_MRE.Set();
            }
        }

        // Check to see if setup needed
        private void CheckUpgrade()
        {
            m_Result = ReturnResult.Failed;
            SqlConnection conn = new SqlConnection(m_connectionString);
            SqlCommand Cmd = null;
            try
            {
                conn.Open();
                if (m_bME)
                {
                    Cmd = new SqlCommand();
                    Cmd.Connection = conn;
                    Cmd.CommandType = System.Data.CommandType.Text;

                    // Total of distinct ids across arc_in and arc_out; a table that cannot be
                    // queried adds nothing instead of failing the check.
                    long lMails = 0;
                    try
                    {
                        Cmd.CommandText =
                            String.Format("select  convert(float, count([id])) as counts from " +
                            "(select [id] from [{0}]..arc_in group by [id]) t", m_szDB);
                        // The count is converted to float in SQL, so ExecuteScalar returns a boxed
                        // double that is unboxed as double and then converted to long.
                        lMails = Convert.ToInt64((double)Cmd.ExecuteScalar());
                    }
                    catch (SqlException)
                    {
                    }

                    try
                    {
                        Cmd.CommandText =
                            String.Format("select  convert(float, count([id])) as counts from " +
                            "(select [id] from [{0}]..arc_out group by [id]) t", m_szDB);
                        lMails += Convert.ToInt64((double)Cmd.ExecuteScalar());
                    }
                    catch (SqlException)
                    {
                    }

                    // Example: 10 inbound ids and 5 outbound make 15; if the completed lists hold
                    // 15 rows with a non-empty state the result is AlreadyUpgraded, and if they
                    // hold 14 it is OK.
                    if (lMails > 0)
                    {
                        /* Now get the completed index list */
                        long lCompleted = 0;
                        // sysobjects is unqualified, so it is looked up in the connection's
                        // catalog, which is the database given to the constructor; a missing table
                        // counts 0. The test not state = '' also leaves out rows whose state is
                        // NULL.
                        Cmd.CommandText =
                            String.Format(
                            "if exists(select name " +
                            " from \t sysobjects " +
                            " where " +
                            " name = N'CompletedIndexListIn' and \t type = 'U')" +
                            " select convert(float, count([id])) from [{0}]..CompletedIndexListIn where not state = ''" +
                            " else select convert(float, 0)",
                        m_szDB);
                        // Unlike the mail counts, these queries are not caught one by one; an
                        // error here ends in the outer catch with Failed.
                        lCompleted = Convert.ToInt64((double)Cmd.ExecuteScalar());
                         
                        Cmd.CommandText =
                            String.Format(
                            "if exists(select name " +
                            " from \t sysobjects " +
                            " where " +
                            " name = N'CompletedIndexListOut' and \t type = 'U')" +
                            " select convert(float, count([id])) from [{0}]..CompletedIndexListOut where not state = ''" +
                            " else select convert(float, 0)",
                        m_szDB);
                        lCompleted += Convert.ToInt64((double)Cmd.ExecuteScalar());

                        /* Check the two numbers are the same, if yes then upgraded else it needs upgrading */
                        if (lMails == lCompleted)
                        {
                            m_Result = ReturnResult.AlreadyUpgraded;
                        }
                        else
                        {
                            m_Result = ReturnResult.OK;
                        }
                    }
                    else
                    {
                        m_Result = ReturnResult.NoEmails;
                    }
                }
            }

            catch (Exception e)
            {
                CGlobals.TraceError("CheckUpgrade()", e.Message);
                m_Result = ReturnResult.Failed;
            }

            finally
            {
                conn.Close();

                if (Cmd != null)
                {
                    Cmd.Dispose();
                }
                conn.Dispose();

                m_MRE.Set();
            }
        }

        // Delete Completed Index List
        private void DelCIL()
        {            
            // Starts true so that, with m_bME false, opening the connection is all that is
            // checked.
            m_bResult = true;
            SqlConnection conn = new SqlConnection(m_connectionString);
            SqlCommand Cmd = null;
            try
            {
                conn.Open();
                if (m_bME)
                {
                    Cmd = new SqlCommand();
                    Cmd.Connection = conn;
                    Cmd.CommandType = System.Data.CommandType.Text;
                    // Both tables are emptied in one batch; any exception, such as a missing
                    // table, sets the result to false and is traced.
                    Cmd.CommandText = String.Format(
                        "delete from [{0}]..CompletedIndexListIn; "+
                        "delete from [{0}]..CompletedIndexListOut", m_szDB);
                    Cmd.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                m_bResult = false;

                CGlobals.TraceError("DelCIL()", e.Message);
            }
            finally
            {
                conn.Close();
                if (Cmd != null)
                {
                    Cmd.Dispose();
                }
                conn.Dispose();

                // Signals the waiting DeleteCompletedIndexList loop whatever happened above.
                m_MRE.Set();
            }            
        }
    }
}
