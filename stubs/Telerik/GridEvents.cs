// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System;
using System.Web.UI.WebControls;

namespace Telerik.WebControls
{
	/// <summary>
	/// A command raised by a button inside a grid item (bubbled up to the grid). Item is the row the
	/// button sits in; CommandSource the button.
	/// </summary>
	public class GridCommandEventArgs : CommandEventArgs
	{
		public GridCommandEventArgs(GridItem item, object commandSource, CommandEventArgs originalArgs)
			: base(originalArgs)
		{
			Item = item;
			CommandSource = commandSource;
		}

		public GridItem Item { get; private set; }

		public object CommandSource { get; private set; }

		/// <summary>Set by a handler to stop the grid's own processing of the command (paging, expanding...).</summary>
		public bool Canceled { get; set; }
	}

	public delegate void GridCommandEventHandler(object source, GridCommandEventArgs e);

	/// <summary>ItemCreated / ItemDataBound: the item just made or bound.</summary>
	public class GridItemEventArgs : EventArgs
	{
		public GridItemEventArgs(GridItem item)
		{
			Item = item;
		}

		public GridItem Item { get; private set; }
	}

	public delegate void GridItemEventHandler(object sender, GridItemEventArgs e);

	/// <summary>A pager button was used; CurrentPageIndex already holds NewPageIndex.</summary>
	public class GridPageChangedEventArgs : GridCommandEventArgs
	{
		public GridPageChangedEventArgs(GridItem item, object commandSource, CommandEventArgs originalArgs, int newPageIndex)
			: base(item, commandSource, originalArgs)
		{
			NewPageIndex = newPageIndex;
		}

		public int NewPageIndex { get; private set; }
	}

	public delegate void GridPageChangedEventHandler(object source, GridPageChangedEventArgs e);

	/// <summary>
	/// Raised when an expanded row's detail table needs data: the handler sets DetailTableView's
	/// DataSource (and paging); the grid binds it afterwards.
	/// </summary>
	public class GridDetailTableDataBindEventArgs : EventArgs
	{
		public GridDetailTableDataBindEventArgs(GridTableView detailTableView)
		{
			DetailTableView = detailTableView;
		}

		public GridTableView DetailTableView { get; private set; }
	}

	public delegate void GridDetailTableDataBindEventHandler(object source, GridDetailTableDataBindEventArgs e);

	public enum GridItemType
	{
		Header,
		Item,
		AlternatingItem,
		Pager,
		NestedView,
		Footer
	}

	public enum GridButtonColumnType
	{
		LinkButton,
		PushButton,
		ImageButton
	}
}
