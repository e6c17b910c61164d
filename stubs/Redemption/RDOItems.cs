// Stand-in for Redemption's RDOItems (see MailStore.cs): the messages of a folder in file name
// order, and MAPITable over them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Redemption
{
	public class RDOItems : IEnumerable
	{
		private readonly RDOFolder folder;

		internal RDOItems(RDOFolder folder)
		{
			this.folder = folder;
		}

		internal List<string> Files()
		{
			List<string> files = new List<string>();
			foreach (string file in Directory.GetFiles(folder.FullPath))
				if (MailStore.IsMessageFile(file))
					files.Add(file);
			files.Sort(StringComparer.Ordinal);
			return files;
		}

		public int Count
		{
			get { return Files().Count; }
		}

		public MAPITable MAPITable
		{
			get { return new MAPITable(Count); }
		}

		/// <summary>
		/// A new, empty message of the given class in this folder; it is written by Save.
		/// </summary>
		public RDOMail Add(object Type = null)
		{
			string messageClass = Type as string;
			return RDOMail.NewInFolder(folder.FullPath, string.IsNullOrEmpty(messageClass) ? "IPM.Note" : messageClass);
		}

		public IEnumerator GetEnumerator()
		{
			foreach (string file in Files())
				yield return RDOMail.FromFile(file);
		}
	}

	/// <summary>
	/// Stand-in for Redemption's MAPITable: only the row count is kept.
	/// </summary>
	public class MAPITable
	{
		private readonly int rows;

		internal MAPITable(int rows)
		{
			this.rows = rows;
		}

		public int RowCount
		{
			get { return rows; }
		}
	}
}
