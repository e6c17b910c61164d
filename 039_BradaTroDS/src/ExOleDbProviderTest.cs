/*
 * File: ExOleDbProviderTest.cs
 * Date: 2003.11.20
 */

using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.Remoting;

using ADODB;

using BradaTro;
using BradaTro.Exceptions;

namespace BradaTro.DS
{
	/// <summary>
	/// ExOleDbProviderTest is an implementation of the IProviderTest interface, verifying
	/// that an ExchangeOLEDB mailbox can be opened and queried
	/// </summary>
	public class ExOleDbProviderTest : MarshalByRefObject, IProviderTest
	{
        private const string _cat = "ExOleDbProviderTest";

		private string mailboxFile;
		private string mailboxHttp;

        public ExOleDbProviderTest(string mailboxFile, string mailboxHttp)
        {
			this.mailboxFile	= mailboxFile;
			this.mailboxHttp	= mailboxHttp;


			Trace.WriteLine("Mailbox file url: " + mailboxFile, _cat);
			Trace.WriteLine("Mailbox http url: " + mailboxHttp, _cat);
        }

		/// <summary>
		/// Tests connection using two different URLs: (1) direct file SQL
		/// connection (2) http connection trhough web server
		/// </summary>
		public void Test()
		{
			// try to connect with file schema ("file://./table_name")
			try
			{
				Trace.WriteLine("Trying file schema", _cat);
				TestFile();
			}
			catch (DSException fileDSException)
			{
				if (mailboxHttp == null || mailboxHttp.Length == 0)
				{
					throw;
				}
				Trace.WriteLine("Warning: File schema failed, trying http schema. Message:" + fileDSException.Message, _cat);
				TestHttp();
			}

			Trace.WriteLine("Test ok", _cat);
		}

		/// <summary>
		/// Tests mailbox accessed using http schema
		/// </summary>
		private void TestHttp()
		{
            if (mailboxHttp != null && mailboxHttp.Length > 0)
            {
                TestMailbox(this.mailboxHttp);
            }
            else
            {
                Trace.WriteLine("Warning: http URL is empty, ignoring", _cat);
            }
		}

		/// <summary>
		/// Tests mailbox accessed using file schema
		/// </summary>
		private void TestFile()
		{
            if (mailboxFile != null && mailboxFile.Length > 0)
            {
                TestMailbox(mailboxFile);
            }
            else
            {
                Trace.WriteLine("Warning: file URL is empty, trying http schema", _cat);
                TestHttp();
            }
		}

		/// <summary>
		/// Tests source mailbox
		/// </summary>
		/// <param name="mailboxUrl">
		/// Url of the mailbox to be tested. Mailbox can be accessed using either http or file schema
		/// </param>
		private static void TestMailbox(string mailboxUrl)
		{
			ConnectionClass		cn = null;
			RecordsetClass 		rs = null;

			try
			{
				//------------------------------------------------
				cn = new ConnectionClass();
				// Unlike the provider, pooling is left at the provider default here.
				cn.Provider = "Exoledb.DataSource";
				Trace.WriteLine("Created connection: " + cn.ToString(), _cat);

				cn.Open(mailboxUrl, "", "", -1);
				Trace.WriteLine("Opened connection " + mailboxUrl, _cat);

				//------------------------------------------------
				rs = new RecordsetClass();
				Trace.WriteLine("Using recordset: " + rs.ToString(), _cat);

				//------------------------------------------------
				string sql = "SELECT \"DAV:href\" from scope('shallow traversal of \"" + mailboxUrl + "\"') " + 
					"WHERE \"DAV:ishidden\" = FALSE AND \"DAV:isfolder\" = FALSE";
				Trace.WriteLine("Executing: " + sql, _cat);
				// A static cursor with default lock and command options is enough because the
				// result is never read.
				rs.Open(sql, cn, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockUnspecified, (int)ADODB.CommandTypeEnum.adCmdUnspecified);
				Trace.WriteLine("executed command", _cat);

				// success. we just wanted to verify the mailbox
				Trace.WriteLine("Data test completed", _cat);
			}
			catch (System.Runtime.InteropServices.COMException comExc)
			{
				Trace.WriteLine("Error: ADODB: " + comExc.ToString(), _cat);
				throw new DSException(DSError.SourceOpenFailed, comExc);
			}
			finally
			{
				// release query			
				try
				{
					Trace.WriteLine("Closing recordset", _cat);
					if ((rs != null) && (rs.State == (int)ADODB.ObjectStateEnum.adStateOpen))
					{
						rs.Close();
					}
				}
				catch (System.Runtime.InteropServices.COMException comExc)
				{
					Trace.WriteLine("Error in finally 1: " + comExc.ToString(), _cat);
				}

				try
				{
					Trace.WriteLine("Releasing recordset", _cat);
					while (rs != null && System.Runtime.InteropServices.Marshal.IsComObject(rs) && System.Runtime.InteropServices.Marshal.ReleaseComObject(rs) > 0)
					{
						Trace.WriteLine("Releasing recordset 2", _cat);
					}
				}
				catch (System.Runtime.InteropServices.COMException comExc)
				{
					Trace.WriteLine("Error in finally 2: " + comExc.ToString(), _cat);
				}
				rs = null;

				// close connection
				try
				{
					if ((cn != null) && (cn.State == (int)ADODB.ObjectStateEnum.adStateOpen))
					{
						Trace.WriteLine("Closing connection", _cat);
						cn.Close();
					}
				}
				catch (System.Runtime.InteropServices.COMException comExc)
				{
					Trace.WriteLine("Error in finally 3: " + comExc.ToString(), _cat);
				}

				try
				{
					Trace.WriteLine("Releasing connection", _cat);
					while (cn != null && System.Runtime.InteropServices.Marshal.IsComObject(cn) && System.Runtime.InteropServices.Marshal.ReleaseComObject(cn) > 0)
					{
						Trace.WriteLine("Releasing connection 2", _cat);
					}
				}
				catch (System.Runtime.InteropServices.COMException comExc)
				{
					Trace.WriteLine("Error in finally 4: " + comExc.ToString(), _cat);
				}
				cn = null;
			}
		}
    } // class
}
