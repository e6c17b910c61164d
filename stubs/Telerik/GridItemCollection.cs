// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System.Collections;
using System.Collections.Generic;

namespace Telerik.WebControls
{
	/// <summary>A read-only list of grid rows.</summary>
	public class GridItemCollection : ICollection
	{
		protected readonly List<GridItem> items = new List<GridItem>();

		public GridItemCollection() { }

		internal GridItemCollection(IEnumerable<GridItem> source)
		{
			items.AddRange(source);
		}

		public int Count { get { return items.Count; } }

		public GridItem this[int index] { get { return items[index]; } }

		internal void Add(GridItem item) { items.Add(item); }

		internal void Clear() { items.Clear(); }

		public void CopyTo(System.Array array, int index) { ((ICollection)items).CopyTo(array, index); }
		public bool IsSynchronized { get { return false; } }
		public object SyncRoot { get { return this; } }
		public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
	}

	/// <summary>The data rows of a table view.</summary>
	public class GridDataItemCollection : GridItemCollection
	{
		public new GridDataItem this[int index] { get { return (GridDataItem)items[index]; } }
	}

	/// <summary>Data key values per row: DataKeyValues[itemIndex][keyName].</summary>
	public class GridDataKeyArray : ICollection
	{
		private readonly ArrayList keys;

		internal GridDataKeyArray(ArrayList keys)
		{
			this.keys = keys ?? new ArrayList();
		}

		public Hashtable this[int index]
		{
			get { return index >= 0 && index < keys.Count ? (Hashtable)keys[index] : null; }
		}

		public int Count { get { return keys.Count; } }
		public void CopyTo(System.Array array, int index) { keys.CopyTo(array, index); }
		public bool IsSynchronized { get { return false; } }
		public object SyncRoot { get { return this; } }
		public IEnumerator GetEnumerator() { return keys.GetEnumerator(); }
	}
}
