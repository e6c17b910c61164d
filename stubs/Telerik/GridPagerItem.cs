// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System.Web.UI.WebControls;

namespace Telerik.WebControls
{
	/// <summary>The pager row: one cell spanning the table, holding the page buttons and text.</summary>
	public class GridPagerItem : GridItem
	{
		private readonly GridTableCell pagerContentCell = new GridTableCell();

		public GridPagerItem(GridTableView ownerTableView)
			: base(ownerTableView, -1, GridItemType.Pager)
		{
			Cells.Add(pagerContentCell);
		}

		public TableCell PagerContentCell
		{
			get { return pagerContentCell; }
		}
	}

	/// <summary>The header row.</summary>
	public class GridHeaderItem : GridItem
	{
		public GridHeaderItem(GridTableView ownerTableView)
			: base(ownerTableView, -1, GridItemType.Header)
		{
		}
	}
}
