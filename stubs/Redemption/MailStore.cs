// Stand-in for Redemption (Dmitry Streblechenko's RDO COM library over Outlook's MAPI), which
// needs Windows, Outlook and a registered redemption.dll and cannot be had here. A message store
// is a folder tree of RFC 822 files: every *.eml file whose name does not start with "." is a message,
// every sub folder whose name does not start with "." a folder; a message's MAPI properties that are
// not in its MIME text (read state, flag, message class, user and named properties) sit beside it
// in ".<file>.props".
// - A PST file is a zip archive of that tree (opened into a work folder at logon, written back at
//   logoff); password and encryption are not kept.
// - An Exchange mailbox is laid out as the EWS stand-in (stubs/ExchangeEWS) serves it, so the EWS
//   and the MAPI pollers see the same mailboxes, folder keys and item keys: below a root (the server
//   name when it is a "file:" URL, else the app setting ExchangeMailboxRoot, else the current folder)
//   the mailbox of an SMTP address is the folder <root>/<address, lower case>; the public folders
//   are <root>/Public Folders; a message file whose name ends in ".seen.eml" is read.
// - Every folder keeps its id in a ".folderid" file (a GUID, created on first sight, shared with the
//   EWS stand-in): the entry ID is "00000000" and the GUID's bytes in hex, PR_SOURCE_KEY the GUID's
//   16 bytes and 6 zero bytes; that of a message is the first 20 bytes of
//   SHA-1("I:<folder id>:<file name without .seen>") and 2 zero bytes.
// - An ICS sync state is the base64 list of the messages the client has seen with their read flag.
// Objects are plain managed objects, not COM objects.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Redemption
{
	/// <summary>
	/// Maps stores, folders and messages to files on disk and raises the errors MAPI would.
	/// </summary>
	internal static class MailStore
	{
		/// <summary>MAPI_E_NOT_FOUND.</summary>
		internal const int MAPI_E_NOT_FOUND = unchecked((int)0x8004010F);
		/// <summary>MAPI_E_LOGON_FAILED.</summary>
		internal const int MAPI_E_LOGON_FAILED = unchecked((int)0x80040111);
		/// <summary>MAPI_E_FAILONEPROVIDER: the information store cannot be reached.</summary>
		internal const int MAPI_E_FAILONEPROVIDER = unchecked((int)0x8004011D);
		/// <summary>MAPI_E_CORRUPT_DATA.</summary>
		internal const int MAPI_E_CORRUPT_DATA = unchecked((int)0x8004011B);

		/// <summary>PR_SOURCE_KEY.</summary>
		internal const int PR_SOURCE_KEY = 0x65E00102;

		private const string IdFile = ".folderid";
		private const string SeenSuffix = ".seen.eml";

		internal static COMException NotFound(string what)
		{
			return new COMException("MAPI_E_NOT_FOUND: " + what, MAPI_E_NOT_FOUND);
		}

		/// <summary>
		/// The folder holding the mailboxes of the Exchange server serverName.
		/// </summary>
		internal static string ExchangeRoot(string serverName)
		{
			string root;
			if (!string.IsNullOrEmpty(serverName) && serverName.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
				root = new Uri(serverName).LocalPath;
			else
				root = ConfigurationManager.AppSettings["ExchangeMailboxRoot"];
			if (string.IsNullOrEmpty(root))
				root = Directory.GetCurrentDirectory();
			if (!Directory.Exists(root))
				throw new COMException("MAPI_E_FAILONEPROVIDER: the information store on " + serverName + " cannot be reached", MAPI_E_FAILONEPROVIDER);
			return root;
		}

		/// <summary>The folder of the mailbox of an address below root; null when there is none.</summary>
		internal static string Mailbox(string root, string address)
		{
			string folder = string.IsNullOrEmpty(address) || address.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
				? null : Path.Combine(root, address.ToLowerInvariant());
			return folder != null && Directory.Exists(folder) ? folder : null;
		}

		internal static string FolderId(string folder)
		{
			string file = Path.Combine(folder, IdFile);
			if (!File.Exists(file))
				File.WriteAllText(file, Guid.NewGuid().ToString("N"));
			return File.ReadAllText(file).Trim();
		}

		internal static string EntryID(string folder)
		{
			return "00000000" + Hex(Guid.ParseExact(FolderId(folder), "N").ToByteArray());
		}

		/// <summary>The sub folders of a folder (names not starting with "."), in name order.</summary>
		internal static string[] SubFolders(string folder)
		{
			return Directory.GetDirectories(folder).Where(d => !Path.GetFileName(d).StartsWith("."))
				.OrderBy(d => Path.GetFileName(d), StringComparer.OrdinalIgnoreCase).ToArray();
		}

		internal static IEnumerable<string> SubFoldersDeep(string folder)
		{
			foreach (string sub in SubFolders(folder))
			{
				yield return sub;
				foreach (string deeper in SubFoldersDeep(sub))
					yield return deeper;
			}
		}

		internal static byte[] FolderSourceKey(string folder)
		{
			byte[] key = new byte[22];
			Array.Copy(Guid.ParseExact(FolderId(folder), "N").ToByteArray(), key, 16);
			return key;
		}

		internal static byte[] ItemSourceKey(string folder, string itemKey)
		{
			byte[] hash;
			using (SHA1 sha = SHA1.Create())
				hash = sha.ComputeHash(Encoding.UTF8.GetBytes("I:" + FolderId(folder) + ":" + itemKey));
			byte[] key = new byte[22];
			Array.Copy(hash, key, 20);
			return key;
		}

		/// <summary>A binary property as MAPI hands it to script clients: an array of bytes as objects.</summary>
		internal static object[] Binary(byte[] value)
		{
			object[] result = new object[value.Length];
			for (int i = 0; i < value.Length; i++)
				result[i] = value[i];
			return result;
		}

		internal static string Hex(byte[] value)
		{
			StringBuilder sb = new StringBuilder(value.Length * 2);
			foreach (byte b in value)
				sb.Append(b.ToString("X2"));
			return sb.ToString();
		}

		internal static bool IsMessageFile(string path)
		{
			return !Path.GetFileName(path).StartsWith(".") && path.EndsWith(".eml", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>True for a message file marked read by its name.</summary>
		internal static bool IsSeen(string file)
		{
			return file.EndsWith(SeenSuffix, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>The key of a message file: its name without the read marker.</summary>
		internal static string ItemKey(string file)
		{
			string name = Path.GetFileName(file);
			return IsSeen(name) ? name.Substring(0, name.Length - SeenSuffix.Length) + ".eml" : name;
		}

		/// <summary>The message files of a folder by key.</summary>
		internal static SortedDictionary<string, string> Items(string folder)
		{
			SortedDictionary<string, string> items = new SortedDictionary<string, string>(StringComparer.Ordinal);
			foreach (string file in Directory.GetFiles(folder, "*.eml"))
				if (IsMessageFile(file))
					items[ItemKey(file)] = file;
			return items;
		}

		/// <summary>The seen list of a sync state; null when the state is not one of ours.</summary>
		internal static Dictionary<string, bool> ParseState(string state)
		{
			Dictionary<string, bool> seen = new Dictionary<string, bool>(StringComparer.Ordinal);
			if (string.IsNullOrEmpty(state))
				return seen;
			try
			{
				foreach (string line in Encoding.UTF8.GetString(Convert.FromBase64String(state)).Split('\n'))
				{
					if (line.Length < 3 || line[line.Length - 2] != '\t')
						continue;
					seen[line.Substring(0, line.Length - 2)] = line[line.Length - 1] == '1';
				}
				return seen;
			}
			catch (FormatException)
			{
				return null;
			}
		}

		internal static string WriteState(Dictionary<string, bool> seen)
		{
			StringBuilder text = new StringBuilder();
			foreach (KeyValuePair<string, bool> entry in seen.OrderBy(e => e.Key, StringComparer.Ordinal))
				text.Append(entry.Key).Append('\t').Append(entry.Value ? '1' : '0').Append('\n');
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(text.ToString()));
		}
	}
}
