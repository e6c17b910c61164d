// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System;

namespace Telerik.WebControls
{
	/// <summary>NodeClick / NodeExpand: the node the user acted on.</summary>
	public class RadTreeNodeEventArgs : EventArgs
	{
		public RadTreeNodeEventArgs(RadTreeNode node)
		{
			NodeClicked = node;
		}

		public RadTreeNode NodeClicked { get; private set; }
	}

	public delegate void RadTreeNodeEventHandler(object o, RadTreeNodeEventArgs e);
}
