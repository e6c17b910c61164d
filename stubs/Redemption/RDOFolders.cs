// Stand-in for Redemption's RDOFolders (see MailStore.cs): the sub folders of a folder, 1-based,
// in name order.
using System;
using System.Collections;
using System.IO;

namespace Redemption
{
	public class RDOFolders : IEnumerable
	{
		private readonly RDOFolder parent;

		internal RDOFolders(RDOFolder parent)
		{
			this.parent = parent;
		}

		private string[] Names()
		{
			string[] dirs = MailStore.SubFolders(parent.FullPath);
			for (int i = 0; i < dirs.Length; i++)
				dirs[i] = Path.GetFileName(dirs[i]);
			return dirs;
		}

		private RDOFolder Child(string name)
		{
			return new RDOFolder2(parent.Store, parent.Relative.Length == 0 ? name : parent.Relative + "/" + name);
		}

		public int Count
		{
			get { return Names().Length; }
		}

		/// <summary>
		/// The sub folder at a 1-based index, or of a name (named _Item, as Item is the method below).
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("_Item")]
		public RDOFolder this[object Index]
		{
			get
			{
				string[] names = Names();
				if (Index is string)
				{
					foreach (string name in names)
						if (string.Equals(name, (string)Index, StringComparison.OrdinalIgnoreCase))
							return Child(name);
					throw MailStore.NotFound("folder " + Index);
				}
				int i = Convert.ToInt32(Index);
				if (i < 1 || i > names.Length)
					throw MailStore.NotFound("folder " + i);
				return Child(names[i - 1]);
			}
		}

		/// <summary>
		/// As the indexer; the COM method hands the folder out as an object (IDispatch).
		/// </summary>
		public object Item(object Index)
		{
			return this[Index];
		}

		/// <summary>
		/// Creates the sub folder Name (the folder type is not kept).
		/// </summary>
		public RDOFolder Add(string Name, object Type = null)
		{
			if (string.IsNullOrEmpty(Name) || Name.IndexOfAny(new char[] { '/', '\\', '\0' }) >= 0 || Name.StartsWith("."))
				throw new System.Runtime.InteropServices.COMException("MAPI_E_INVALID_PARAMETER: folder name " + Name,
					unchecked((int)0x80070057));
			string path = Path.Combine(parent.FullPath, Name);
			if (Directory.Exists(path))
				throw new System.Runtime.InteropServices.COMException("MAPI_E_COLLISION: folder " + Name + " exists",
					unchecked((int)0x80040604));
			Directory.CreateDirectory(path);
			return Child(Name);
		}

		public IEnumerator GetEnumerator()
		{
			foreach (string name in Names())
				yield return Child(name);
		}
	}
}
