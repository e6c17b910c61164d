// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.WebControls
{
	/// <summary>
	/// A data row. When expanded, its detail table is rendered in an extra row right after it; the
	/// detail table view is a child of this item (so ParentItem chains work and FindControl stays
	/// within each level).
	/// </summary>
	public class GridDataItem : GridEditableItem
	{
		private GridNestedViewCell nestedCell;

		public GridDataItem(GridTableView ownerTableView, int itemIndex, GridItemType itemType)
			: base(ownerTableView, itemIndex, itemType)
		{
		}

		/// <summary>The detail table shown under this row, or null while collapsed.</summary>
		public GridTableView ChildTableView
		{
			get { return nestedCell != null ? nestedCell.View : null; }
		}

		public override bool Expanded
		{
			get { return base.Expanded; }
			set { OwnerTableView.SetExpanded(this, value, true); }
		}

		internal GridTableView CreateNestedView()
		{
			if (nestedCell != null)
				return nestedCell.View;
			GridTableView view = OwnerTableView.CreateDetailView(this);
			if (view == null)
				return null;
			nestedCell = new GridNestedViewCell(view);
			Cells.Add(nestedCell);
			nestedCell.Controls.Add(view);
			return view;
		}

		internal void RemoveNestedView()
		{
			if (nestedCell == null)
				return;
			Cells.Remove(nestedCell);
			nestedCell = null;
		}

		protected override void Render(HtmlTextWriter writer)
		{
			if (nestedCell == null)
			{
				base.Render(writer);
				return;
			}
			// The row itself without the nested cell, then the detail table in a row of its own.
			nestedCell.Visible = false;
			base.Render(writer);
			nestedCell.Visible = true;
			int span = 0;
			foreach (TableCell cell in Cells)
				if (cell != nestedCell && cell.Visible)
					span++;
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "GridNestedView");
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			writer.AddAttribute(HtmlTextWriterAttribute.Colspan, span.ToString());
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			nestedCell.View.RenderControl(writer);
			writer.RenderEndTag();
			writer.RenderEndTag();
		}
	}

	/// <summary>Holds a row's detail table view; rendered by the row after its own cells.</summary>
	internal class GridNestedViewCell : TableCell
	{
		internal GridNestedViewCell(GridTableView view)
		{
			View = view;
		}

		internal GridTableView View { get; private set; }
	}
}
