/*
 * Sets up a session by calling MapiLogon and then LoadRedemption, turns a negative HRESULT from
 * either into a thrown exception, and calls MapiLogoff on dispose. Initialize must run before any
 * dispose path, because upperDir is set only there and every exit resets the current directory to
 * it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace MapiTools
{
	public partial class MailConverter: IDisposable
	{
		unsafe Redemption.IRDOSession* session;

		static string _cat="mapitools";

		string currentAppDir;
		string upperDir;

		void ResetCurrentDirectory()
		{
			Environment.CurrentDirectory=upperDir;
		}

		public MailConverter(){}

		public void Initialize()
		{
			this.currentAppDir=Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			// Parent of the assembly's folder, e.g. "C:\app\bin" gives "C:\app"; a path with no
			// separator makes Remove throw.
			this.upperDir=currentAppDir.Remove(currentAppDir.LastIndexOf(Path.DirectorySeparatorChar));

			Trace.WriteLine("Initializing MAPI", _cat);
			int result=MapiLogon();
			// LoadRedemption runs only when MapiLogon returned a non-negative HRESULT.
			if(result>=0)
			{
				Trace.WriteLine("Loading Redemption", _cat);
				result=LoadRedemption();
			}
			if(result<0)
			{
				// The directory is restored before throwing, so callers see it reset on failure
				// too.
				Environment.CurrentDirectory=upperDir;
				Exception errorException=Marshal.GetExceptionForHR(result);
				Trace.WriteLine(@"Error: Initializing error: "+errorException,_cat);
				throw errorException;
			}

			Trace.WriteLine("MAPITools ready",_cat);
			Environment.CurrentDirectory=upperDir;
		}

		void Dispose_Finalize()
		{
			MapiLogoff();
			Environment.CurrentDirectory=upperDir;
			GC.SuppressFinalize(this);
		}

		void __Dispose()
		{
			MapiLogoff();
			Environment.CurrentDirectory=upperDir;
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Both branches end up calling MapiLogoff and resetting the directory.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
		{
			if(disposing)
			{
				MapiLogoff();
				Environment.CurrentDirectory=upperDir;
				GC.SuppressFinalize(this);
			}
			else
			{
				__Dispose();
			}
		}

        #region IDisposable Members

        public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
