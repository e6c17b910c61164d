/*
 * Runs database checks and a cleanup on a background thread while keeping the Windows Forms
 * message loop responsive. Each public method resets a shared result field and a ManualResetEvent,
 * starts a worker thread, and calls DoEvents every 250 ms until the worker sets the event in its
 * finally block. The workers check the version row, compare the arc count with the
 * CompletedIndexList count, or empty CompletedIndexList. When the ma2 flag is false, the workers
 * only open and close the connection, so each result keeps its starting value. Calls must not
 * overlap, because they all share one event and the same result fields.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading;

namespace MA2Export.Forms
{
  class ValidateMA2
  {
    /// <summary>
    /// Outcome of ContainsEmails. Failed covers thrown errors and also the case where the ma2 flag
    /// is false.
    /// </summary>
    public enum ReturnResult
    {
      OK = 0,
      Failed = 1,
      NoEmails = 2,
      AlreadyUpgraded = 3,
    }

    string m_connectionString;
    string m_szDB = "";
    bool   m_bMA2;
    ReturnResult m_Result = ReturnResult.Failed;
    /// <summary>
    /// Written by the CheckConnection and DeleteCompletedIndexList workers and read by their
    /// callers after the event is set.
    /// </summary>
    bool         m_bResult;
    /// <summary>
    /// Each worker sets this in its finally block, so the wait loop ends even when opening the
    /// connection or running a query throws.
    /// </summary>
    ManualResetEvent m_MRE;

    public ValidateMA2(string server, string user, string password, string db, bool ma2) 
    {
      m_MRE = new ManualResetEvent(false);
      m_bMA2 = ma2;
      m_szDB = db;

      // A null user selects Windows integrated security. Otherwise a SQL login is used, with a
      // null password treated as empty. A null server or database also becomes an empty string.
      if (null == user)
        m_connectionString = new SqlConnectionStringBuilder { InitialCatalog = null == db ? "" : db,
                                            DataSource = null == server ? "" : server, IntegratedSecurity = true }.ConnectionString;
      else
        m_connectionString = new SqlConnectionStringBuilder { InitialCatalog = null == db ? "" : db,
                                            DataSource = null == server ? "" : server, UserID = user, Password = null == password ? "" : password }.ConnectionString;
    }

    // escapes a name for use inside [ ] brackets
    static string QuoteName(string name)
    {
      // Doubling each closing bracket keeps the name a single identifier inside [ ], so "a]b"
      // becomes "a]]b". A null or empty name is returned unchanged.
      return string.IsNullOrEmpty(name) ? name : name.Replace("]", "]]");
    }

    public bool CheckConnection()
    {
      m_bResult = false;
      m_MRE.Reset();
      Thread t = new Thread(new ThreadStart(ValidSqlConnection));
      t.Start();
      // The wait runs in 250 ms slices with DoEvents between them, so the UI keeps painting and
      // other UI events can run during the call.
      while (!m_MRE.WaitOne(250, false))
      {
        System.Windows.Forms.Application.DoEvents();
      }
      m_MRE.Reset();
      return m_bResult;
    }

    public bool DeleteCompletedIndexList()
    {
      m_bResult = false;
      m_MRE.Reset();
      Thread t = new Thread(new ThreadStart(DelCIL));
      t.Start();
      while (!m_MRE.WaitOne(250, false))
      {
        System.Windows.Forms.Application.DoEvents();
      }
      m_MRE.Reset();
      return m_bResult;
    }

    public ReturnResult ContainsEmails()
    {
      m_Result = ReturnResult.Failed;
      m_MRE.Reset();
      Thread t = new Thread(new ThreadStart(CheckUpgrade));
      t.Start();
      while (!m_MRE.WaitOne(250, false))
      {
        System.Windows.Forms.Application.DoEvents();
      }
      m_MRE.Reset();
      return m_Result;
    }

    void ValidSqlConnection()
    {
      // The result starts true, so when the ma2 flag is false a successful Open alone returns
      // true.
      m_bResult = true;
      SqlConnection conn = new SqlConnection(m_connectionString);
      SqlDataReader dr = null;
      SqlCommand cmd = null;
      try
      {
        conn.Open();

        if (m_bMA2)
        {
          cmd = new SqlCommand();
          cmd.Connection = conn;
          cmd.CommandType = System.Data.CommandType.Text;
          cmd.CommandText = "select * from [" + QuoteName(m_szDB) + "]..landetro_dle_db_version where [id] = '0526523C-8E06-44ae-906A-790F2BD7D4ED'";
          dr = cmd.ExecuteReader();
          int nVersion = 0;
          if (dr.HasRows)
          {
            dr.Read();
            nVersion = dr.GetInt32(dr.GetOrdinal("version"));
            // A version of 7 or higher passes. For example, version 6 logs a warning and returns
            // false, and a missing version row also returns false.
            if (nVersion >= 7)
            {
              m_bResult = true;
            }
            else
            {
              Classes.CGlobals.Trace("warning ValidateMA2",
                string.Format("Old MA2 version detected [{0}: v{1}]", m_szDB, nVersion));
              m_bResult = false;
            }
          }
          else
          {
            m_bResult = false;
          }
        }
      }
      catch (Exception)
      {
        m_bResult = false;
      }
      finally
      {
        // clean up
        if (null != dr)
          dr.Close();
        conn.Close();
        if (null != cmd)
          cmd.Dispose();
        conn.Dispose();
        m_MRE.Set();
      }
    }
    

    void CheckUpgrade()
    {
      m_Result = ReturnResult.Failed;
      SqlConnection conn = new SqlConnection(m_connectionString);
      SqlCommand cmd = null;
      try
      {
        conn.Open();

        if (m_bMA2)
        {
          cmd = new SqlCommand();
          cmd.Connection = conn;
          cmd.CommandType = System.Data.CommandType.Text;
          // The count is converted to float on the server, so ExecuteScalar returns a double. That
          // double is cast and then converted to Int64.
          cmd.CommandText = "select convert(float, count([id])) from [" + QuoteName(m_szDB) + "]..arc";
          
          // get the count of items in the queue
          long lArcRecords = Convert.ToInt64((double)cmd.ExecuteScalar());
          // if there are any emails to export
          if (lArcRecords > 0)
          {
            // If the CompletedIndexList table does not exist, this returns 0. Only rows whose
            // state is not an empty string are counted.
            cmd.CommandText = "if exists(select name "+
                                      " from \t sysobjects "+
                                      " where  name = N'CompletedIndexList'"+
                                      " and \t type = 'U')"+
                                      " select convert(float, count([id]))"+
                                      " from [" + QuoteName(m_szDB) + "]..CompletedIndexList where not state = '' else select convert(float, 0)";
            
            // get the number of items in the Completed List
            long lCompletedCount = Convert.ToInt64((double)cmd.ExecuteScalar());
            // if the number of items in the queue 
            // and the number of items in the completed list are the same 
            // the size indicates that the db has been upgraded already
            if (lArcRecords == lCompletedCount)
            {
              // For example, 500 arc rows and 500 completed rows give AlreadyUpgraded, while 500
              // against 120 gives OK.
              m_Result = ReturnResult.AlreadyUpgraded;
            }
            else
            {
              m_Result = ReturnResult.OK;
            }
          }
          // no records to export
          else
          {
            m_Result = ReturnResult.NoEmails;
          }
        }
      }
      catch (Exception e)
      {
        Classes.CGlobals.TraceError("CheckUpgrade()", e.Message);
        m_Result = ReturnResult.Failed;
      }
      finally
      {
        // clean up
        conn.Close();
        if (null != cmd)
          cmd.Dispose();
        conn.Dispose();
        m_MRE.Set();
      }
    }


    void DelCIL()
    {
      // Only an exception turns this to false, so with the ma2 flag off a successful Open still
      // reports success.
      m_bResult = true;
      SqlConnection conn = new SqlConnection(m_connectionString);
      SqlCommand cmd = null;
      try
      {
        conn.Open();

        if (m_bMA2)
        {
          cmd = new SqlCommand();
          cmd.Connection = conn;
          cmd.CommandType = System.Data.CommandType.Text;
          // Removes every row in the table, with no filter, and the row count is not checked.
          cmd.CommandText = "delete from [" + QuoteName(m_szDB) + "]..CompletedIndexList";
          cmd.ExecuteNonQuery();
        }
      }
      catch (Exception e)
      {
        m_bResult = false;
        Classes.CGlobals.TraceError("DelCIL()", e.Message);
      }
      finally
      {
        // clean up
        conn.Close();
        if (null != cmd)
          cmd.Dispose();
        conn.Dispose();
        // The event is set only after cleanup, so the waiting caller reads m_bResult only after
        // the worker has finished writing it.
        m_MRE.Set();
      }
    }
  }
}
