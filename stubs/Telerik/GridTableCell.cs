// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System.Web.UI.WebControls;

namespace Telerik.WebControls
{
	/// <summary>A cell of a grid row; Column is the column it belongs to (null for the expand and pager cells).</summary>
	public class GridTableCell : TableCell
	{
		public GridColumn Column { get; internal set; }
	}
}
