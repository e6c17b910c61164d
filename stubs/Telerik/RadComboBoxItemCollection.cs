// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System.Collections;
using System.Collections.Generic;

namespace Telerik.WebControls
{
	/// <summary>The items of a RadComboBox, in display order.</summary>
	public class RadComboBoxItemCollection : IList
	{
		private readonly List<RadComboBoxItem> items = new List<RadComboBoxItem>();
		private readonly RadComboBox owner;

		public RadComboBoxItemCollection(RadComboBox owner)
		{
			this.owner = owner;
		}

		public int Count
		{
			get { return items.Count; }
		}

		public RadComboBoxItem this[int index]
		{
			get { return items[index]; }
		}

		public void Add(RadComboBoxItem item)
		{
			item.ComboBox = owner;
			items.Add(item);
		}

		public void Insert(int index, RadComboBoxItem item)
		{
			item.ComboBox = owner;
			items.Insert(index, item);
		}

		public void Remove(RadComboBoxItem item)
		{
			items.Remove(item);
		}

		public void RemoveAt(int index)
		{
			items.RemoveAt(index);
		}

		public void Clear()
		{
			items.Clear();
		}

		public int IndexOf(RadComboBoxItem item)
		{
			return items.IndexOf(item);
		}

		public int FindItemIndexByValue(string value)
		{
			return items.FindIndex(i => i.Value == value);
		}

		internal void Sort(IComparer<RadComboBoxItem> comparer)
		{
			items.Sort(comparer);
		}

		int IList.Add(object value) { Add((RadComboBoxItem)value); return items.Count - 1; }
		bool IList.Contains(object value) { return items.Contains(value as RadComboBoxItem); }
		int IList.IndexOf(object value) { return items.IndexOf(value as RadComboBoxItem); }
		void IList.Insert(int index, object value) { Insert(index, (RadComboBoxItem)value); }
		void IList.Remove(object value) { Remove(value as RadComboBoxItem); }
		bool IList.IsFixedSize { get { return false; } }
		bool IList.IsReadOnly { get { return false; } }
		object IList.this[int index] { get { return items[index]; } set { items[index] = (RadComboBoxItem)value; } }
		void ICollection.CopyTo(System.Array array, int index) { ((ICollection)items).CopyTo(array, index); }
		bool ICollection.IsSynchronized { get { return false; } }
		object ICollection.SyncRoot { get { return this; } }

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}
}
