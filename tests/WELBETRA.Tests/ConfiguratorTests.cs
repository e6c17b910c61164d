using System.Collections.Generic;
using System.Windows.Forms;
using WELBETRA.Configurator;
using Xunit;

namespace WELBETRA.Tests
{
	public class ConfiguratorTests
	{
		private static ListViewItem Row(string name, string type)
		{
			ListViewItem item = new ListViewItem(name);
			item.SubItems.Add(type);
			return item;
		}

		[Fact]
		public void StoreListSortsByClickedColumnIgnoringCaseAndFlipsForDescending()
		{
			List<ListViewItem> rows = new List<ListViewItem> { Row("b", "Embedded"), Row("C", "FS"), Row("a", "embedded") };
			ListViewColumnSorter sorter = new ListViewColumnSorter();
			sorter.SortColumn = 0;
			sorter.Order = SortOrder.Ascending;
			rows.Sort(sorter.Compare);
			Assert.Equal(new[] { "a", "b", "C" }, rows.ConvertAll(r => r.Text).ToArray());

			sorter.Order = SortOrder.Descending;
			rows.Sort(sorter.Compare);
			Assert.Equal(new[] { "C", "b", "a" }, rows.ConvertAll(r => r.Text).ToArray());

			// Unsorted (the initial state) keeps every pair equal.
			sorter.Order = SortOrder.None;
			Assert.Equal(0, sorter.Compare(rows[0], rows[2]));
		}
	}
}
