// Stand-in for the Exchange information store as Redemption (RDO, a COM library over Outlook's
// MAPI that needs Windows, Outlook and a registered redemption.dll) reaches it. Neither can be had
// here, so a mailbox is the folder tree the EWS stand-in (stubs/ExchangeEWS) serves, and both
// pollers see the same mailboxes, folder keys and item keys:
// - the root is the server name when it is a "file:" URL, else the app setting ExchangeMailboxRoot;
//   <root>/<smtp address, lower case> is a mailbox, its sub folders (names not starting with ".")
//   are the folders; Inbox, Sent Items, Deleted Items, ... are the default folders;
// - every *.eml file is a message, one whose name ends in ".seen.eml" is read;
// - a folder keeps its id in a ".folderid" file (a GUID, created on first sight, shared with the EWS
//   stand-in); PR_SOURCE_KEY of a folder is the GUID's 16 bytes and 6 zero bytes, that of a message
//   the first 20 bytes of SHA-1("I:<folder id>:<file name without .seen>") and 2 zero bytes;
// - an ICS sync state is the base64 list of the messages the client has seen with their read flag.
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
	internal static class MailboxFolders
	{
		/// <summary>MAPI_E_NOT_FOUND.</summary>
		internal const int MAPI_E_NOT_FOUND = unchecked((int)0x8004010F);
		/// <summary>MAPI_E_FAILONEPROVIDER: the information store cannot be reached.</summary>
		internal const int MAPI_E_FAILONEPROVIDER = unchecked((int)0x8004011D);
		/// <summary>MAPI_E_CORRUPT_DATA.</summary>
		internal const int MAPI_E_CORRUPT_DATA = unchecked((int)0x8004011B);

		internal const int PR_SOURCE_KEY = 0x65E00102;

		private const string IdFile = ".folderid";
		internal const string SeenSuffix = ".seen.eml";

		internal static COMException NotFound(string what)
		{
			return new COMException("MAPI_E_NOT_FOUND: " + what, MAPI_E_NOT_FOUND);
		}

		/// <summary>The mailbox root for a server name.</summary>
		internal static string Root(string serverName)
		{
			string root = null;
			if (!String.IsNullOrEmpty(serverName) && serverName.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
				root = new Uri(serverName).LocalPath;
			else
				root = ConfigurationManager.AppSettings["ExchangeMailboxRoot"];
			if (String.IsNullOrEmpty(root) || !Directory.Exists(root))
				throw new COMException("MAPI_E_FAILONEPROVIDER: the information store on " + serverName + " cannot be reached", MAPI_E_FAILONEPROVIDER);
			return root;
		}

		/// <summary>The folder of the mailbox of an address; MAPI_E_NOT_FOUND when there is none.</summary>
		internal static string Mailbox(string root, string address)
		{
			string folder = String.IsNullOrEmpty(address) || address.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
				? null : Path.Combine(root, address.ToLowerInvariant());
			if (folder == null || !Directory.Exists(folder))
				throw NotFound("mailbox " + address);
			return folder;
		}

		internal static string FolderId(string folder)
		{
			string file = Path.Combine(folder, IdFile);
			if (!File.Exists(file))
				File.WriteAllText(file, Guid.NewGuid().ToString("N"));
			return File.ReadAllText(file).Trim();
		}

		internal static IEnumerable<string> SubFolders(string folder)
		{
			return Directory.GetDirectories(folder).Where(d => !Path.GetFileName(d).StartsWith(".")).OrderBy(d => d, StringComparer.Ordinal);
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

		/// <summary>The key of a message file: its name without the read marker.</summary>
		internal static string ItemKey(string file)
		{
			string name = Path.GetFileName(file);
			return name.EndsWith(SeenSuffix, StringComparison.OrdinalIgnoreCase)
				? name.Substring(0, name.Length - SeenSuffix.Length) + ".eml" : name;
		}

		/// <summary>The message files of a folder by key.</summary>
		internal static SortedDictionary<string, string> Items(string folder)
		{
			SortedDictionary<string, string> items = new SortedDictionary<string, string>(StringComparer.Ordinal);
			foreach (string file in Directory.GetFiles(folder, "*.eml"))
			{
				if (!Path.GetFileName(file).StartsWith("."))
					items[ItemKey(file)] = file;
			}
			return items;
		}

		internal static bool IsRead(string file)
		{
			return file.EndsWith(SeenSuffix, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>The seen list of a sync state; null when the state is not one of ours.</summary>
		internal static Dictionary<string, bool> ParseState(string state)
		{
			Dictionary<string, bool> seen = new Dictionary<string, bool>(StringComparer.Ordinal);
			if (String.IsNullOrEmpty(state))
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
