using System;
using System.Collections.Generic;
using Lucene.Net.Util;

namespace dtSearch.Engine
{
	/// <summary>
	/// The documents a search may return, as a set of DocIds for each index. AddIndex gives each
	/// index a slot (its number); a new slot selects nothing. Given to SearchJob.SetFilter, a
	/// filter lets through only selected documents, and nothing from an index it has no slot for.
	/// </summary>
	public class SearchFilter : DisposableObject
	{
		private sealed class Slot
		{
			internal readonly string Path;
			internal readonly string Key;
			internal OpenBitSet Selected = new OpenBitSet();

			internal Slot(string path)
			{
				Path = path;
				Key = IndexStore.NormalizePath(path).ToLowerInvariant();
			}
		}

		private readonly List<Slot> slots = new List<Slot>();
		private readonly object sync = new object();

		public SearchFilter()
		{
		}

		/// <summary>
		/// The slot of an index, added with nothing selected unless the filter holds it already.
		/// </summary>
		public int AddIndex(string indexPath)
		{
			lock (sync)
			{
				int slot = Find(indexPath);
				if (slot >= 0)
				{
					return slot;
				}
				slots.Add(new Slot(indexPath));
				return slots.Count - 1;
			}
		}

		public int IndexCount
		{
			get
			{
				lock (sync)
				{
					return slots.Count;
				}
			}
		}

		/// <summary>
		/// The path of the index in a slot; empty for a slot that does not exist.
		/// </summary>
		public string getIndexPath(int whichIndex)
		{
			lock (sync)
			{
				return whichIndex >= 0 && whichIndex < slots.Count ? slots[whichIndex].Path : String.Empty;
			}
		}

		/// <summary>
		/// Selects no document of the index in the slot.
		/// </summary>
		public void SelectNone(int whichIndex)
		{
			lock (sync)
			{
				GetSlot(whichIndex).Selected = new OpenBitSet();
			}
		}

		/// <summary>
		/// Selects (or, with select false, deselects) the DocIds firstItem to lastItem, both
		/// included, of the index in the slot.
		/// </summary>
		public void SelectItems(int whichIndex, int firstItem, int lastItem, bool select)
		{
			if (firstItem < 0)
			{
				firstItem = 0;
			}
			if (lastItem < firstItem)
			{
				return;
			}
			lock (sync)
			{
				Slot slot = GetSlot(whichIndex);
				if (select)
				{
					slot.Selected.Set((long)firstItem, (long)lastItem + 1);
				}
				else
				{
					slot.Selected.Clear((long)firstItem, (long)lastItem + 1);
				}
			}
		}

		/// <summary>
		/// Adds the other filter's selections to this one; its indexes this filter lacks are added.
		/// </summary>
		public void Or(SearchFilter other)
		{
			if (other == null || ReferenceEquals(other, this))
			{
				return;
			}
			List<KeyValuePair<string, OpenBitSet>> copy = new List<KeyValuePair<string, OpenBitSet>>();
			lock (other.sync)
			{
				foreach (Slot s in other.slots)
				{
					copy.Add(new KeyValuePair<string, OpenBitSet>(s.Path, (OpenBitSet)s.Selected.Clone()));
				}
			}
			lock (sync)
			{
				foreach (KeyValuePair<string, OpenBitSet> pair in copy)
				{
					int slot = Find(pair.Key);
					if (slot < 0)
					{
						slots.Add(new Slot(pair.Key));
						slot = slots.Count - 1;
					}
					slots[slot].Selected.Union(pair.Value);
				}
			}
		}

		/// <summary>
		/// Equal filters hold the same indexes in the same slots with the same selections.
		/// </summary>
		public override bool Equals(object obj)
		{
			SearchFilter other = obj as SearchFilter;
			if (other == null)
			{
				return false;
			}
			if (ReferenceEquals(other, this))
			{
				return true;
			}
			lock (sync)
			{
				lock (other.sync)
				{
					if (slots.Count != other.slots.Count)
					{
						return false;
					}
					for (int i = 0; i < slots.Count; i++)
					{
						if (slots[i].Key != other.slots[i].Key || !slots[i].Selected.Equals(other.slots[i].Selected))
						{
							return false;
						}
					}
					return true;
				}
			}
		}

		public override int GetHashCode()
		{
			lock (sync)
			{
				int hash = slots.Count;
				foreach (Slot s in slots)
				{
					hash = hash * 31 + s.Key.GetHashCode();
				}
				return hash;
			}
		}

		/// <summary>
		/// The selected DocIds of an index, or null when the filter has no slot for it.
		/// </summary>
		internal OpenBitSet SelectedFor(string indexPath)
		{
			lock (sync)
			{
				int slot = Find(indexPath);
				return slot < 0 ? null : (OpenBitSet)slots[slot].Selected.Clone();
			}
		}

		private int Find(string indexPath)
		{
			string key = IndexStore.NormalizePath(indexPath).ToLowerInvariant();
			for (int i = 0; i < slots.Count; i++)
			{
				if (slots[i].Key == key)
				{
					return i;
				}
			}
			return -1;
		}

		private Slot GetSlot(int whichIndex)
		{
			if (whichIndex < 0 || whichIndex >= slots.Count)
			{
				throw new ArgumentOutOfRangeException("whichIndex", whichIndex, "No such index in the search filter");
			}
			return slots[whichIndex];
		}
	}
}
