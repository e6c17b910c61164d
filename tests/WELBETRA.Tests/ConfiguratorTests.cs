using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WELBETRA.Base;
using WELBETRA.Configuration;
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

		[Fact]
		public void AddDialogSelectsTheFirstStoreWhenNoneIsNamed()
		{
			using (DlgDatabase dialog = new DlgDatabase(false, new Config(), CultureInfo.InvariantCulture))
			{
				// The dialog, shown, asks Core for the stores through its worker (no Core here: it fails); the stores
				// it would list are then bound as on its completion.
				dialog.Show();
				BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
				BackgroundWorker worker = (BackgroundWorker)typeof(DlgDatabase).GetField("bwDatabaseList", flags).GetValue(dialog);
				while (worker.IsBusy)
				{
					Application.DoEvents();
					Thread.Sleep(50);
				}
				typeof(DlgDatabase).GetField("dbs", flags).SetValue(dialog, new[] {
					new DatabaseInfo(Guid.NewGuid(), "Embedded", "Archive 2024", "Database: a.fdb", "", null),
					new DatabaseInfo(Guid.NewGuid(), "Embedded", "Archive 2025", "Database: b.fdb", "", null) });
				typeof(DlgDatabase).GetMethod("Event_bwDatabaseList_RunWorkerCompleted", flags)
					.Invoke(dialog, new object[] { null, new RunWorkerCompletedEventArgs(null, null, false) });
				Assert.Equal("Archive 2024", dialog.Database.StoreName);
			}
		}
	}
}
