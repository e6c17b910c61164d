// Stand-in for Redemption (Dmitry Streblechenko's RDO COM library over Outlook's MAPI), which
// needs Windows, Outlook and a registered redemption.dll and cannot be had here. A message store
// is a folder tree of RFC 822 files: every *.eml file whose name does not start with "." is a message,
// every sub folder a folder; a message's MAPI properties that are not in its MIME text (read
// state, flag, message class, user and named properties) sit beside it in ".<file>.props".
// - A PST file is a zip archive of that tree (opened into a work folder at logon, written back at
//   logoff); password and encryption are not kept.
// - An Exchange mailbox is laid out as the EWS stand-in (stubs/ExchangeEWS) serves it: below a root
//   (the server name when it is a "file:" URL, else the app setting ExchangeMailboxRoot, else the
//   current folder) the mailbox of an SMTP address is the folder <root>/<address, lower case>; the
//   public folders are <root>/Public Folders.
// Objects are plain managed objects, not COM objects.
using System;
using System.Configuration;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Redemption
{
	/// <summary>
	/// Maps store and folder identities to folders on disk and raises the errors MAPI would.
	/// </summary>
	internal static class MailStore
	{
		/// <summary>MAPI_E_NOT_FOUND.</summary>
		internal const int MAPI_E_NOT_FOUND = unchecked((int)0x8004010F);
		/// <summary>MAPI_E_LOGON_FAILED.</summary>
		internal const int MAPI_E_LOGON_FAILED = unchecked((int)0x80040111);

		/// <summary>
		/// The folder holding the mailboxes of the Exchange server serverName.
		/// </summary>
		internal static string ExchangeRoot(string serverName)
		{
			if (!string.IsNullOrEmpty(serverName) && serverName.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
				return new Uri(serverName).LocalPath;
			string root = ConfigurationManager.AppSettings["ExchangeMailboxRoot"];
			return string.IsNullOrEmpty(root) ? Directory.GetCurrentDirectory() : root;
		}

		/// <summary>
		/// Entry IDs are the hex of the folder's path below the store root (UTF-8), so they are
		/// stable across sessions.
		/// </summary>
		internal static string ToEntryID(string relativePath)
		{
			StringBuilder sb = new StringBuilder("00000000");
			foreach (byte b in Encoding.UTF8.GetBytes(relativePath.Replace('\\', '/')))
				sb.Append(b.ToString("X2"));
			return sb.ToString();
		}

		internal static string FromEntryID(string entryID)
		{
			if (entryID == null || entryID.Length < 8 || entryID.Length % 2 != 0 || !entryID.StartsWith("00000000"))
				throw NotFound("entry ID " + entryID);
			byte[] bytes = new byte[(entryID.Length - 8) / 2];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = Convert.ToByte(entryID.Substring(8 + i * 2, 2), 16);
			return Encoding.UTF8.GetString(bytes);
		}

		internal static COMException NotFound(string what)
		{
			return new COMException("MAPI_E_NOT_FOUND: " + what, MAPI_E_NOT_FOUND);
		}

		internal static bool IsMessageFile(string path)
		{
			return !Path.GetFileName(path).StartsWith(".") && path.EndsWith(".eml", StringComparison.OrdinalIgnoreCase);
		}
	}
}
