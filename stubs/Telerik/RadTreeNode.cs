// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System.Collections;
using System.Text;

namespace Telerik.WebControls
{
	/// <summary>How a node's children are shown: already on the client, or asked from the server (NodeExpand).</summary>
	public enum ExpandMode
	{
		ClientSide,
		ServerSide,
		ServerSideCallBack
	}

	/// <summary>Something that holds tree nodes: the tree or a node.</summary>
	public interface IRadTreeNodeContainer
	{
		RadTreeNodeCollection Nodes { get; }
	}

	/// <summary>A node of a RadTreeView.</summary>
	public class RadTreeNode : IRadTreeNodeContainer
	{
		private readonly RadTreeNodeCollection nodes;

		public RadTreeNode()
		{
			nodes = new RadTreeNodeCollection(this);
			Text = "";
			Value = "";
			NavigateUrl = "";
			Target = "";
			ImageUrl = "";
			ImageExpandedUrl = "";
			Category = "";
			ToolTip = "";
			Enabled = true;
			Visible = true;
		}

		public RadTreeNode(string text) : this()
		{
			Text = text ?? "";
		}

		public RadTreeNode(string text, string value) : this(text)
		{
			Value = value ?? "";
		}

		public RadTreeNode(string text, string value, string navigateUrl) : this(text, value)
		{
			NavigateUrl = navigateUrl ?? "";
		}

		public string Text { get; set; }
		public string Value { get; set; }
		public string NavigateUrl { get; set; }
		public string Target { get; set; }
		public string ImageUrl { get; set; }
		public string ImageExpandedUrl { get; set; }
		public string Category { get; set; }
		public string ToolTip { get; set; }
		public bool Enabled { get; set; }
		public bool Visible { get; set; }
		public bool Expanded { get; set; }
		public bool Selected { get; set; }
		public ExpandMode ExpandMode { get; set; }

		public RadTreeNodeCollection Nodes
		{
			get { return nodes; }
		}

		/// <summary>The parent node, or null for a root node.</summary>
		public RadTreeNode Parent
		{
			get { return Owner as RadTreeNode; }
		}

		/// <summary>The container holding this node: its parent node or the tree.</summary>
		public IRadTreeNodeContainer Owner { get; internal set; }

		public RadTreeView TreeView
		{
			get
			{
				IRadTreeNodeContainer owner = Owner;
				while (owner is RadTreeNode)
					owner = ((RadTreeNode)owner).Owner;
				return owner as RadTreeView;
			}
		}

		/// <summary>The texts from the root down to this node, joined by '/'.</summary>
		public string FullPath
		{
			get
			{
				RadTreeNode parent = Parent;
				return parent == null ? Text : parent.FullPath + "/" + Text;
			}
		}

		/// <summary>Position path ("0_2_1") used by the client to name the node.</summary>
		internal string Path
		{
			get
			{
				int index = Owner != null ? Owner.Nodes.IndexOf(this) : 0;
				RadTreeNode parent = Parent;
				return parent == null ? index.ToString() : parent.Path + "_" + index;
			}
		}

		public void Toggle()
		{
			Expanded = !Expanded;
		}

		/// <summary>This node and all nodes below it, depth first.</summary>
		internal void CollectNodes(ArrayList list)
		{
			list.Add(this);
			foreach (RadTreeNode child in nodes)
				child.CollectNodes(list);
		}
	}
}
