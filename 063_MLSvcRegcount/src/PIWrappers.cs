/*
 * Binds the stdcall entry points of regcount.dll with UTF-16 strings; the same pdwPlugPtr is
 * passed by reference to both, ProcessInit first.
 */
using System;
using System.Runtime.InteropServices;

namespace ML.Svc.Regcount
{
	internal class PIWrappers
	{
		// Procedurs in REGCOUNT.DLL
		[DllImport ("regcount.dll", CharSet=CharSet.Unicode,
			 CallingConvention=CallingConvention.StdCall)]
		internal static extern Int32 ProcessInit( ref UInt32 pdwPlugPtr, String lpwszRegINI, String lpwszAppDir, String lpwszPlugRegKey);

		[DllImport ("regcount.dll", CharSet=CharSet.Unicode,
			 CallingConvention=CallingConvention.StdCall)]
		internal static extern Int32 ProcessMain( IntPtr hStopEvt, ref UInt32 pdwPlugPtr);

	}
}
