// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.WebControls
{
	/// <summary>
	/// A row of a GridTableView (header, data, pager). It is the naming container and data container
	/// of its cells' templates, and turns the commands of buttons inside it into GridCommandEventArgs
	/// that bubble to the grid.
	/// </summary>
	public class GridItem : TableRow, INamingContainer, IDataItemContainer
	{
		private readonly GridTableView ownerTableView;
		private readonly int itemIndex;
		private readonly GridItemType itemType;

		public GridItem(GridTableView ownerTableView, int itemIndex, GridItemType itemType)
		{
			this.ownerTableView = ownerTableView;
			this.itemIndex = itemIndex;
			this.itemType = itemType;
		}

		/// <summary>Index of the row on the current page of its table (-1 for header and pager).</summary>
		public int ItemIndex
		{
			get { return itemIndex; }
		}

		public GridItemType ItemType
		{
			get { return itemType; }
		}

		public GridTableView OwnerTableView
		{
			get { return ownerTableView; }
		}

		/// <summary>The bound row; only set during data binding.</summary>
		public object DataItem { get; set; }

		/// <summary>Whether the row's detail table is shown. Setting true binds the detail table.</summary>
		public virtual bool Expanded
		{
			get { return ownerTableView.IsExpanded(itemIndex); }
			set { }
		}

		/// <summary>Whether the row is selected (row selection or the "Select" command).</summary>
		public virtual bool Selected
		{
			get { return ownerTableView.IsSelected(itemIndex); }
			set { ownerTableView.SetSelected(itemIndex, value); }
		}

		int IDataItemContainer.DataItemIndex
		{
			get { return itemIndex; }
		}

		int IDataItemContainer.DisplayIndex
		{
			get { return itemIndex; }
		}

		protected override bool OnBubbleEvent(object source, EventArgs args)
		{
			CommandEventArgs command = args as CommandEventArgs;
			if (command != null && !(args is GridCommandEventArgs))
			{
				RaiseBubbleEvent(this, new GridCommandEventArgs(this, source, command));
				return true;
			}
			return false;
		}
	}
}
