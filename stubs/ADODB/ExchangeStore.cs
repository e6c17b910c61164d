// Stand-in for Exchange 2000/2003's web store as ADODB over Exchange OLE DB (Exoledb.DataSource)
// sees it. ADO, its COM interop assembly and the Exchange store are Windows products that cannot
// be had here, so a mailbox is a plain folder of .eml files: the store URL
// "file://./backofficestorage/<domain>/MBX/<mailbox>" (the M: drive view that AdaExchange hands
// out) is the folder <ExchangeStoreRoot>/backofficestorage/<domain>/MBX/<mailbox>, where the app
// setting ExchangeStoreRoot defaults to the current folder. Each file not starting with "." is a
// message (DAV:isfolder = false, DAV:ishidden = false); sub folders are folders and are never
// listed. HTTP store URLs (WebDAV through IIS) are not served.
using System;
using System.Configuration;
using System.IO;
using System.Runtime.InteropServices;

namespace ADODB
{
	/// <summary>
	/// Maps store URLs to folders and raises the HRESULTs ADO would.
	/// </summary>
	internal static class ExchangeStore
	{
		/// <summary>DB_E_NOTFOUND: the object named by the URL does not exist.</summary>
		internal const int E_NOTFOUND = unchecked((int)0x80040E19);
		/// <summary>The operation is not allowed in the object's state (adErrObjectClosed).</summary>
		internal const int E_CLOSED = unchecked((int)0x800A0E78);
		/// <summary>Either BOF or EOF is true (adErrNoCurrentRecord).</summary>
		internal const int E_NOCURRENT = unchecked((int)0x800A0BCD);
		/// <summary>The URL's scheme is not served by this stand-in.</summary>
		internal const int E_UNSUPPORTED = unchecked((int)0x800A0CB3);

		private const string FilePrefix = "file://./";

		/// <summary>
		/// The folder a store URL names.
		/// </summary>
		internal static string Folder(string url)
		{
			if (url == null || !url.StartsWith(FilePrefix, StringComparison.OrdinalIgnoreCase))
				throw new COMException("The store URL is not served here: " + url, E_UNSUPPORTED);
			string root = ConfigurationManager.AppSettings["ExchangeStoreRoot"];
			if (string.IsNullOrEmpty(root))
				root = Directory.GetCurrentDirectory();
			string relative = Uri.UnescapeDataString(url.Substring(FilePrefix.Length)).Replace('/', Path.DirectorySeparatorChar);
			string folder = Path.GetFullPath(Path.Combine(root, relative.TrimEnd(Path.DirectorySeparatorChar)));
			if (!folder.StartsWith(Path.GetFullPath(root), StringComparison.Ordinal))
				throw new COMException("The store URL leaves the store: " + url, E_NOTFOUND);
			return folder;
		}

		internal static void Closed(string what)
		{
			throw new COMException("Operation is not allowed when the " + what + " is closed.", E_CLOSED);
		}
	}
}
