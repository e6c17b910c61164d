// Stand-in for BradaTro.MapiInit, the maker's native shim around MAPIInitialize/MAPIUninitialize
// (mapi32.dll, Windows and Outlook/Exchange MAPI only); it ships in the Redemption stand-in's
// assembly. The mailboxes of that stand-in (see MailStore.cs) need no MAPI subsystem: Init and
// UnInit only count the callers.
using System.Diagnostics;
using System.Threading;

namespace BradaTro.MapiInit
{
	public static class MapiInitialize
	{
		private static string category = "MapiInit";
		private static int initialized;

		public static void SetDebugCategory(string cat)
		{
			category = cat;
		}

		public static void Init()
		{
			if (Interlocked.Increment(ref initialized) == 1)
				Trace.WriteLine("MAPI initialized", category);
		}

		public static void UnInit()
		{
			if (Interlocked.Decrement(ref initialized) < 0)
				Interlocked.Exchange(ref initialized, 0);
		}
	}
}
