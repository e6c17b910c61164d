// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System.Collections;

namespace Telerik.WebControls
{
	/// <summary>Item indexes of the selected master rows; Add with a hierarchical index selects a row.</summary>
	public class GridIndexCollection : ArrayList
	{
		private readonly GridTableView owner;

		internal GridIndexCollection(GridTableView owner)
		{
			this.owner = owner;
		}

		/// <summary>
		/// Selects the row named by a hierarchical index. The first number is the master row; this stand-in has no
		/// selection inside detail tables, so the remaining numbers are accepted and not used.
		/// </summary>
		public void Add(params int[] hierarchicalIndex)
		{
			if (hierarchicalIndex == null || hierarchicalIndex.Length == 0)
				return;
			int itemIndex = hierarchicalIndex[0];
			owner.SetSelected(itemIndex, true);
			if (!Contains(itemIndex))
				base.Add(itemIndex);
		}
	}
}
