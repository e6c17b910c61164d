// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System.Collections;
using System.Collections.Generic;

namespace Telerik.WebControls
{
	/// <summary>The child nodes of a tree or node; adding a node makes this collection's owner its owner.</summary>
	public class RadTreeNodeCollection : IList
	{
		private readonly List<RadTreeNode> nodes = new List<RadTreeNode>();
		private readonly IRadTreeNodeContainer owner;

		public RadTreeNodeCollection(IRadTreeNodeContainer owner)
		{
			this.owner = owner;
		}

		public int Count { get { return nodes.Count; } }

		public RadTreeNode this[int index] { get { return nodes[index]; } }

		public void Add(RadTreeNode node)
		{
			node.Owner = owner;
			nodes.Add(node);
		}

		public void Insert(int index, RadTreeNode node)
		{
			node.Owner = owner;
			nodes.Insert(index, node);
		}

		public void Remove(RadTreeNode node) { nodes.Remove(node); }
		public void RemoveAt(int index) { nodes.RemoveAt(index); }
		public void Clear() { nodes.Clear(); }
		public int IndexOf(RadTreeNode node) { return nodes.IndexOf(node); }

		int IList.Add(object value) { Add((RadTreeNode)value); return nodes.Count - 1; }
		bool IList.Contains(object value) { return nodes.Contains(value as RadTreeNode); }
		int IList.IndexOf(object value) { return nodes.IndexOf(value as RadTreeNode); }
		void IList.Insert(int index, object value) { Insert(index, (RadTreeNode)value); }
		void IList.Remove(object value) { nodes.Remove(value as RadTreeNode); }
		bool IList.IsFixedSize { get { return false; } }
		bool IList.IsReadOnly { get { return false; } }
		object IList.this[int index] { get { return nodes[index]; } set { nodes[index] = (RadTreeNode)value; } }
		void ICollection.CopyTo(System.Array array, int index) { ((ICollection)nodes).CopyTo(array, index); }
		bool ICollection.IsSynchronized { get { return false; } }
		object ICollection.SyncRoot { get { return this; } }

		/// <summary>Enumerates a copy, so handlers may move nodes while looping.</summary>
		public IEnumerator GetEnumerator() { return new List<RadTreeNode>(nodes).GetEnumerator(); }
	}
}
