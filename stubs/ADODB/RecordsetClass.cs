// Stand-in for ADODB.RecordsetClass over Exchange OLE DB (see ExchangeStore.cs): a query on a
// store folder lists its messages, oldest first; Delete removes the current message at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace ADODB
{
	public class RecordsetClass
	{
		/// <summary>The folder URL of a web store query: FROM "url" or scope('... of "url"').</summary>
		private static readonly Regex FolderUrl = new Regex("(?:from\\s+|traversal\\s+of\\s+)\"([^\"]+)\"",
			RegexOptions.IgnoreCase);

		private List<string> rows;
		private int current;

		public int CacheSize { get; set; }

		public CursorLocationEnum CursorLocation { get; set; }

		public int State
		{
			get { return (int)(rows != null ? ObjectStateEnum.adStateOpen : ObjectStateEnum.adStateClosed); }
		}

		public bool EOF
		{
			get
			{
				if (rows == null)
					ExchangeStore.Closed("recordset");
				return current >= rows.Count;
			}
		}

		/// <summary>
		/// The file of the current message.
		/// </summary>
		internal string CurrentFile
		{
			get
			{
				if (EOF)
					throw new COMException("Either BOF or EOF is True.", ExchangeStore.E_NOCURRENT);
				return rows[current];
			}
		}

		public void Open(object Source, object ActiveConnection, CursorTypeEnum CursorType, LockTypeEnum LockType, int Options)
		{
			ConnectionClass connection = ActiveConnection as ConnectionClass;
			if (connection == null || connection.Folder == null)
				ExchangeStore.Closed("connection");
			Match match = FolderUrl.Match(Convert.ToString(Source));
			if (!match.Success)
				throw new COMException("Not a web store query: " + Source, ExchangeStore.E_UNSUPPORTED);
			string folder = ExchangeStore.Folder(match.Groups[1].Value);
			if (!Directory.Exists(folder))
				throw new COMException("Object not found: " + match.Groups[1].Value, ExchangeStore.E_NOTFOUND);

			List<string> files = new List<string>();
			foreach (string file in Directory.GetFiles(folder))
			{
				if (!Path.GetFileName(file).StartsWith(".", StringComparison.Ordinal))
					files.Add(file);
			}
			files.Sort((a, b) =>
			{
				int byTime = File.GetLastWriteTimeUtc(a).CompareTo(File.GetLastWriteTimeUtc(b));
				return byTime != 0 ? byTime : string.CompareOrdinal(a, b);
			});
			rows = files;
			current = 0;
		}

		public void MoveNext()
		{
			if (EOF)
				throw new COMException("Either BOF or EOF is True.", ExchangeStore.E_NOCURRENT);
			current++;
		}

		public void Delete(AffectEnum AffectRecords)
		{
			File.Delete(CurrentFile);
		}

		public void Close()
		{
			if (rows == null)
				ExchangeStore.Closed("recordset");
			rows = null;
		}
	}
}
