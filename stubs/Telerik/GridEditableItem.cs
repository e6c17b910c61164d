// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System;
using System.Collections;
using System.Web.UI.WebControls;

namespace Telerik.WebControls
{
	/// <summary>A data row: its cells by column UniqueName and its data key values.</summary>
	public class GridEditableItem : GridItem
	{
		public GridEditableItem(GridTableView ownerTableView, int itemIndex, GridItemType itemType)
			: base(ownerTableView, itemIndex, itemType)
		{
		}

		/// <summary>The cell of the column with this UniqueName.</summary>
		public TableCell this[string columnUniqueName]
		{
			get
			{
				foreach (TableCell cell in Cells)
				{
					GridTableCell gridCell = cell as GridTableCell;
					if (gridCell != null && gridCell.Column != null && string.Equals(gridCell.Column.UniqueName, columnUniqueName, StringComparison.OrdinalIgnoreCase))
						return cell;
				}
				throw new ArgumentOutOfRangeException("columnUniqueName", "No column named " + columnUniqueName);
			}
		}

		/// <summary>The value of one of the table's DataKeyNames for this row.</summary>
		public object GetDataKeyValue(string keyName)
		{
			Hashtable keys = OwnerTableView.DataKeyValues[ItemIndex];
			return keys == null ? null : keys[keyName];
		}
	}
}
